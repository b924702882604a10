using System;
using System.Net;

namespace Crawler
{
	/// <summary>
	/// Resolves host names through the system's resolver; a name that cannot be resolved throws
	/// SocketException.
	/// </summary>
	class DnsResolver : AutoDisposingProvider, IDnsResolver
	{
		public IPAddress[] this[string hostName]
		{
			get { return Dns.GetHostAddresses(hostName); }
		}

		public IPAddress[] this[Uri uri]
		{
			get { return this[uri.DnsSafeHost]; }
		}
	}
}
