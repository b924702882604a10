/*
 * Exercises the client's data providers against the database, plus a few client components that
 * run on their own. Database tests first call Database.ResetClient, which empties the tables and
 * the cached queue sizes so earlier runs do not leak into counts. They then build a topology
 * holding only providers, fetch providers by id through Provider and check results through the
 * provider and through ClientTests.State. Component tests feed input connectors and take from
 * outputs, and GenericEventQueue is wired by hand without a topology.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Crawler.Tests
{
	public class ProviderTests
	{
		/// <summary>
		/// Fails the test when no provider has this id; asking for the wrong type throws
		/// InvalidCastException rather than failing an assertion.
		/// </summary>
		private static T Provider<T>(Topology topology, string name) where T : GenericProvider
		{
			GenericProvider provider;
			Assert.True(topology.Providers.TryGetFirstValue(name, out provider));
			return (T)provider;
		}

		/// <summary>
		/// Extra XML goes after the standard providers, so it can reference them, as the secondary
		/// host provider references database.
		/// </summary>
		private static Topology Providers(string extra = "")
		{
			return TopologyTests.Build("", "", Database.ClientProviders + extra);
		}

		[Fact]
		public void HostProvidersFindCreateCacheAndUpdateHosts()
		{
			Database.ResetClient();
			Topology topology = Providers("<Provider id='secondary' type='Crawler.SecondaryHostProvider, CrawlerClient'><Provider provider='reference:database' /></Provider>");
			CachedHostProvider hosts = Provider<CachedHostProvider>(topology, "hosts");
			bool existing;
			// The first call creates the host as pending; the second, given only scheme and host,
			// returns the same object, so the path plays no part in lookup.
			Host created = hosts.FindOrCreateHost(new Uri("http://www.site.example/page.html"), out existing);
			Assert.False(existing);
			Assert.True(created.Pending);
			Assert.Same(created, hosts.FindOrCreateHost("http://www.site.example", out existing));
			Assert.True(existing);
			// The indexer only looks up, giving null for an unknown host, and an ftp URL makes
			// FindOrCreateHost give null instead of a host.
			Assert.Null(hosts["http://unknown.example"]);
			Assert.Null(hosts.FindOrCreateHost(new Uri("ftp://www.site.example/"), out existing));

			// Update with false clears Pending; the host is read back through a second topology
			// and compared by Id and Pending, not identity, so the check covers what was stored.
			hosts.Update(created, false);
			Host found = Provider<CachedHostProvider>(Providers(), "hosts")["http://www.site.example"];
			Assert.Equal(created.Id, found.Id);
			Assert.False(found.Pending);

			// The secondary provider folds tertiary domains into one host.
			SecondaryHostProvider secondary = Provider<SecondaryHostProvider>(topology, "secondary");
			Host www = secondary.FindOrCreateHost("http://www.other.example", out existing);
			Assert.Same(www, secondary["http://ftp.other.example"]);
			Assert.Same(www, secondary[www.Id]);
			// A name directly under a two-part country suffix is a host of its own.
			Host one = secondary.FindOrCreateHost("http://one.co.uk", out existing);
			Assert.NotSame(one, secondary.FindOrCreateHost("http://two.co.uk", out existing));
			Assert.Same(one, secondary["http://www.one.co.uk"]);
		}

		[Fact]
		public void UrlQueueProviderCountsQueuedUrlsAndFiltersPendingOnes()
		{
			Database.ResetClient();
			Topology topology = Providers();
			UrlQueueProvider queue = Provider<UrlQueueProvider>(topology, "urlQueue");
			bool existing;
			int host = Provider<CachedHostProvider>(topology, "hosts").FindOrCreateHost("http://site.example", out existing).Id;

			int page = queue.Enqueue(new Uri("http://site.example/page.html"), -1, host, Priority.Normal, UrlState.Queued);
			queue.Enqueue(new Uri("http://site.example/open.html"), page, host, Priority.High, UrlState.Pending);
			queue.Enqueue(new Uri("http://site.example/closed/x.html"), page, host, Priority.Normal, UrlState.Pending);
			// Only Queued URLs count toward the queue size: two of the three are Pending, so a
			// single Normal URL shows.
			Assert.Equal("1 Normal", string.Join(",", queue.GetDownloadQueueSize(host).GetUrlGroups(host).Select(g => g.Count + " " + g.Priority)));

			UrlFilterRules rules = new UrlFilterRules(true);
			rules.Add(new SimpleUrlFilterRule(false, "/closed"));
			// open.html matches no rule and joins the queue at its High priority, while /closed
			// matches the rejecting rule and is stored with another state; the result lists only
			// the newly queued group.
			Assert.Equal("1 High", string.Join(",", queue.FilterPendingUrls(host, rules).GetUrlGroups(host).Select(g => g.Count + " " + g.Priority)));
			Assert.Equal("0/0", ClientTests.State("http://site.example/open.html"));
			Assert.Equal("4/0", ClientTests.State("http://site.example/closed/x.html"));
			Assert.Equal(2, queue.GetDownloadQueueSize(host).GetUrlGroups(host).Count);

			// IncreaseAttempts returns the running count, 1 then 2; MarkDownloaded then takes the
			// page out of the Normal group, leaving only High.
			Assert.Equal(1, queue.IncreaseAttempts(page, 500));
			Assert.Equal(2, queue.IncreaseAttempts(page, 500));
			queue.MarkDownloaded(page, Priority.Normal, 200);
			Assert.Equal("2/2", ClientTests.State("http://site.example/page.html"));
			Assert.Equal("1 High", string.Join(",", queue.GetDownloadQueueSize(host).GetUrlGroups(host).Select(g => g.Count + " " + g.Priority)));

			UrlNode node = Provider<SimpleUrlProvider>(topology, "urls")[new Uri("http://site.example/open.html#part")];
			// open.html was enqueued right after page and has the next id; its lookup by URL
			// succeeds despite the fragment.
			Assert.Equal(page, Provider<SimpleUrlProvider>(topology, "urls")[node.Id - 1].Id);
			Assert.Equal(Priority.High, node.Priority);
		}

		[Fact]
		public void DynamicHostProviderCountsAndDelaysHosts()
		{
			DynamicHostProvider provider = new DynamicHostProvider();
			Assert.Equal(0, provider.GetScheduledUrlCount(1));
			// Counts are per host: 0, +1 gives 1, +3 gives 4, -1 gives 3; decrementing an unknown
			// host or a count at zero throws InvalidOperationException.
			Assert.Equal(1, provider.IncScheduledUrlCount(1));
			Assert.Equal(4, provider.IncScheduledUrlCount(1, 3));
			Assert.Equal(3, provider.DecScheduledUrlCount(1));
			Assert.Throws<InvalidOperationException>(() => provider.DecScheduledUrlCount(2));
			Assert.Equal(1, provider.IncProcessedDocumentCount(1));
			Assert.Equal(0, provider.DecProcessedDocumentCount(1));
			Assert.Throws<InvalidOperationException>(() => provider.DecProcessedDocumentCount(1));

			Assert.Equal(TimeSpan.Zero, provider.AvailableIn(1));
			// The host stays unavailable for about the given span; a zero delay clears it again.
			provider.Delay(1, TimeSpan.FromMinutes(1));
			Assert.True(provider.AvailableIn(1) > TimeSpan.FromSeconds(50));
			provider.Delay(1, TimeSpan.Zero);
			Assert.Equal(TimeSpan.Zero, provider.AvailableIn(1));
		}

		[Fact]
		public void DirectoryListerWritesMatchingFilesAsUrls()
		{
			// The pattern is a regular expression, so notes.txt and the urls.txt output are left
			// out, and the relative path, space included, is appended to the prefix.
			string folder = Path.Combine(Path.GetTempPath(), "crawler-list-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "sub dir"));
			File.WriteAllText(Path.Combine(folder, "index.html"), "");
			File.WriteAllText(Path.Combine(folder, "sub dir", "page.html"), "");
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
			string list = Path.Combine(folder, "urls.txt");

			DirectoryLister.ListAsUrls(folder, @"\.html$", "http://site.example/", list);
			// Sorted before comparing, since directory enumeration order is not fixed.
			Assert.Equal(new[] { "http://site.example/index.html", "http://site.example/sub dir/page.html" }, File.ReadAllLines(list).OrderBy(line => line));
			Directory.Delete(folder, true);
		}
	}

	public class ClientComponentTests
	{
		[Fact]
		public void HostFilterPassesOnlyHostsWithItsSuffix()
		{
			Topology topology = TopologyTests.Build(
				"<Component id='filter' type='Crawler.HostFilter, CrawlerClient'><Item name='HostSuffix' value='.site.example' />" +
				"<Input connector='reference:in' /><Output connector='reference:out' /></Component>",
				"<Connector id='in' type='System.Uri, System' /><Connector id='out' type='System.Uri, System' />");
			topology.Start();
			// The suffix starts with a dot, so badsite.example fails like other.example, and
			// passing URLs keep their input order.
			foreach (string url in new[] { "http://www.other.example/", "http://www.site.example/a", "http://badsite.example/", "http://ftp.site.example/b" })
				TopologyTests.Queue<Uri>(topology, "in").Produce(new Uri(url));
			Assert.Equal(new[] { new Uri("http://www.site.example/a"), new Uri("http://ftp.site.example/b") }, TopologyTests.Take<Uri>(topology, "out", 2));
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void TimerComponentProducesTimesAtItsInterval()
		{
			Topology topology = TopologyTests.Build(
				"<Component id='timer' type='Crawler.TimerComponent, CrawlerClient'><Item name='Interval' value='200' /><Output connector='reference:ticks' /></Component>",
				"<Connector id='ticks' type='System.DateTime' capacity='1' />");
			topology.Start();
			var ticks = TopologyTests.Take<DateTime>(topology, "ticks", 3);
			// Only the second gap is checked, with 20 ms of slack under the 200 ms interval.
			Assert.True(ticks[2] - ticks[1] >= TimeSpan.FromMilliseconds(180));
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void GenericEventQueueSendsSubjectsWhenDueAndWithdrawsThem()
		{
			GenericEventQueue<string> queue = new GenericEventQueue<string>();
			queue.FrameworkInternalName = "events";
			Connector<Pair<TimeSpan, string>> input = new Connector<Pair<TimeSpan, string>>("in", 10);
			Connector<string> output = new Connector<string>("out", 10);
			queue.SourceConnector = input;
			queue.OutboundConnector = output;
			queue.Start();

			DateTime start = DateTime.Now;
			// now goes out at once and later after about 300 ms, hence the 280 ms bound; the
			// negative delay withdraws the subject due at 600 ms, which the empty output after
			// another 600 ms confirms.
			input.Produce(new Pair<TimeSpan, string>(TimeSpan.FromMilliseconds(300), "later"));
			input.Produce(new Pair<TimeSpan, string>(TimeSpan.FromMilliseconds(600), "withdrawn"));
			input.Produce(new Pair<TimeSpan, string>(TimeSpan.Zero, "now"));
			input.Produce(new Pair<TimeSpan, string>(TimeSpan.FromMilliseconds(-1), "withdrawn"));
			string subject;
			Assert.True(output.Consume(out subject));
			Assert.Equal("now", subject);
			Assert.True(output.Consume(out subject));
			Assert.Equal("later", subject);
			Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(280));
			Thread.Sleep(600);
			Assert.Equal(0, output.OccupiedSlots);

			// The consumer ends after the item it is waiting for once it is suspended.
			Thread suspend = new Thread(queue.Suspend);
			suspend.Start();
			Thread.Sleep(100);
			input.Produce(new Pair<TimeSpan, string>(TimeSpan.FromMilliseconds(-1), "none"));
			Assert.True(suspend.Join(5000));
		}
	}
}
