/*
 * Reports queue sizes for one host or for all host groups.
 */
using System.Collections.Generic;

namespace Crawler
{
	interface IUrlQueueSizeProvider
	{
		UrlCounter GetDownloadQueueSize(int hostId);

		List<UrlGroup> ListHostQueueSizes();
	}
}
