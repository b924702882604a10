/*
 * Builds request headers for a URL and referer, and takes response headers back.
 */
using System;

namespace Crawler
{
	interface IHttpHeaderProvider
	{
		HttpRequestHeaders GetRequestHeaders(Uri url, Uri referer);

		void ReportResponseHeaders(Uri url, HttpResponseHeaders headers);
	}
}
