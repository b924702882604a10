/*
 * Runs the built CrawlerTest.exe as a separate process through RunningProgram and checks it from
 * outside: what it prints, what it logs to a configured file, and what its remoting interface
 * reports. The first test waits for the shipped setup to start, then opens a TCP client channel
 * and queries the TopologyInformation object the program publishes. Each process is killed when
 * its using block disposes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Xunit;

namespace Crawler.Tests
{
	public class TestClientTests
	{
		[Fact]
		public void ShippedSetupRunsEveryTestComponentAcrossTcpAndAnswersRemoteInspection()
		{
			using (RunningProgram client = new RunningProgram("004_Crawler", "CrawlerTest.exe"))
			{
				// uriLogger sees URIs that crossed NetworkUriSender -> NetworkUriReceiver; the
				// delayed logger sees the sample URI that crossed CombiningNetworkUriSender and
				// the selector, merged with the pseudo generator's URIs.
				client.WaitFor(60, "[ init ] Starting components...", "[ ok ]", "[uriLogger] http://",
					"[delayedLogger] http://www.sample-host.example/home", "[consumerCounter] ", "[generatorCounter] ");
				client.WaitFor(60, line => line.StartsWith("[status] [delayedLogger] http://") && line.Contains(".example.com/"), "a pseudo generator URI");

				// Registering a second channel under the same name throws, so the client channel
				// is added only once for the whole test process.
				if (ChannelServices.GetChannel("tcp") == null)
					ChannelServices.RegisterChannel(new TcpClientChannel(), false);
				// Activator.GetObject only builds a proxy; the first call through it is what
				// reaches the running program.
				TopologyInformation topology = (TopologyInformation) Activator.GetObject(typeof(TopologyInformation), "tcp://localhost:9100/Topology");

				AnnotatedGraph graph = topology.GetTopology();
				string[] names = graph.Nodes.Select(node => node.Name).ToArray();
				Assert.Contains("uriProvider", names);
				Assert.Contains("samples", names);
				Assert.Contains("combiningSender", names);
				Assert.Contains("NetworkSender", names);
				Assert.Contains(graph.Edges, edge => edge.Source.Name == "selector" && edge.Target.Name == "selected");
				Assert.Contains(graph.Edges, edge => edge.Source.Name == "generatorCounter" && edge.Target.Name == "uriProvider");

				Assert.Equal(1, topology.GetInstanceCount(typeof(GenericComponent), "uriLogger"));
				Assert.Equal(0, topology.GetInstanceCount(typeof(GenericComponent), "nothing"));
				ConnectorMetrics metrics = (ConnectorMetrics) topology.GetMetrics(typeof(IConnectorBase), "counted", 0);
				// Occupied plus vacant slots gives the connector capacity, which must be 100
				// whatever the current load.
				Assert.Equal(100, metrics.OccupiedSlots + metrics.VacantSlots);

				ConnectorPropertySheet sheet = (ConnectorPropertySheet) topology.GetPropertySheet(typeof(IConnectorBase), "counted", 0);
				Assert.Equal("counted", sheet.Name);
				sheet.BulkQuantity = 7;
				// The edited sheet takes effect only once sent back, and a fresh read confirms the
				// running program applied the new BulkQuantity.
				topology.SetPropertySheet(typeof(IConnectorBase), "counted", 0, sheet);
				Assert.Equal(7, ((ConnectorPropertySheet) topology.GetPropertySheet(typeof(IConnectorBase), "counted", 0)).BulkQuantity);
				ComponentPropertySheet component = (ComponentPropertySheet) topology.GetPropertySheet(typeof(GenericComponent), "selector", 0);
				Assert.Equal(2, component.InputConnectorCount);
				// Instance index 1 of selector gives null rather than throwing.
				Assert.Null(topology.GetPropertySheet(typeof(GenericComponent), "selector", 1));
			}
		}

		[Fact]
		public void ConfiguredLogFileReceivesTheLog()
		{
			string folder = Path.Combine(Path.GetTempPath(), "crawler-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string log = Path.Combine(folder, "crawler.log");
			// Logging is pointed at a file inside the temp folder, with a remoting address other
			// than the one the first test queries.
			File.WriteAllText(Path.Combine(folder, "configuration.xml"),
				"<CrawlerConfiguration><Process uid=\"00112233445566778899aabbccddeeff\" />" +
				"<Logging enabled=\"yes\" fileName=\"" + log + "\" />" +
				"<ExternalInterface address=\"tcp://localhost:9110/\" /></CrawlerConfiguration>");
			File.WriteAllText(Path.Combine(folder, "setup.xml"),
				"<CrawlerSetup><Connectors><Connector id=\"uris\" type=\"System.Uri\" /></Connectors><Components>" +
				"<Component id=\"generator\" type=\"Crawler.DelayedUriGenerator\"><Output connector=\"reference:uris\" /></Component>" +
				"<Component id=\"logger\" type=\"Crawler.UriLogger\"><Input connector=\"reference:uris\" /></Component>" +
				"</Components></CrawlerSetup>");

			using (RunningProgram client = new RunningProgram("004_Crawler", "CrawlerTest.exe",
				Path.Combine(folder, "configuration.xml") + " " + Path.Combine(folder, "setup.xml")))
			{
				client.WaitFor(30, "Importing configuration...");
				DateTime end = DateTime.Now.AddSeconds(30);
				// Polls every 200 ms for up to 30 seconds until the log holds a logger line.
				while (!(File.Exists(log) && ReadShared(log).Contains("[status] [logger] http://")) && DateTime.Now < end)
					System.Threading.Thread.Sleep(200);
				string text = ReadShared(log);
				Assert.Contains("Instantiating components...", text);
				Assert.Contains("[status] [logger] http://", text);
				// Logger output goes only to the file, never to the console.
				Assert.DoesNotContain(client.Lines, line => line.Contains("[logger]"));
			}
			Directory.Delete(folder, true);
		}

		private static string ReadShared(string path)
		{
			// A missing file reads as empty, so polling can begin before the log exists;
			// FileShare.ReadWrite lets the read proceed while the program holds the file open for
			// writing.
			if (!File.Exists(path))
				return "";
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				return new StreamReader(stream).ReadToEnd();
		}

		[Fact]
		public void WrongArgumentsPrintTheirMessages()
		{
			using (RunningProgram help = new RunningProgram("004_Crawler", "CrawlerTest.exe", "-?"))
			{
				// Waiting for exit first means all output has been collected, so one second is
				// enough to find the message.
				Assert.True(help.WaitForExit(30));
				help.WaitFor(1, "Usage: CrawlerTest.exe [<configuration file> <setup file>]");
			}
			using (RunningProgram one = new RunningProgram("004_Crawler", "CrawlerTest.exe", "only-one"))
			{
				Assert.True(one.WaitForExit(30));
				one.WaitFor(1, "The client expects 0 or 2 arguments");
			}
		}
	}
}
