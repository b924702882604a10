/*
 * Builds a crawler client from the command line: the constructor picks the configuration and setup
 * file paths, from two arguments or from the defaults, and checks that both files exist. Start
 * then hands the two paths to the base class's Start overload, so a constructed instance always
 * refers to existing files.
 */
using System;
using System.IO;

namespace Crawler
{
	/// <summary>
	/// Specialization of the CrawlerManager for the crawler client
	/// </summary>
	public class CrawlerClient : CrawlerManager
	{
		/// <summary>
		/// Relative defaults, so with no arguments both files are looked up in the current working
		/// directory.
		/// </summary>
		private string configurationXml = "ClientConfiguration.xml";
		private string setupXml = "ClientSetup.xml";

		public CrawlerClient(string[] args)
		{
			// A lone help switch prints the usage and still throws, so the caller stops instead of
			// starting a client.
			if (args.Length == 1 && (args[0] == "-?" || args[0] == "/?"))
			{
				Console.WriteLine("Starts a crawler client instance");
				Console.WriteLine();
				Console.WriteLine("Usage: CrawlerClient.exe [<configuration file> <setup file>]");
				throw new ArgumentException();
			}

			// Any count other than 0 or 2 throws, so a single path, or "-?" next to other
			// arguments, is rejected.
			if (args.Length != 0 && args.Length != 2)
				throw new ArgumentException("The client expects 0 or 2 arguments");
			if (args.Length == 2)
			{
				configurationXml = args[0];
				setupXml = args[1];
			}

			// The files are checked here, at construction, so a bad path fails before Start is
			// called.
			if (!File.Exists(configurationXml))
				throw new ArgumentException(
					string.Format("The configuration file {0} doesn't exist", configurationXml));
			if (!File.Exists(setupXml))
				throw new ArgumentException(
					string.Format("The setup file {0} doesn't exist", setupXml));
		}

		public void Start()
		{
			Start(configurationXml, setupXml);
		}
	}
}
