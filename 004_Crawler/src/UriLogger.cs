using System;

namespace Crawler
{
    /// <summary>
    /// A consumer that logs consumed URI strings to the system console
    /// </summary>
    [InputConsumer(typeof(Uri))]
    internal class UriLogger : SimpleConsumer<Uri>
    {
        /// <summary>
        /// The consumption virtual function
        /// </summary>
        /// <param name="uri">the URI to consume</param>
        override protected void Consume(Uri uri)
        {
            LogStatusMessage(uri.ToString());
        }
    }

    /// <summary>
    /// A consumer that logs consumed URI strings to the system console after a short delay
    /// </summary>
    [InputConsumer(typeof(Uri))]
    internal class DelayedUriLogger : SimpleConsumer<Uri>
    {
        /// <summary>
        /// Each logger instance has its own generator, so the delays are not shared between
        /// instances.
        /// </summary>
        private System.Random random = new System.Random();

        /// <summary>
        /// The consumption virtual function
        /// </summary>
        /// <param name="uri">the URI to consume</param>
        override protected void Consume(Uri uri)
        {
            // Waits between 0 and 1999 milliseconds before logging, which spreads out the pace of
            // consumption.
            System.Threading.Thread.Sleep(random.Next(2000));
            LogStatusMessage(uri.ToString());
        }
    }
}
