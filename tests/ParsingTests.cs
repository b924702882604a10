/*
 * Feeds one HttpDocument through a parser component placed between two connectors and reads back
 * the single item it produces, checking HTML link extraction and robots.txt rule parsing;
 * HostExclusionRules is also tested directly. Run builds the topology with the shared
 * TopologyTests helpers, starts it, takes one output item under their timeout and shuts it down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Crawler.Tests
{
	public class ParsingTests
	{
		private static HttpDocument Document(string url, string content)
		{
			// Every document is built with status 200 and empty response headers.
			return new HttpDocument(new Uri(url), new DownloadStatus(200), DateTime.Now, new HttpResponseHeaders(), content);
		}

		private static List<T> Run<T>(string parser, string type, HttpDocument document)
		{
			// Types are looked up in the CrawlerClient assembly by prefixing the given class names
			// with Crawler.
			Topology topology = TopologyTests.Build(
				"<Component id='parser' type='Crawler." + parser + ", CrawlerClient'><Input connector='reference:in' /><Output connector='reference:out' /></Component>",
				"<Connector id='in' type='Crawler.HttpDocument, CrawlerClient' /><Connector id='out' type='Crawler." + type + ", CrawlerClient' />");
			topology.Start();
			TopologyTests.Queue<HttpDocument>(topology, "in").Produce(document);
			// Exactly one output item is awaited; a parser that produces nothing fails after
			// Take's timeout.
			List<T> result = TopologyTests.Take<T>(topology, "out", 1);
			TopologyTests.Shutdown(topology);
			return result;
		}

		/// <summary>
		/// The page has a base href and a meta refresh, plus a fragment link, an escaped ampersand,
		/// a mailto, a malformed URL, an iframe and an img.
		/// </summary>
		private const string Page =
			"<html><head><base href='http://base.example/dir/'><meta http-equiv='Refresh' content='5; url=next.html'></head><body>" +
			"<a href='a.html#part'>A</a><a href='/root.html?q=1&amp;r=2'>R</a><a href='mailto:someone@example.com'>M</a>" +
			"<a href='http://[bad'>B</a><iframe src='frame.html'></iframe><img src='picture.png'></body></html>";

		[Theory]
		[InlineData("SOLDERAHtmlParser")]
		[InlineData("MSHtmlParser")]
		public void HtmlParsersFollowBaseAndMetaRefreshAndDropBadLinks(string parser)
		{
			DocumentLinks links = Run<DocumentLinks>(parser, "DocumentLinks", Document("http://site.example/page.html", Page)).Single();
			Assert.Equal(new Uri("http://site.example/page.html"), links.Url);
			// Expected: links resolved against the base, the fragment dropped, &amp; decoded,
			// mailto and the malformed URL left out, the iframe src kept, the img src not, and the
			// refresh target last, while Url stays the page's own address.
			Assert.Equal(new[] { "http://base.example/dir/a.html", "http://base.example/root.html?q=1&r=2",
				"http://base.example/dir/frame.html", "http://base.example/dir/next.html" }, links.Links.Select(link => link.ToString()));
		}

		[Fact]
		public void RobotsTxtRulesApplyToUsOnly()
		{
			// Only the * group counts, so the other agent's blanket Disallow is skipped; field
			// names ignore case, trailing comments are cut, CRLF is accepted, and %7e must match a
			// ~ in the path.
			ParsedUrlFilterRules rules = Run<ParsedUrlFilterRules>("RobotsTxtParser", "ParsedUrlFilterRules", Document("http://site.example/robots.txt",
				"User-agent: other\nDisallow: /\n\nuser-agent: *\nallow: /private/open\nDisallow: /private # not for robots\r\nDISALLOW: /%7euser\n")).Single();
			Assert.Equal(new Uri("http://site.example/robots.txt"), rules.Source);
			// Three rules, one allow and two disallows; the allow for the open subpath wins inside
			// the disallowed path.
			Assert.Equal(3, rules.Count);
			Assert.False(rules.Match(new Uri("http://site.example/private/x.html")));
			Assert.True(rules.Match(new Uri("http://site.example/private/open/x.html")));
			Assert.False(rules.Match(new Uri("http://site.example/~user/x")));
			Assert.True(rules.Match(new Uri("http://site.example/index.html")));
		}

		[Fact]
		public void HostExclusionRulesReadRecordsWithCommentsToTheEnd()
		{
			HostExclusionRules exclusion = new HostExclusionRules();
			// The last record has no trailing newline, and its comment must still be cut off.
			exclusion.BuildExclusionTree("# rules\nUser-agent: * # all\nDisallow: /private # last line");
			Assert.Equal(1, exclusion.Rules.Count);
			Assert.False(exclusion.Rules.Match(new Uri("http://site.example/private/x.html")));
			Assert.True(exclusion.Rules.Match(new Uri("http://site.example/index.html")));
		}

		[Theory]
		[InlineData("")]
		[InlineData("User-agent: *\nDisallow:\n")]
		[InlineData("User-agent: BadBot\nDisallow: /\n")]
		public void RobotsTxtWithNothingForUsYieldsAnEmptyRuleSet(string content)
		{
			// The empty rule set still reaches the assorter, which releases the host with it.
			ParsedUrlFilterRules rules = Run<ParsedUrlFilterRules>("RobotsTxtParser", "ParsedUrlFilterRules", Document("http://site.example/robots.txt", content)).Single();
			// Empty content, an empty Disallow or rules for another agent all give zero rules, and
			// zero rules match everything.
			Assert.Equal(0, rules.Count);
			Assert.True(rules.Match(new Uri("http://site.example/index.html")));
		}
	}
}
