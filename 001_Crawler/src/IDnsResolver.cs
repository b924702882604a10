/*
 * Resolves IP addresses either from a host name or from a URI.
 */
using System;
using System.Net;

namespace Crawler
{
	interface IDnsResolver
	{
		IPAddress[] this[string hostName] { get; }
		IPAddress[] this[Uri uri] { get; }
	}
}
