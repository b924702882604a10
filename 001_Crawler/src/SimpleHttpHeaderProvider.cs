/*
 * Builds request headers for each URL: Host from the target, Referer only when one is given, a
 * User-Agent carrying this product's name and version, and Connection set to Close. Response
 * headers it receives are ignored.
 */
namespace Crawler
{
	using System;

	class SimpleHttpHeaderProvider : AutoDisposingProvider, IHttpHeaderProvider
	{
		public HttpRequestHeaders GetRequestHeaders(Uri url, Uri referer)
		{
			HttpRequestHeaders result = new HttpRequestHeaders();

			result.Host = new HttpHostHeader();
			result.Host.Uri = url;

			if (referer != null)
			{
				result.Referrer = new HttpReferrerHeader();
				result.Referrer.Url = referer;
			}
			
			result.UserAgent = new HttpUserAgentHeader();
			HttpProductToken productToken = new HttpProductToken();
			productToken.ProductName = ProductData.GetName();
			productToken.ProductVersion = ProductData.GetVersion();
			result.UserAgent.UserAgents.AddFirst(productToken);

			result.Connection = new HttpConnectionHeader();
			result.Connection.ConnectionType = HttpConnectionType.Close;

			return result;
		}

		public void ReportResponseHeaders(Uri url, HttpResponseHeaders headers) {}
	}
}
