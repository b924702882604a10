/*
 * Runs the Marshaller program as a separate process and drives it over TCP with test clients,
 * checking which client each link is handed back to; MarshallDatabase and the domain types are
 * also tested directly. Each Client listens on its own loopback port for the marshaller's reply
 * connection. It sends links through a NetworkSender whose connector URI carries the marshaller's
 * port, the client's reply address and its identifier, and it collects every Uri array that
 * arrives after the WelcomeMessage. Both marshaller tests empty the domain_jobs table first, so
 * earlier runs leave no assignments behind. DomainTests installs a fixed, sorted top-level domain
 * list before each test.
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
	public class MarshallerTests
	{
		/// <summary>
		/// A client as the marshaller sees one: it sends links through the framework's
		/// NetworkSender, announcing its identifier and reply address, and collects what the
		/// marshaller sends back on that address.
		/// </summary>
		private sealed class Client : IDisposable
		{
			/// <summary>
			/// Bound to port 0; its actual port becomes the reply address the marshaller connects
			/// back to.
			/// </summary>
			private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly NetworkSender sender = new NetworkSender();
			private readonly List<Uri> received = new List<Uri>();
			private readonly Thread reader;

			public Client(Guid identifier)
			{
				listener.Start();
				// Recipient before the query, reply address as the query and the identifier as the
				// fragment; the marshaller listens on 9300 in these tests.
				sender.RemoteConnector = new Uri(string.Format("tcp://localhost:9300/?tcp://localhost:{0}/#{1}",
					((IPEndPoint)listener.LocalEndpoint).Port, identifier));
				reader = new Thread(Read);
				reader.Start();
			}

			private void Read()
			{
				// Accepts one connection, expects a WelcomeMessage and then appends each Uri array
				// until a read fails; that failure, when the stream closes or the listener stops,
				// ends the thread quietly.
				try
				{
					using (TcpClient connection = listener.AcceptTcpClient())
					{
						NetworkTransmitter transmitter = new NetworkTransmitter();
						Assert.IsType<WelcomeMessage>(transmitter.Deserialize(connection.GetStream()));
						while (true)
						{
							Uri[] uris = (Uri[])transmitter.Deserialize(connection.GetStream());
							// Locked because Received reads the list from the test thread.
							lock (received) received.AddRange(uris);
						}
					}
				}
				catch (Exception) { }
			}

			public void Send(params string[] urls)
			{
				foreach (string url in urls)
					sender.Send(new Uri(url));
			}

			public string[] Received
			{
				get { lock (received) return received.Select(uri => uri.ToString()).ToArray(); }
			}

			public void Dispose()
			{
				// Stopping the listener makes a reader still waiting in AcceptTcpClient fail out,
				// so the join can finish; it waits at most ten seconds.
				sender.Dispose();
				listener.Stop();
				reader.Join(10000);
			}
		}

		[Fact]
		public void MarshallerHandsLinksToTheClientThatOwnsTheirDomain()
		{
			Database.Scalar("TRUNCATE domain_jobs");
			Guid first = Guid.NewGuid(), second = Guid.NewGuid();
			using (RunningProgram marshaller = new RunningProgram("003_Crawler", "Marshaller.exe"))
			using (Client a = new Client(first))
			{
				// The marshaller has to finish starting before any client connects.
				marshaller.WaitFor(30, "[ init ] Starting components...");
				// Localhost links are dropped, but the sender is registered.
				a.Send("http://localhost/registering");
				marshaller.WaitFor(10, "Incoming connection");
				// b is created only after a's connection is logged, so a is registered first; that
				// order decides the assignments below.
				Client b = new Client(second);
				b.Send("http://localhost/registering");
				marshaller.WaitFor(10, line => marshaller.Lines.Count(l => l.Contains("Incoming connection")) == 2, "the second client");

				// example.org goes to the earliest registered client with the fewest domains (a),
				// example.com then to b, example.xyz (a newer top-level domain) to a; links seen
				// before, outside the constraints, to IP literals or not http are dropped.
				a.Send("http://www.example.org/page.html", "http://www.example.org/page.html", "http://www.example.net/excluded.html",
					"http://127.0.0.2/literal.html", "https://www.example.org/secure.html", "http://www.example.com/a.html", "http://www.example.xyz/new.html");
				// The sleep after both sends are logged gives the reader threads time to store the
				// batches.
				marshaller.WaitFor(20, line => marshaller.Lines.Count(l => l.Contains("[Sender Proxy] Sending")) == 2, "both batches");
				Thread.Sleep(500);
				Assert.Equal(new[] { "http://www.example.org/page.html", "http://www.example.xyz/new.html" }, a.Received);
				Assert.Equal(new[] { "http://www.example.com/a.html" }, b.Received);

				// b leaves and comes back: its domain is still its job.
				b.Dispose();
				using (Client again = new Client(second))
				{
					again.Send("http://www.example.com/b.html");
					marshaller.WaitFor(20, line => marshaller.Lines.Count(l => l.Contains("[Sender Proxy] Sending")) == 3, "the batch after reconnecting");
					Thread.Sleep(500);
					// The .com link goes to the reconnected client because the job stays with the
					// identifier.
					Assert.Equal(new[] { "http://www.example.com/b.html" }, again.Received);
				}

				// A connection with no readable message and one whose reply address is closed are
				// refused; the marshaller goes on accepting.
				int accepted = marshaller.Lines.Count(l => l.Contains("accepted"));
				// Four bytes that form no readable message must be answered with an "inadequate
				// identification" log line.
				using (TcpClient garbage = new TcpClient("localhost", 9300))
					garbage.GetStream().Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
				marshaller.WaitFor(10, "inadequate identification");
				// Starting and stopping yields a port with nothing listening, used as an
				// unreachable reply address.
				TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
				closed.Start();
				closed.Stop();
				// One sender gives that closed port as reply address and one gives none; after
				// each, the accepted count must rise by one, and an "unreachable" line must appear
				// at the end.
				foreach (string reply in new[] { "?tcp://localhost:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/", "" })
					using (NetworkSender sender = new NetworkSender())
					{
						sender.RemoteConnector = new Uri("tcp://localhost:9300/" + reply + "#" + Guid.NewGuid());
						sender.Send(new Uri("http://localhost/registering"));
						accepted++;
						marshaller.WaitFor(10, line => marshaller.Lines.Count(l => l.Contains("accepted")) == accepted, "the welcome of a client after the refused ones");
					}
				marshaller.WaitFor(10, "unreachable");
			}
		}

		[Fact]
		public void MarshallDatabaseAssignsJobsToRegisteredClientsOnly()
		{
			Database.Scalar("TRUNCATE domain_jobs");
			MarshallDatabase database = new MarshallDatabase();
			database.ConnectionString = Database.ConnectionString;
			// The static top-level list must include com before domains are built from it.
			Assert.Contains("com", Domain.TopLevelDomains);
			Domain org = new Domain("www.example.org").SecondaryDomain;
			Assert.Equal(Guid.Empty, database[org]);

			Guid first = Guid.NewGuid(), second = Guid.NewGuid();
			database.RegisterGuid(first);
			database.RegisterGuid(second);
			// Registering first again adds no duplicate: the next assignments go to first and then
			// to second, which has no job yet.
			database.RegisterGuid(first);
			Assert.Equal(first, database.AssignJob(org));
			Assert.Equal(first, database[org]);
			Assert.Equal(second, database.AssignJob(new Domain("www.example.xyz").SecondaryDomain));

			// A new start clears the registry, so earlier jobs no longer count.
			MarshallDatabase restarted = new MarshallDatabase();
			restarted.ConnectionString = Database.ConnectionString;
			Assert.Equal(Guid.Empty, restarted[org]);
		}
	}

	public class DomainTests
	{
		public DomainTests()
		{
			// Sorted before it is installed; co is in the list, so names under co.uk keep one more
			// label in their secondary domain.
			string[] domains = { "com", "org", "net", "edu", "uk", "co" };
			Array.Sort(domains);
			Domain.TopLevelDomains = domains;
		}

		[Fact]
		public void DomainsReadHostNamesAndFindTheirSecondaryDomain()
		{
			// Components run in reverse host order, top level first; the secondary domain keeps
			// the top level and one label, or one more when the next label is also listed, as co
			// is.
			Assert.Equal(new[] { "com", "example", "www" }, new Domain("www.example.com").Components);
			Assert.Equal("com.example", new Domain("a.b.example.com").SecondaryDomain.ToString());
			Assert.Equal("uk.co.example", new Domain("www.example.co.uk").SecondaryDomain.ToString());
			// IP literals, single-label names and unlisted top levels are rejected on
			// construction; localhost constructs but has no secondary domain.
			Assert.Throws<IPAsDomainException>(() => new Domain("127.0.0.1"));
			Assert.Throws<InvalidDomainNameException>(() => new Domain("intranet"));
			Assert.Throws<InvalidDomainNameException>(() => new Domain("www.example.invalid"));
			Assert.Throws<InvalidDomainNameException>(() => new Domain("localhost").SecondaryDomain);
		}

		[Fact]
		public void ConstraintsAcceptAffirmativeAndRejectNegativeDomains()
		{
			// Affirmative: any .com name and names below example.org; negative: names under
			// blocked.com. The asserts show + requires at least one label beyond example.org, and
			// names matching no affirmative rule, such as the .net one, fail.
			DomainConstraints constraints = new DomainConstraints(
				new[] { new Domain(new[] { "com", "*" }), new Domain(new[] { "org", "example", "+" }) },
				new[] { new Domain(new[] { "com", "blocked", "*" }) });
			Assert.True(constraints.HostSatisfiesConstraints(new Domain("www.example.com")));
			Assert.True(constraints.HostSatisfiesConstraints(new Domain("example.com")));
			Assert.False(constraints.HostSatisfiesConstraints(new Domain("www.blocked.com")));
			Assert.True(constraints.HostSatisfiesConstraints(new Domain("www.example.org")));
			Assert.False(constraints.HostSatisfiesConstraints(new Domain("example.org")));
			Assert.False(constraints.HostSatisfiesConstraints(new Domain("www.example.net")));

			// The shipped file, as PrincipalMarshaller reads it.
			DomainConstraints shipped = (DomainConstraints)new System.Xml.Serialization.XmlSerializer(typeof(DomainConstraints))
				.Deserialize(new StringReader(File.ReadAllText(Path.Combine(RunningProgram.Root, "003_Crawler/DomainConstraints.xml"))));
			// AddConstraints is called after deserializing and before any check, as for the
			// hand-built constraints.
			shipped.AddConstraints();
			Assert.True(shipped.HostSatisfiesConstraints(new Domain("www.example.org")));
			Assert.False(shipped.HostSatisfiesConstraints(new Domain("www.example.net")));
		}

		[Fact]
		public void AcceleratorKeepsRecentKeysAndPrintsItsEntries()
		{
			// A key already present makes TestAndAdd return true.
			AcceleratorSet<string> set = new AcceleratorSet<string>(4);
			Assert.False(set.TestAndAdd("a"));
			Assert.True(set.TestAndAdd("a"));
			AcceleratorMap<int, string> map = new AcceleratorMap<int, string>(8);
			map.Add(3, "three");
			string value;
			Assert.True(map.TryGetValue(3, out value));
			Assert.Equal("three", value);
			Assert.False(map.TryGetValue(4, out value));

			// Console output is redirected while AcceleratorTest runs, restored in finally, and
			// its non-empty lines are counted.
			TextWriter output = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut(writer);
			try { new AcceleratorTest(); }
			finally { Console.SetOut(output); }
			Assert.Equal(40, writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
		}
	}
}
