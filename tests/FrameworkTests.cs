/*
 * Exercises the crawler framework's building blocks. A Topology is assembled from XML setup text
 * written to a temp file; bounded Connector queues link its components; filters are wired through
 * those queues; NetworkTransmitter and CombiningNetworkUriSender are checked over streams and TCP;
 * SingletonConfiguration is checked for what it rejects. TopologyTests also holds static helpers
 * that the other test classes here and in the parsing tests reuse to build a topology, fetch a
 * connector by id, drain a fixed number of items under a timeout and shut every connector down.
 * Each test that starts a topology ends by shutting its connectors down, which releases component
 * threads waiting in Consume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Crawler.Tests
{
	public class TopologyTests
	{
		/// <summary>
		/// Builds a topology from setup text, as CrawlerManager does from a setup file.
		/// </summary>
		internal static Topology Build(string components, string connectors = "", string providers = "")
		{
			// Import reads from a path, so the setup text goes through a temp file that is deleted
			// once the topology is bound.
			string file = Path.GetTempFileName();
			// Sections are always written in Providers, Connectors, Components order, and empty
			// sections are still present.
			File.WriteAllText(file, "<CrawlerSetup><Providers>" + providers + "</Providers><Connectors>" + connectors +
				"</Connectors><Components>" + components + "</Components></CrawlerSetup>");
			Topology topology = new Topology();
			// Import parses the file and InstantiateAndBind creates and connects the objects;
			// errors in the setup text come out of this line as CrawlerException, as
			// SetupErrorsAreReported checks.
			topology.InstantiateAndBind(topology.Import(file));
			File.Delete(file);
			return topology;
		}

		internal static Connector<T> Queue<T>(Topology topology, string name)
		{
			IConnectorBase connector;
			// TryGetFirstValue is used because the Connectors map keeps a list per id; the first
			// entry is taken.
			Assert.True(topology.Connectors.TryGetFirstValue(name, out connector));
			// The cast throws if T differs from the item type given for the connector in the
			// setup.
			return (Connector<T>) connector;
		}

		/// <summary>
		/// Takes count items from a connector, failing after a timeout.
		/// </summary>
		internal static List<T> Take<T>(Topology topology, string name, int count)
		{
			Connector<T> connector = Queue<T>(topology, name);
			List<T> items = new List<T>();
			// Consumes on a separate thread, so a stalled connector shows up as a join timeout
			// instead of blocking the test forever.
			Thread reader = new Thread(() =>
			{
				T item;
				// Stops after count items, or earlier when Consume returns false because the
				// connector was shut down.
				while (items.Count < count && connector.Consume(out item))
					items.Add(item);
			});
			reader.Start();
			// After 20 seconds the connector is shut down to free the blocked reader, and the test
			// fails reporting how many items did arrive.
			if (!reader.Join(20000))
			{
				connector.Shutdown();
				reader.Join();
				Assert.Fail(string.Format("{0} of {1} items arrived at {2}", items.Count, count, name));
			}
			return items;
		}

		internal static void Shutdown(Topology topology)
		{
			// Covers every connector under every id.
			foreach (KeyValuePair<string, List<IConnectorBase>> connectors in topology.Connectors)
				foreach (IConnectorBase connector in connectors.Value)
					connector.Shutdown();
		}

		[Fact]
		public void SetupBuildsProvidersConnectorsComponentsPropertiesAndEmbeddedComponents()
		{
			// Two batcher instances share the uris input. The output URI holds the recipient
			// address before the query, the reply address as the query and the identifier as the
			// fragment, as the asserts below read them back.
			Topology topology = Build(
				"<Component id='generatorCounter' type='Crawler.UriGeneratorPerformanceCounter, CrawlerTest'>" +
				"<Provider provider='reference:uriProvider' /></Component>" +
				"<Component id='batcher' type='Crawler.CombiningNetworkUriSender' instances='2'>" +
				"<Input connector='reference:uris' /><Output connector='tcp://localhost:9998/?tcp://localhost:9999/#0a1b2c3d-0000-0000-0000-000000000001' /></Component>",
				"<Connector id='uris' type='System.Uri, System' capacity='5'><Item name='BulkQuantity' value='3' /></Connector>",
				"<Provider id='uriProvider' type='Crawler.UriProvider, CrawlerTest' />");

			Assert.Equal(1, topology.Providers.GetValueCount("uriProvider"));
			Connector<Uri> uris = Queue<Uri>(topology, "uris");
			// Capacity 5 shows as five vacant slots on the fresh connector; BulkQuantity 3 comes
			// from the Item element.
			Assert.Equal(5, uris.VacantSlots);
			Assert.Equal(3, uris.BulkQuantity);

			List<GenericComponent> batchers;
			Assert.True(topology.Components.TryGetAllValues("batcher", out batchers));
			Assert.Equal(2, batchers.Count);
			CombiningNetworkUriSender batcher = (CombiningNetworkUriSender) batchers[0];
			Assert.Equal(new Uri("tcp://localhost:9999/"), batcher.ReplyAddress);
			// Each batcher embeds exactly one NetworkSender, so FlatComponents counts two for the
			// two instances.
			NetworkSender sender = (NetworkSender) batcher.EmbeddedComponents.Single();
			Assert.Equal(new Uri("tcp://localhost:9998/"), sender.RecipientAddress);
			Assert.Equal(new Guid("0a1b2c3d-0000-0000-0000-000000000001"), sender.Identifier);
			// The batcher is bound to the same connector object the topology holds, not a copy.
			Assert.Same(uris, batcher.GetInputConnectors().Single());
			Assert.Equal(2, topology.FlatComponents.GetValueCount("NetworkSender"));

			GenericComponent counter;
			Assert.True(topology.Components.TryGetFirstValue("generatorCounter", out counter));
			Assert.Equal("uriProvider", counter.GetProviders().Single().Name);
		}

		/// <summary>
		/// Requests a suspend on its first Execute, so the thread should end without outside help.
		/// </summary>
		private class SuspendingComponent : GenericThreadedComponent
		{
			protected override void Execute()
			{
				RequestSuspend();
			}
		}

		[Fact]
		public void RequestSuspendEndsTheThreadWithItsEndNotification()
		{
			SuspendingComponent component = new SuspendingComponent();
			component.FrameworkInternalName = "suspending";
			ManualResetEvent ended = new ManualResetEvent(false);
			// ThreadTermination firing is the proof that the thread ended after RequestSuspend.
			component.ThreadTermination += delegate { ended.Set(); };
			component.Start();
			Assert.True(ended.WaitOne(5000));
		}

		/// <summary>
		/// The base has a protected virtual attributed property that the derived class overrides
		/// without the attribute, and a private attributed property that a public, unattributed one
		/// of the same name hides.
		/// </summary>
		private class AttributedBase
		{
			[InputProperty("in")]
			protected virtual Uri In { get; set; }
			[InputProperty("hidden")]
			private Uri Hidden { get; set; }
		}

		private class AttributedDerived : AttributedBase
		{
			protected override Uri In { get; set; }
			public Uri Hidden { get; set; }
		}

		[Fact]
		public void AttributesOfNonPublicBasePropertiesAreFound()
		{
			// The attribute on In sits only on the base declaration, so the lookup has to reach
			// non-public members of base types; only In is asserted.
			string[] names = ReflectionServices.GetMembersWithAttribute(new AttributedDerived(), typeof(InputPropertyAttribute)).Select(member => member.Name).ToArray();
			Assert.Contains("In", names);
		}

		[Fact]
		public void SetupErrorsAreReported()
		{
			// An input naming an undeclared connector fails, and the message names the missing id.
			Assert.Contains("nowhere", Assert.Throws<CrawlerException>(() => Build(
				"<Component id='filter' type='Crawler.UriFilter, CrawlerTest'><Input connector='reference:nowhere' /></Component>")).Message);
			// UriFilter has no "left" role.
			Assert.Throws<CrawlerException>(() => Build(
				"<Component id='filter' type='Crawler.UriFilter, CrawlerTest'><Input role='left' connector='reference:uris' /></Component>",
				"<Connector id='uris' type='System.Uri, System' />"));
			// An Item naming a property the component lacks fails setup.
			Assert.Throws<CrawlerException>(() => Build(
				"<Component id='filter' type='Crawler.UriFilter, CrawlerTest'><Item name='NoSuchProperty' value='1' /></Component>"));
		}
	}

	public class ConnectorTests
	{
		[Fact]
		public void BoundedQueueBlocksProducersUntilConsumedAndShutdownReleasesWaiters()
		{
			// With capacity 2, items 1 and 2 fill the queue, so a third Produce blocks.
			Connector<int> connector = new Connector<int>("numbers", 2);
			List<int> produced = new List<int>();
			// ItemProduced fires for Produce but not for BulkProduce: only 1 and 3 end up
			// recorded.
			connector.ItemProduced += (c, item) => produced.Add(item);
			Assert.True(connector.Produce(1));
			Assert.True(connector.BulkProduce(new[] { 2 }));
			Assert.Equal(0, connector.VacantSlots);

			Thread producer = new Thread(() => connector.Produce(3));
			producer.Start();
			// A 300 ms join that times out shows the producer is still blocked.
			Assert.False(producer.Join(300));
			int item;
			Assert.True(connector.Consume(out item));
			Assert.Equal(1, item);
			// Consuming item 1 frees a slot, which lets the blocked Produce(3) finish.
			Assert.True(producer.Join(5000));
			Assert.Equal(new[] { 1, 3 }, produced);

			int[] items;
			Assert.True(connector.BulkConsume(out items));
			// The bulk consume takes both remaining items, 2 then 3, in queue order.
			Assert.Equal(new[] { 2, 3 }, items);

			bool consumed = true;
			// consumed starts true, so a false after the join can only have come from Consume.
			Thread consumer = new Thread(() => consumed = connector.Consume(out item));
			consumer.Start();
			Assert.False(consumer.Join(300));
			// Shutdown wakes the blocked consumer, which returns false; Produce returns false from
			// then on and Exiting is set.
			connector.Shutdown();
			Assert.True(consumer.Join(5000));
			Assert.False(consumed);
			Assert.False(connector.Produce(4));
			Assert.True(connector.Exiting);
		}

		[Fact]
		public void BulkConsumeTakesAtMostBulkQuantityAndAsynchronousConsumeCallsBack()
		{
			Connector<int> connector = new Connector<int>("numbers", 10);
			// BulkQuantity 2 caps the take: of 1, 2 and 3 only 1 and 2 come out, which leaves 3
			// for the callback.
			connector.BulkQuantity = 2;
			connector.BulkProduce(new[] { 1, 2, 3 });
			int[] items;
			Assert.True(connector.BulkConsume(out items));
			Assert.Equal(new[] { 1, 2 }, items);

			ManualResetEvent called = new ManualResetEvent(false);
			int received = 0;
			// The callback runs on another thread, so the test waits on an event before reading
			// received.
			connector.ConsumeAsynchronously((c, item) => { received = item; called.Set(); });
			Assert.True(called.WaitOne(5000));
			Assert.Equal(3, received);
			ConnectorMetrics metrics = (ConnectorMetrics) connector.Metrics;
			// With item 3 taken by the callback, the metrics must report no occupied slots.
			Assert.Equal(0, metrics.OccupiedSlots);
			connector.Shutdown();
		}
	}

	public class FilterTests
	{
		private static readonly Uri[] Left = { new Uri("http://left.example/1"), new Uri("http://left.example/2") };
		private static readonly Uri[] Right = { new Uri("http://right.example/1"), new Uri("http://right.example/2") };

		private static List<Uri> Take(Connector<Uri> connector, int count)
		{
			List<Uri> items = new List<Uri>();
			for (int i = 0; i < count; i++)
			{
				Uri item;
				Assert.True(connector.Consume(out item));
				items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// The left items are produced before the right ones, and only after the topology has
		/// started.
		/// </summary>
		private static Topology StartTwoInputFilter(string type)
		{
			Topology topology = TopologyTests.Build(
				"<Component id='filter' type='" + type + ", CrawlerTest'><Input role='left' connector='reference:left' />" +
				"<Input role='right' connector='reference:right' /><Output role='result' connector='reference:result' /></Component>",
				"<Connector id='left' type='System.Uri, System' /><Connector id='right' type='System.Uri, System' /><Connector id='result' type='System.Uri, System' />");
			topology.Start();
			foreach (Uri uri in Left)
				TopologyTests.Queue<Uri>(topology, "left").Produce(uri);
			foreach (Uri uri in Right)
				TopologyTests.Queue<Uri>(topology, "right").Produce(uri);
			return topology;
		}

		[Fact]
		public void SelectorFilterAlternatesBetweenItsInputs()
		{
			Topology topology = StartTwoInputFilter("Crawler.SelectorFilter");
			// Reading exactly two results keeps the test independent of what SelectorFilter does
			// with the rest of its inputs.
			Assert.Equal(new[] { Left[0], Right[1] }, Take(TopologyTests.Queue<Uri>(topology, "result"), 2));
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void DerivedMergingFilterProducesBothInputsAndClearsItsList()
		{
			Topology topology = StartTwoInputFilter("Crawler.DerivedMergingFilter");
			// Results pair left and right in arrival order; zero occupied slots after four takes
			// shows no item was produced a second time.
			Assert.Equal(new[] { Left[0], Right[0], Left[1], Right[1] }, Take(TopologyTests.Queue<Uri>(topology, "result"), 4));
			Assert.Equal(0, TopologyTests.Queue<Uri>(topology, "result").OccupiedSlots);
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void UriFilterPassesItemsOnAndPseudoGeneratorGeneratesOnceStimulated()
		{
			Topology topology = TopologyTests.Build(
				"<Component id='filter' type='Crawler.UriFilter, CrawlerTest'><Input connector='reference:in' /><Output connector='reference:stimuli' /></Component>" +
				"<Component id='pseudo' type='Crawler.PseudoUriGenerator, CrawlerTest'><Input connector='reference:stimuli' /><Output connector='reference:out' /></Component>",
				"<Connector id='in' type='System.Uri, System' /><Connector id='stimuli' type='System.Uri, System' /><Connector id='out' type='System.Uri, System' />");
			topology.Start();
			Connector<Uri> output = TopologyTests.Queue<Uri>(topology, "out");
			// The pause gives the generator time to act; an empty output then shows it waits for a
			// stimulus.
			Thread.Sleep(200);
			Assert.Equal(0, output.OccupiedSlots);

			// One URI passed through UriFilter becomes the stimulus; three generated URIs, each
			// with a host ending as asserted, must follow.
			TopologyTests.Queue<Uri>(topology, "in").Produce(Left[0]);
			List<Uri> generated = Take(output, 3);
			Assert.All(generated, uri => Assert.EndsWith(".example.com", uri.Host));
			TopologyTests.Shutdown(topology);
		}
	}

	public class TransmissionTests
	{
		[Fact]
		public void TransmitterReadsObjectsInOrderAndReportsTheClosedStreamAsIOException()
		{
			// Two objects are written back to back into one stream, then read from the start in
			// the same order.
			MemoryStream stream = new MemoryStream();
			NetworkTransmitter transmitter = new NetworkTransmitter();
			WelcomeMessage welcome = new WelcomeMessage();
			welcome.ConnectionIdentifier = Guid.NewGuid();
			welcome.ReplyAddress = new Uri("tcp://localhost:9001/");
			transmitter.Serialize(stream, welcome);
			transmitter.Serialize(stream, new[] { new Uri("http://a.example/"), new Uri("http://b.example/") });
			stream.Position = 0;

			WelcomeMessage received = (WelcomeMessage) transmitter.Deserialize(stream);
			Assert.Equal(welcome.ConnectionIdentifier, received.ConnectionIdentifier);
			Assert.Equal(welcome.ReplyAddress, received.ReplyAddress);
			Assert.Equal(2, ((Uri[]) transmitter.Deserialize(stream)).Length);
			// Reading past the last object must raise EndOfStreamException.
			Assert.Throws<EndOfStreamException>(() => transmitter.Deserialize(stream));
		}

		[Fact]
		public void CombiningSenderSendsItsPartialBatchWhenDisposedAfterStopping()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Topology topology = TopologyTests.Build("<Component id='batcher' type='Crawler.CombiningNetworkUriSender'><Input connector='reference:uris' />" +
				"<Output connector='tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/' /></Component>", "<Connector id='uris' type='System.Uri, System' />");
			topology.Start();
			Connector<Uri> uris = TopologyTests.Queue<Uri>(topology, "uris");
			uris.Produce(new Uri("http://a.example/"));
			uris.Produce(new Uri("http://b.example/"));
			// Waits until the batcher has taken both URIs, then briefly longer so they sit in its
			// still partial batch.
			while (uris.OccupiedSlots > 0)
				Thread.Sleep(50);
			Thread.Sleep(200);
			GenericComponent batcher;
			Assert.True(topology.Components.TryGetFirstValue("batcher", out batcher));
			// Suspend first, then Dispose: disposal of a stopped sender is expected to send the
			// partial batch.
			batcher.Suspend();
			batcher.Dispose();

			// Pending does not wait, so the connection must already be queued by the time Dispose
			// returns.
			Assert.True(listener.Pending());
			using (TcpClient client = listener.AcceptTcpClient())
			{
				NetworkTransmitter transmitter = new NetworkTransmitter();
				// On the wire a WelcomeMessage comes first, then a Uri array holding the batch.
				Assert.IsType<WelcomeMessage>(transmitter.Deserialize(client.GetStream()));
				Assert.Equal(2, ((Uri[]) transmitter.Deserialize(client.GetStream())).Length);
			}
			listener.Stop();
			TopologyTests.Shutdown(topology);
		}
	}

	public class ConfigurationTests
	{
		/// <summary>
		/// Import takes a path, so the text goes through a temp file that finally removes even when
		/// Import throws.
		/// </summary>
		private static SingletonConfiguration Import(string text)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, text);
			try
			{
				return SingletonConfiguration.Import(file);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ConfigurationRulesAreEnforced()
		{
			// Valid input: a Process uid is present, and enabled='yes' reads as true.
			SingletonConfiguration configuration = Import("<CrawlerConfiguration><Process uid='00112233445566778899aabbccddeeff' />" +
				"<Logging enabled='yes' fileName='x.log' /><ExternalInterface address='tcp://localhost:9100/' /></CrawlerConfiguration>");
			Assert.True(configuration.Logging.Enabled);
			Assert.Equal(9100, configuration.ExternalInterface.AddressUri.Port);

			// An empty configuration is rejected.
			Assert.Throws<CrawlerException>(() => Import("<CrawlerConfiguration />"));
			Assert.Throws<CrawlerException>(() => Import("<CrawlerConfiguration><Process uid='00000000000000000000000000000000' /></CrawlerConfiguration>"));
			// This Logging element, unlike the valid one, has no fileName and is rejected.
			Assert.Throws<CrawlerException>(() => Import("<CrawlerConfiguration><Process uid='00112233445566778899aabbccddeeff' />" +
				"<Logging enabled='true' /></CrawlerConfiguration>"));
			// A non-loopback ExternalInterface host comes out as InvalidOperationException
			// wrapping a CrawlerException.
			Exception remote = Assert.Throws<InvalidOperationException>(() => Import("<CrawlerConfiguration><Process uid='00112233445566778899aabbccddeeff' />" +
				"<ExternalInterface address='tcp://example.com:9100/' /></CrawlerConfiguration>"));
			Assert.IsType<CrawlerException>(remote.InnerException);
		}
	}
}
