/*
 * Entry point that logs a version banner, builds a CrawlerClient from the command-line arguments
 * and starts it, keeping the client in a static field that Client exposes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Crawler {
	internal class Program {
		static CrawlerClient client;
		public static CrawlerClient Client { get { return client; } }

		[STAThreadAttribute]
		static void Main( string[] args ) {
			Logging.WriteInformational( "Distributed Web Crawler Client/{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString() );
			Logging.WriteInformational( "Copyright 2006 LANDEVIA Brinolio, VALSARIA Jalleren" );
			Logging.WriteInformational( "" );

			try {
				client = new CrawlerClient( args );
				client.Start();
			}
			catch( ArgumentException e ) {
				System.Console.WriteLine( e.Message );
			}
		}
	}
}
