/*
 * Download queue: adds URLs with a priority and state, and marks them downloaded or failed. It
 * counts attempts, puts failed URLs back in the queue for every host or a single one, and applies
 * filter rules to a host's pending, skipped or queued URLs.
 */
using System;

namespace Crawler
{
	interface IUrlQueueProvider : IUrlQueueSizeProvider
	{
		int Enqueue(Uri url, int refererId, int hostId, Priority priority, UrlState state);

		void MarkDownloaded(int urlId, Priority priority, int status);

		int IncreaseAttempts(int urlId, int status);

		void MarkFailed(int urlId, Priority priority, int status);

		void RetryFailed();

		void RetryFailed(int hostId);

		UrlCounter FilterPendingUrls(int hostId, UrlFilterRules rules);

		UrlCounter FilterSkippedUrls(int hostId, UrlFilterRules rules);

		UrlCounter FilterQueuedUrls(int hostId, UrlFilterRules rules);
	}
}
