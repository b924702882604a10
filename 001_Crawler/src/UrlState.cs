/*
 * Lifecycle states of a URL, from Queued through Pending.
 */
namespace Crawler
{
	enum UrlState
	{
		Queued,
		Scheduled,
		Downloaded,
		Failed,
		Skipped,
		Pending
	}
}
