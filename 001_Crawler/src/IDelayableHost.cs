/*
 * Asks how long until a host is available, and delays it.
 */
using System;

namespace Crawler
{
	interface IDelayableHost
	{
		TimeSpan AvailableIn(int hostId);

		void Delay(int hostId, TimeSpan time);
	}
}
