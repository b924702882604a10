/*
 * Looks up a URL node by its id or by its URI.
 */
using System;

namespace Crawler
{
	interface IUrlProvider
	{
		UrlNode this[int id] { get; }
		UrlNode this[Uri url] { get; }
	}
}
