/*
 * Entry point of the marshaller: logs a banner with the executing assembly's version, then starts
 * the crawler manager with a configuration file and a setup file.
 */
using System;
using System.Reflection;

namespace Crawler
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Logging.WriteInformational("Distributed Web Crawler Principal Marshaller/{0}",
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Logging.WriteInformational("Copyright 2006 Jane Doe, John Roe");
            Logging.WriteInformational("");

            CrawlerManager manager = new CrawlerManager();
            manager.Start("MarshallerConfiguration.xml", "MarshallerSetup.xml");
        }
    }
}
