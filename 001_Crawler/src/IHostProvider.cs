/*
 * Finds Host objects by id, full name or URL, creates them on demand and reports whether they
 * already existed, and updates or passivates them; also defines the two URL group events.
 */
using System;
using System.Collections.Generic;

namespace Crawler
{
	interface IHostProvider
	{
		ICollection<Host> GetActiveHosts();

		Host this[int id] { get; }
		Host this[string fullName] { get; }
		Host this[Uri url] { get; }

		Host FindOrCreateHost(string fullName, out bool existing);

		Host FindOrCreateHost(Uri url, out bool existing);

		void Update(Host host, bool pending);

		void PassivateHost(int id);
	}

	public enum UrlGroupEvent
	{
		Queued,
		DownloadFinished
	}
}
