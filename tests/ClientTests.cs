/*
 * End-to-end tests that run the crawler client against local Python web servers and a database.
 * Each test resets the client's database state and seeds hosts through SQL. It then starts
 * CrawlerClient.exe, waits for given log lines, and checks the printed downloads and the
 * status/attempts stored for each URL. Sleeps after the waits give late retries time to print
 * before assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Crawler.Tests
{
	public class ClientTests
	{
		/// <summary>
		/// Serves a folder on loopback with Python's http.server; disposing stops it.
		/// </summary>
		internal sealed class Site : IDisposable
		{
			/// <summary>
			/// The random suffix gives each Site its own folder, so two sites on different ports do
			/// not collide.
			/// </summary>
			public readonly string Folder = Path.Combine(Path.GetTempPath(), "crawler-site-" + Guid.NewGuid().ToString("N"));
			private readonly Process server;

			/// <summary>
			/// Files come in pairs: an even index is a relative path and the next entry is that
			/// file's content.
			/// </summary>
			public Site(int port, params string[] files)
			{
				for (int i = 0; i < files.Length; i += 2)
				{
					string path = Path.Combine(Folder, files[i]);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllText(path, files[i + 1]);
				}
				// Python's http.server, except that /error answers a chunked 500 with no Content-Length.
				File.WriteAllText(Folder + ".py", "import http.server, sys\n" +
					"class Handler(http.server.SimpleHTTPRequestHandler):\n" +
					"    def do_GET(self):\n" +
					"        if self.path != '/error': return super().do_GET()\n" +
					"        self.send_response(500); self.send_header('Transfer-Encoding', 'chunked'); self.end_headers()\n" +
					"        self.wfile.write(b'4\\r\\nfail\\r\\n0\\r\\n\\r\\n')\n" +
					"http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()\n");
				// The script path is quoted in case the temp folder has spaces. The port arrives
				// as sys.argv[1].
				ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Folder + ".py\" " + port);
				start.WorkingDirectory = Folder;
				start.UseShellExecute = false;
				start.RedirectStandardError = true;
				server = Process.Start(start);
				// Standard error is read and discarded, so the server's request log cannot fill
				// the pipe and stall the process.
				server.ErrorDataReceived += (sender, e) => { };
				server.BeginErrorReadLine();
				// A fixed one-second pause gives the server time to bind before the crawl starts.
				System.Threading.Thread.Sleep(1000);
			}

			public void Dispose()
			{
				// The process is ended and awaited before the folder is deleted, because it runs
				// with that folder as its working directory.
				server.Kill();
				server.WaitForExit();
				Directory.Delete(Folder, true);
				File.Delete(Folder + ".py");
			}
		}

		/// <summary>
		/// Seeds a crawl as the README does: the host, its robots.txt queued first and the page
		/// pending until the rules are known.
		/// </summary>
		internal static void Seed(string host, string page)
		{
			// Both Enqueue calls run in one SELECT over the row FindOrCreateHost returns, so both
			// URLs carry that host's id.
			Database.Scalar(string.Format("SELECT Enqueue('{0}/robots.txt', NULL, h.id, 0, 0), Enqueue('{0}/{1}', NULL, h.id, 1, 5) FROM FindOrCreateHost('{0}') h", host, page));
		}

		internal static object State(string url)
		{
			// Yields "status/attempts", for example "3/3", or null when the URL has no row.
			return Database.Scalar("SELECT status || '/' || attempts FROM urls WHERE url = '" + url + "'");
		}

		[Fact]
		public void ClientCrawlsALocalSiteFromItsSeed()
		{
			Database.ResetClient();
			const string site = "http://127.0.0.1:18000";
			using (new Site(18000,
				"robots.txt", "User-agent: *\nDisallow: /private\n",
				"index.html", "<a href='a.html'>A</a><a href='b.html'>B</a><a href='private/secret.html'>S</a>" +
					"<a href='missing.html'>M</a><a href='error'>F</a><a href='http://elsewhere.example:18000/page.html'>E</a>",
				"a.html", "<a href='index.html'>home</a><a href='c.html'>C</a>",
				"b.html", "<a href='a.html'>A</a><a href='c.html#part'>C</a>",
				"c.html", "<a href='b.html'>B</a>",
				"private/secret.html", "secret"))
			{
				Seed(site, "index.html");
				using (RunningProgram client = new RunningProgram("001_Crawler", "CrawlerClient.exe"))
				{
					// Waits up to 60 for all three lines: the last page reached, the 404 page and
					// the chunked 500 page.
					client.WaitFor(60, "Parsed: " + site + "/c.html", "Download failed (404): " + site + "/missing.html", "Download failed (500): " + site + "/error");
					client.WaitFor(30, line => line.Contains("[externalSender] Transmission failure"), "the external link leaving");
					System.Threading.Thread.Sleep(2000);
					// a.html and c.html are linked from several pages, once as c.html#part, yet
					// each must be fetched once. The two failing pages are fetched three times
					// each, and the page under /private never is.
					string[] downloads = client.Lines.Where(line => line.Contains("Download started")).ToArray();

					Assert.Contains("/robots.txt", downloads[0]);
					Assert.Equal(1, downloads.Count(line => line.EndsWith("/a.html")));
					Assert.Equal(1, downloads.Count(line => line.EndsWith("/c.html")));
					Assert.Equal(3, downloads.Count(line => line.EndsWith("/missing.html")));
					Assert.Equal(3, downloads.Count(line => line.EndsWith("/error")));
					Assert.DoesNotContain(downloads, line => line.Contains("private"));
					// index.html has six links, and one of them points at another host.
					Assert.Contains(client.Lines, line => line.Contains("1 external urls out of 6"));
				}
				Assert.Equal("2/0", State(site + "/robots.txt"));
				Assert.Equal("2/0", State(site + "/index.html"));
				Assert.Equal("2/0", State(site + "/c.html"));
				Assert.Equal("4/0", State(site + "/private/secret.html"));
				Assert.Equal("3/3", State(site + "/missing.html"));
				Assert.Equal("3/3", State(site + "/error"));
				// The external link is handed off and never stored for this client.
				Assert.Null(State("http://elsewhere.example:18000/page.html"));
			}
		}

		[Fact]
		public void RestartedClientGoesOnWithTheHostsItKnows()
		{
			Database.ResetClient();
			const string site = "http://127.0.0.1:18000", other = "http://127.0.0.1:18001";
			string[] files = { "robots.txt", "User-agent: *\nDisallow: /no/\n" };
			// Pages p1 to p10 form a chain, each also linking a page under the disallowed /no/
			// folder. p10 links p11, which does not exist.
			for (int page = 1; page <= 10; page++)
				files = files.Concat(new[] { "p" + page + ".html", "<a href='p" + (page + 1) + ".html'>next</a><a href='no/" + page + ".html'>no</a>" }).ToArray();
			// Only the last page links the other host, which is crawled to the end before the restart.
			files[files.Length - 1] += "<a href='" + other + "/missing.html'>gone</a>";
			using (new Site(18000, files))
			using (new Site(18001, "robots.txt", "", "b.html", "b"))
			{
				Seed(site, "p1.html");
				Seed(other, "b.html");
				// The first run stops once p3 and the other host's page are parsed, mid-crawl.
				using (RunningProgram client = new RunningProgram("001_Crawler", "CrawlerClient.exe"))
					client.WaitFor(60, "Parsed: " + site + "/p3.html", "Parsed: " + other + "/b.html");
				using (RunningProgram client = new RunningProgram("001_Crawler", "CrawlerClient.exe"))
				{
					client.WaitFor(60, "Download failed (404): " + site + "/p11.html");
					client.WaitFor(30, line => client.Lines.Count(printed => printed.Contains("Download failed (404): " + other + "/missing.html")) >= 3, "three failures of the other host's missing page");
					System.Threading.Thread.Sleep(1000);
					// The restarted client must go on from the database without fetching this
					// host's robots.txt again.
					Assert.DoesNotContain(client.Lines, line => line.Contains("Download started: " + site + "/robots.txt"));
				}
				Assert.Equal("3/3", State(other + "/missing.html"));
				for (int page = 1; page <= 10; page++)
				{
					Assert.Equal("2/0", State(site + "/p" + page + ".html"));
					Assert.Equal("4/0", State(site + "/no/" + page + ".html"));
				}
			}
		}

		[Fact]
		public void ClientPrintsItsUsage()
		{
			using (RunningProgram help = new RunningProgram("001_Crawler", "CrawlerClient.exe", "-?"))
			{
				// With -? the program prints its usage and exits. The line is then already
				// captured, so a one-second wait is enough.
				Assert.True(help.WaitForExit(30));
				help.WaitFor(1, "Usage: CrawlerClient.exe [<configuration file> <setup file>]");
			}
		}
	}
}
