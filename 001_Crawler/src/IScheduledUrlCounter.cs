/*
 * Per-host count of scheduled URLs, with a single-step or bulk increase.
 */
namespace Crawler
{
	interface IScheduledUrlCounter
	{
		int GetScheduledUrlCount(int hostId);
		int IncScheduledUrlCount(int hostId);
		int IncScheduledUrlCount(int hostId, int count);
		int DecScheduledUrlCount(int hostId);
	}
}
