/*
 * Writes startup and status lines through one static instance, to standard error or to a file
 * chosen by Redirect, with every write made under one static lock. WriteInitBegin prints an
 * indented "[ init ]" line padded toward a result column and leaves it open, and the matching
 * WriteInitEnd closes it with " [ ok ]" or " [fail]". If another message arrives in between, the
 * open line is ended with " [wait]" and WriteInitEnd reprints the init text before the result.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Crawler
{
    public class Logging
    {
        private TextWriter output = Console.Error;
        private Stack<string> stack = new Stack<string>();
        public bool collapsedStyle = false;

        private static object Monitor = new object();
        private static Logging instance = new Logging();

        public static bool Redirect(string filename)
        {
            lock (Monitor)
            {
                try
                {
                    // Only a writer opened here is disposed; the shared standard error writer
                    // stays open.
                    if (!(Console.Error.Equals(instance.output)))
                    {
                        instance.output.Dispose();
                    }

                    if (filename != null)
                    {
                        instance.output = new StreamWriter(filename, true);
                    }
                    else
                    {
                        instance.output = Console.Error;
                    }
                    return true;
                }
                catch (Exception)
                {
                    // On any failure, such as a path that cannot be opened, logging falls back to
                    // standard error and the caller learns it through the false result.
                    instance.output = Console.Error;
                    return false;
                }
            }
        }

        private void WriteCollapse()
        {
            if (collapsedStyle)
            {
                collapsedStyle = false;
                output.WriteLine(" [wait]");
            }
        }

        private void WriteIndentation()
        {
            // Three spaces per init still open, so inside two unfinished inits a line starts at
            // column 6.
            int indentation = 3 * stack.Count;
            output.Write("".PadRight(indentation));
        }

        private void WritePadding(int length)
        {
            // Pads the text to end at column 62; at depth 1 a 20-character message gets 62 - 3 -
            // 20 = 39 spaces, and a message too long for that gets none.
            int padding = 62 - 3 * stack.Count - length;
            if (padding < 0)
            {
                padding = 0;
            }
            output.Write("".PadRight(padding));
        }

        #region "Startup Logging"

        private void WriteInitializationBegin(
            string format,
            object[] args)
        {
            string logmessage = string.Format(format, args);

            lock (Monitor)
            {
                WriteCollapse();
                WriteIndentation();

                output.Write("[ init ] ");
                output.Write(logmessage);

                // Indentation and padding are computed before the push, and WriteInitializationEnd
                // pops before computing them, so both see the same depth and the result lands in
                // the same column.
                WritePadding(logmessage.Length);
                stack.Push(logmessage);

                collapsedStyle = true;
                output.Flush();
            }
        }

        public static void WriteInitBegin(string format,
            params object[] args)
        {
            instance.WriteInitializationBegin(format, args);
        }

        private void WriteInitializationEnd(bool success)
        {
            lock (Monitor)
            {
                // Each call needs an earlier WriteInitBegin, since Stack.Pop throws on an empty
                // stack.
                string logmessage = stack.Pop();
                string resultmessage = success ? " [ ok ]" : " [fail]";

                if (!collapsedStyle)
                {
                    WriteIndentation();
                    output.Write("[ init ] ");
                    output.Write(logmessage);

                    WritePadding(logmessage.Length);
                    output.Flush();
                }
                else
                {
                    collapsedStyle = false;
                }

                output.WriteLine(resultmessage);
            }
        }

        public static void WriteInitEnd(bool success)
        {
            instance.WriteInitializationEnd(success);
        }

        #endregion

        #region "Application Logging"

        private void WriteStatusMessage(
            string format,
            object[] args)
        {
            lock (Monitor)
            {
                WriteCollapse();
                WriteIndentation();

                output.Write("[status] ");
                output.WriteLine(format, args);
                output.Flush();
            }
        }

        private void WriteRawStatusMessage(string message)
        {
            lock (Monitor)
            {
                WriteCollapse();
                WriteIndentation();

                // The message goes in as an argument, not as the format, so any braces in it are
                // printed as they stand rather than read as format items.
                output.WriteLine("[status] {0}", message);
                output.Flush();
            }
        }

        public static void WriteStatus(string format, params object[] args)
        {
            instance.WriteStatusMessage(format, args);
        }

        public static void WriteRawStatus(string message)
        {
            instance.WriteRawStatusMessage(message);
        }

        private void WriteInformationalMessage(
            string format,
            object[] args)
        {
            lock (Monitor)
            {
                WriteCollapse();
                WriteIndentation();

                output.WriteLine(format, args);
                output.Flush();
            }
        }

        public static void WriteInformational(
            string format,
            params object[] args)
        {
            instance.WriteInformationalMessage(format, args);
        }
        #endregion
    }
}
