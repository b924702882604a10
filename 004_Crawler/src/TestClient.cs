/*
 * Runs the crawler manager on a pair of configuration and setup files, using the defaults unless
 * two command-line arguments replace them. The argument constructor rejects bad argument counts
 * and missing files with ArgumentException; Initialize and Start pass the chosen pair to the base
 * overloads.
 */
using System;
using System.IO;

namespace Crawler
{
    /// <summary>
    /// Specialization of the CrawlerManager for the test client
    /// </summary>
    public class TestClient : CrawlerManager
    {
        private string configurationXml = "TestConfiguration.xml";
        private string setupXml = "TestSetup.xml";

        public TestClient()
        {
        }

        public TestClient(string[] args)
        {
            if (args.Length == 1 && (args[0] == "-?" || args[0] == "/?"))
            {
                Console.WriteLine("Starts a crawler test client instance");
                Console.WriteLine();
                Console.WriteLine("Usage: CrawlerTest.exe [<configuration file> <setup file>]");
                // Throws even after printing usage, so a help request never yields a usable
                // client.
                throw new ArgumentException();
            }

            // One argument other than a help switch, or three or more, is rejected; the two files
            // must be given together.
            if (args.Length != 0 && args.Length != 2)
                throw new ArgumentException("The client expects 0 or 2 arguments");
            if (args.Length == 2)
            {
                configurationXml = args[0];
                setupXml = args[1];
            }

            if (!File.Exists(configurationXml))
                throw new ArgumentException(
                    string.Format("The configuration file {0} doesn't exist", configurationXml));
            if (!File.Exists(setupXml))
                throw new ArgumentException(
                    string.Format("The setup file {0} doesn't exist", setupXml));
        }

        public void Initialize()
        {
            Initialize(configurationXml, setupXml);
        }

        public void Start()
        {
            Start(configurationXml, setupXml);
        }
    }
}
