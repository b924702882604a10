/*
 * Holds three page counters, queued, downloaded and failed, as a serializable metrics object; the
 * attributes show them read-only under Counters in a property grid, while code still sets them
 * through the public setters.
 */
namespace Crawler
{
	using System;
	using System.ComponentModel;

	[Serializable]
	class UrlAssorterMetrics : global::Metrics
	{
		private int queuedPages;
		private int downloadedPages;
		private int failedPages;

		[Description("Number of queued pages so far.")]
		[Category("Counters")]
		[ReadOnly(true)]
		public int QueuedPages
		{
			get
			{
				return queuedPages;
			}
			set
			{
				queuedPages = value;
			}
		}

		[ReadOnly(true)]
		[Category("Counters")]
		[Description("Number of downloaded pages so far.")]
		public int DownloadedPages
		{
			get
			{
				return downloadedPages;
			}
			set
			{
				downloadedPages = value;
			}
		}

		[ReadOnly(true)]
		[Category("Counters")]
		[Description("Number of pages failed to download so far.")]
		public int FailedPages
		{
			get
			{
				return failedPages;
			}
			set
			{
				failedPages = value;
			}
		}
	}
}
