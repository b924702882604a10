/*
 * Drives the client's scheduling components (UrlAssorter, LoadBalancer and
 * SimpleSelectionStrategy), each in its own small topology, and checks the order of joined filter
 * rules. The assorter tests push URIs, rules, links and download statistics into its inputs and
 * read the UrlGroup events it emits, checking stored URL state through ClientTests.State. The
 * balancer test feeds UrlGroup changes and times what it releases. Tests that use the database
 * reset it first, so the first host gets id 1, which the expected group strings rely on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Crawler.Tests
{
	public class SchedulingTests
	{
		/// <summary>
		/// Renders host id, count, priority and event as one string, so a whole sequence of events
		/// compares as plain strings.
		/// </summary>
		private static string Group(UrlGroup group)
		{
			return string.Format("{0} {1} {2} {3}", group.HostId, group.Count, group.Priority, group.EventType);
		}

		[Fact]
		public void AssorterQueuesFiltersHoldsPendingAndRetriesUrls()
		{
			Database.ResetClient();
			// Every provider and connector is bound by role; groups has room for 100 items, so
			// events wait there until the test takes them.
			Topology topology = TopologyTests.Build(
				"<Component id='assorter' type='Crawler.UrlAssorter, CrawlerClient'>" +
				"<Provider role='urltable' provider='reference:urls' /><Provider role='host' provider='reference:hosts' />" +
				"<Provider role='urlqueue' provider='reference:urlQueue' />" +
				"<Input role='finisheddownload' connector='reference:statistics' /><Input role='documentlinks' connector='reference:links' />" +
				"<Input role='exclusionrules' connector='reference:rules' /><Input role='externaluri' connector='reference:externalIn' />" +
				"<Output role='internaluri' connector='reference:groups' /><Output role='externaluri' connector='reference:externalOut' /></Component>",
				"<Connector id='statistics' type='Crawler.DownloadStatistics, CrawlerClient' /><Connector id='links' type='Crawler.DocumentLinks, CrawlerClient' />" +
				"<Connector id='rules' type='Crawler.ParsedUrlFilterRules, CrawlerClient' /><Connector id='externalIn' type='System.Uri, System' />" +
				"<Connector id='groups' type='Crawler.UrlGroup, CrawlerClient' capacity='100' /><Connector id='externalOut' type='System.Uri, System' />",
				Database.ClientProviders);
			topology.Start();
			const string site = "http://site.example";

			// A new host: its robots.txt is queued first, at high priority; the page waits.
			TopologyTests.Queue<Uri>(topology, "externalIn").Produce(new Uri(site + "/index.html"));
			// The one queued URL is robots.txt for host 1, not the page.
			Assert.Equal("1 1 High Queued", Group(TopologyTests.Take<UrlGroup>(topology, "groups", 1)[0]));
			Assert.Equal("0/0", ClientTests.State(site + "/robots.txt"));
			Assert.Equal("5/0", ClientTests.State(site + "/index.html"));

			// Its rules release the host and queue the page.
			ParsedUrlFilterRules rules = new ParsedUrlFilterRules(true, new Uri(site + "/robots.txt"));
			rules.Add(new SimpleUrlFilterRule(false, "/private", FilterRulePosition.RobotsTxt));
			TopologyTests.Queue<ParsedUrlFilterRules>(topology, "rules").Produce(rules);
			Assert.Equal("1 1 Normal Queued", Group(TopologyTests.Take<UrlGroup>(topology, "groups", 1)[0]));
			Assert.Equal("0/0", ClientTests.State(site + "/index.html"));

			// Links: new ones are queued or skipped by the rules, known ones dropped, other hosts sent out.
			TopologyTests.Queue<DocumentLinks>(topology, "links").Produce(new DocumentLinks(new Uri(site + "/index.html"), new List<Uri> {
				new Uri(site + "/a.html"), new Uri(site + "/private/b.html"), new Uri(site + "/index.html"), new Uri("http://other.example/") }));
			Assert.Equal(new Uri("http://other.example/"), TopologyTests.Take<Uri>(topology, "externalOut", 1)[0]);
			// Of the four links, only a.html becomes a new queued URL: private/b.html is stored
			// with the skipped state by the robots rule, index.html is already known and
			// other.example goes to externalOut.
			Assert.Equal("1 1 Normal Queued", Group(TopologyTests.Take<UrlGroup>(topology, "groups", 1)[0]));
			Assert.Equal("4/0", ClientTests.State(site + "/private/b.html"));

			// A failing download is retried until MaxAttempts (3), then marked failed; each download frees its slot.
			Connector<DownloadStatistics> statistics = TopologyTests.Queue<DownloadStatistics>(topology, "statistics");
			for (int attempt = 1; attempt <= 3; attempt++)
				statistics.Produce(new DownloadStatistics(new Uri(site + "/a.html"), new DownloadStatus(404), 0, DateTime.Now));
			statistics.Produce(new DownloadStatistics(new Uri(site + "/index.html"), new DownloadStatus(200), 10, DateTime.Now));
			// The first two 404s each requeue a.html (Queued) and free its slot
			// (DownloadFinished); the third reaches MaxAttempts and only frees the slot; the 200
			// for index.html frees one more, giving these six events in order.
			Assert.Equal(new[] { "1 1 Normal Queued", "1 1 Normal DownloadFinished", "1 1 Normal Queued", "1 1 Normal DownloadFinished",
				"1 1 Normal DownloadFinished", "1 1 Normal DownloadFinished" }, TopologyTests.Take<UrlGroup>(topology, "groups", 6).Select(Group));
			Assert.Equal("3/3", ClientTests.State(site + "/a.html"));
			Assert.Equal("2/0", ClientTests.State(site + "/index.html"));
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void AssorterStopsQueueingAtThePageLimit()
		{
			Database.ResetClient();
			Topology topology = TopologyTests.Build(
				"<Component id='assorter' type='Crawler.UrlAssorter, CrawlerClient'><Item name='PageCountLimit' value='2' />" +
				"<Provider role='urltable' provider='reference:urls' /><Provider role='host' provider='reference:hosts' />" +
				"<Provider role='urlqueue' provider='reference:urlQueue' /><Input role='externaluri' connector='reference:externalIn' />" +
				"<Output role='internaluri' connector='reference:groups' /></Component>",
				"<Connector id='externalIn' type='System.Uri, System' /><Connector id='groups' type='Crawler.UrlGroup, CrawlerClient' capacity='100' />",
				Database.ClientProviders);
			topology.Start();
			// The robots.txt counts as the first page, so only the first of the two pages is queued.
			TopologyTests.Queue<Uri>(topology, "externalIn").Produce(new Uri("http://site.example/one.html"));
			TopologyTests.Queue<Uri>(topology, "externalIn").Produce(new Uri("http://site.example/two.html"));
			// Only the robots.txt group is taken; the sleep gives the assorter time to handle
			// two.html, which must not be stored at all.
			TopologyTests.Take<UrlGroup>(topology, "groups", 1);
			Thread.Sleep(1000);
			Assert.Equal("5/0", ClientTests.State("http://site.example/one.html"));
			Assert.Null(ClientTests.State("http://site.example/two.html"));
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void JoinedFilterRulesKeepEveryRuleInTheOrderOfItsPosition()
		{
			// Joined rules go in front of the held ones at First, behind them at RobotsTxt and Last.
			UrlFilterRules held = new UrlFilterRules(true);
			held.Add(new SimpleUrlFilterRule(true, "/a", FilterRulePosition.First));
			held.Add(new SimpleUrlFilterRule(false, "/b", FilterRulePosition.RobotsTxt));
			held.Add(new SimpleUrlFilterRule(true, "/c", FilterRulePosition.Last));
			UrlFilterRules joined = new UrlFilterRules(true);
			joined.Add(new SimpleUrlFilterRule(false, "/a", FilterRulePosition.First));
			joined.Add(new SimpleUrlFilterRule(true, "/b", FilterRulePosition.RobotsTxt));
			joined.Add(new SimpleUrlFilterRule(false, "/c", FilterRulePosition.Last));
			// AddRange keeps all six rules, repeated paths included, and each assertion holds only
			// if the earlier rule in the joined order decides: /a is rejected by the joined rule
			// placed in front, /b by the held rule kept in front, and /c accepted by the held Last
			// rule ahead of the joined one.
			held.AddRange(joined);
			Assert.Equal(6, held.Count);
			Assert.False(held.Match(new Uri("http://site.example/a")));
			Assert.False(held.Match(new Uri("http://site.example/b")));
			Assert.True(held.Match(new Uri("http://site.example/c")));
		}

		[Fact]
		public void LoadBalancerHandsOutFreeSlotsHighPriorityFirstAndPausesAfterDownloads()
		{
			Topology topology = TopologyTests.Build(
				"<Component id='balancer' type='Crawler.LoadBalancer, CrawlerClient'><Item name='MaxThreadCount' value='2' />" +
				"<Item name='WaitBetweenRequests' value='400' /><Input role='queuechange' connector='reference:changes' />" +
				"<Output role='downloadable' connector='reference:downloadable' /></Component>",
				"<Connector id='changes' type='Crawler.UrlGroup, CrawlerClient' /><Connector id='downloadable' type='Crawler.UrlGroup, CrawlerClient' />");
			topology.Start();
			Connector<UrlGroup> changes = TopologyTests.Queue<UrlGroup>(topology, "changes");

			// MaxThreadCount is 2, so of the three Normal URLs for host 7 only two are released,
			// as one group of count 2.
			changes.Produce(new UrlGroup(7, 3, Priority.Normal, UrlGroupEvent.Queued));
			Assert.Equal("7 2 Normal Queued", Group(TopologyTests.Take<UrlGroup>(topology, "downloadable", 1)[0]));

			// No free slot until a download finishes and its pause has passed.
			changes.Produce(new UrlGroup(7, 1, Priority.High, UrlGroupEvent.Queued));
			Thread.Sleep(300);
			Assert.Equal(0, TopologyTests.Queue<UrlGroup>(topology, "downloadable").OccupiedSlots);
			Stopwatch pause = Stopwatch.StartNew();
			// A finished download frees a slot, but the host is released only after
			// WaitBetweenRequests of 400 ms; the High group goes ahead of the Normal URL still
			// waiting, and the 350 ms bound leaves timing slack.
			changes.Produce(new UrlGroup(7, 1, Priority.Normal, UrlGroupEvent.DownloadFinished));
			Assert.Equal("7 1 High Queued", Group(TopologyTests.Take<UrlGroup>(topology, "downloadable", 1)[0]));
			Assert.True(pause.ElapsedMilliseconds >= 350, pause.ElapsedMilliseconds + " ms");
			TopologyTests.Shutdown(topology);
		}

		[Fact]
		public void SelectionStrategySchedulesQueuedUrlsAsNextPages()
		{
			Database.ResetClient();
			// The seeded index.html and the enqueued a.html give host 1 queued work; told of it by
			// a group, the strategy answers with a request for a.html carrying index.html as
			// referer.
			ClientTests.Seed("http://site.example", "index.html");
			Database.Scalar("SELECT Enqueue('http://site.example/a.html', 2, 1, 1, 0)");
			Topology topology = TopologyTests.Build(
				"<Component id='strategy' type='Crawler.SimpleSelectionStrategy, CrawlerClient'><Provider provider='reference:database' />" +
				"<Input role='queuedhost' connector='reference:hosts' /><Output role='nextpage' connector='reference:pages' /></Component>",
				"<Connector id='hosts' type='Crawler.UrlGroup, CrawlerClient' /><Connector id='pages' type='Crawler.DownloadRequest, CrawlerClient' />",
				Database.ClientProviders);
			topology.Start();
			TopologyTests.Queue<UrlGroup>(topology, "hosts").Produce(new UrlGroup(1, 5, Priority.Normal, UrlGroupEvent.Queued));
			DownloadRequest page = TopologyTests.Take<DownloadRequest>(topology, "pages", 1)[0];
			Assert.Equal(new Uri("http://site.example/a.html"), page.Url);
			Assert.Equal(new Uri("http://site.example/index.html"), page.Referer);
			// Scheduling changes the stored state of a.html, while robots.txt stays at 0/0.
			Assert.Equal("1/0", ClientTests.State("http://site.example/a.html"));
			Assert.Equal("0/0", ClientTests.State("http://site.example/robots.txt"));
			TopologyTests.Shutdown(topology);
		}
	}
}
