/*
 * Transfer codings the Transfer-Encoding header can name, Identity first.
 */
namespace Crawler
{
	enum HttpTransferCoding
	{
		Identity,
		Chunked,
		GZip,
		Compress,
		Deflate
	}
}
