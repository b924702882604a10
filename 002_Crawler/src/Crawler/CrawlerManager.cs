/*
 * Loads configuration and a topology setup from two files, then builds and binds the topology. It
 * then exposes topology information over .NET Remoting on a TCP port and starts the topology. The
 * constructor records itself in a static slot and refuses a second construction in the same
 * process. Initialize must run before Run; Start does both in that order.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Crawler;

namespace Crawler
{
	public class CrawlerManager
	{
		static CrawlerManager instance;

		internal static CrawlerManager Instance
		{
			get { return instance; }
			set { instance = value; }
		}

		public SingletonConfiguration Configuration
		{
			get { return configuration; }
			set { configuration = value; }
		}

		public Topology Topology
		{
			get { return topology; }
		}

		private SingletonConfiguration configuration;
		private Topology topology = new Topology();

		public CrawlerManager()
		{
			// The static slot is never cleared here, so after one manager exists every further
			// construction in the process throws.
			if (instance != null)
				throw new CrawlerException(String.Format("Instantiating more than one {0} object in a process is not allowed.", GetType()));

			configuration = new SingletonConfiguration();
			topology = new Topology();
			
			instance = this;
		}


		public void Initialize(string configurationFilename, string setupFilename)
		{
			Logging.WriteInitBegin("Importing configuration...");

			configuration = SingletonConfiguration.Import(configurationFilename);
			Logging.WriteInitEnd(true);
			// The redirect happens only after the import and its completion message have been
			// logged, so those go to the default log target.
			if (configuration.Logging != null && configuration.Logging.Enabled)
				Logging.Redirect(configuration.Logging.FileName);
			
			// The setup must be imported before InstantiateAndBind can create and connect the
			// components it describes.
			CrawlerSetupDescription setup = topology.Import(setupFilename);
			topology.InstantiateAndBind(setup);

			Logging.WriteInitBegin("Initializing remote method invocation...");
			// The listening port is taken from the configured external interface URI. SingleCall
			// mode creates a new TopologyInformation object for every remote call.
			ChannelServices.RegisterChannel(new TcpChannel(configuration.ExternalInterface.AddressUri.Port), false);
			RemotingConfiguration.ApplicationName = "Crawler.net";
			RemotingConfiguration.RegisterWellKnownServiceType(typeof (TopologyInformation), "Topology", WellKnownObjectMode.SingleCall);
			Logging.WriteInitEnd(true);
		}

		public void Run()
		{
			topology.Start();
		}

		public void Start(string configurationFilename, string setupFilename)
		{
			Initialize(configurationFilename, setupFilename);
			Run();
		}
	}
}
