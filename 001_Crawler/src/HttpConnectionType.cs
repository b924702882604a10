/*
 * Two connection modes: keep the connection alive, or close it.
 */
namespace Crawler
{
	enum HttpConnectionType
	{
		KeepAlive,
		Close
	}
}
