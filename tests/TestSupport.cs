using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Crawler.Tests
{
	/// <summary>
	/// Runs one of the programs under Mono from its own folder, as the README starts it, and
	/// collects what it prints; disposing kills it.
	/// </summary>
	public sealed class RunningProgram : IDisposable
	{
		public static string Root
		{
			get
			{
				string folder = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists(Path.Combine(folder, "002_Crawler")))
					folder = Path.GetDirectoryName(folder.TrimEnd('/'));
				return folder;
			}
		}

		private readonly Process process;
		private readonly List<string> lines = new List<string>();

		public RunningProgram(string folder, string exe, string arguments = "")
		{
			string directory = Path.Combine(Root, folder);
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(directory, "bin/Debug/net48", exe) + " " + arguments);
			start.WorkingDirectory = directory;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			process = Process.Start(start);
			process.OutputDataReceived += Collect;
			process.ErrorDataReceived += Collect;
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		private void Collect(object sender, DataReceivedEventArgs e)
		{
			if (e.Data != null)
				lock (lines) lines.Add(e.Data);
		}

		public string[] Lines
		{
			get { lock (lines) return lines.ToArray(); }
		}

		/// <summary>
		/// Waits until every text has been printed, or fails with what was printed.
		/// </summary>
		public void WaitFor(int seconds, params string[] texts)
		{
			foreach (string text in texts)
				WaitFor(seconds, line => line.Contains(text), text);
		}

		public void WaitFor(int seconds, Func<string, bool> printed, string description)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!Lines.Any(printed))
			{
				if (DateTime.Now > end || process.HasExited)
					Assert.Fail("Missing " + description + " in:\n" + string.Join("\n", Lines.Where(line => !line.Contains("Counter]")).Take(200)));
				Thread.Sleep(200);
			}
		}

		public bool WaitForExit(int seconds)
		{
			if (!process.WaitForExit(seconds * 1000))
				return false;
			// The overload without a timeout also waits for the readers to take the last lines.
			process.WaitForExit();
			return true;
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill();
				process.WaitForExit();
			}
		}
	}
}

namespace Crawler.Tests
{
	/// <summary>
	/// The crawler database of the README (role, password and database crawler on localhost).
	/// </summary>
	public static class Database
	{
		public const string ConnectionString = "Host=localhost;Username=crawler;Password=crawler;Database=crawler";

		public static object Scalar(string sql)
		{
			using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(ConnectionString))
			{
				connection.Open();
				return new Npgsql.NpgsqlCommand(sql, connection).ExecuteScalar();
			}
		}

		/// <summary>
		/// Empties the client's tables, and the queue sizes the URL queue provider keeps for the
		/// whole process.
		/// </summary>
		public static void ResetClient()
		{
			Scalar("TRUNCATE urls, hosts, host_settings RESTART IDENTITY");
			typeof(UrlQueueProvider).GetField("queueSize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		}

		public static string ClientProviders =
			"<Provider id='database' type='Crawler.ClientDataProvider, CrawlerClient' connectionString='" + ConnectionString + "' />" +
			"<Provider id='hosts' type='Crawler.CachedHostProvider, CrawlerClient'><Provider provider='reference:database' /></Provider>" +
			"<Provider id='urls' type='Crawler.SimpleUrlProvider, CrawlerClient'><Provider provider='reference:database' /></Provider>" +
			"<Provider id='urlQueue' type='Crawler.UrlQueueProvider, CrawlerClient'><Provider provider='reference:database' />" +
			"<Provider role='urltable' provider='reference:urls' /></Provider>";
	}
}
