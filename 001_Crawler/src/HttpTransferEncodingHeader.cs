/*
 * Transfer-Encoding header holding one coding and converting it to and from its lowercase name.
 */
using System;

namespace Crawler
{
	[Serializable]
	class HttpTransferEncodingHeader : HttpHeader
	{
		HttpTransferCoding coding;

		public HttpTransferEncodingHeader() : base("Transfer-Encoding") { }

		public static string GetName()
		{
			return "Transfer-Encoding";
		}

		public HttpTransferCoding Coding
		{
			get
			{
				return coding;
			}
			set
			{
				coding = value;
			}
		}

		public override string Value
		{
			get
			{
				switch (coding)
				{
					case HttpTransferCoding.Chunked:
						return "chunked";
					case HttpTransferCoding.GZip:
						return "gzip";
					case HttpTransferCoding.Compress:
						return "compress";
					case HttpTransferCoding.Deflate:
						return "deflate";
					default:
						// Identity falls through to here, so it has no text and reads as null.
						return null;
				}
			}
			set
			{
				// Matching ignores case, e.g. "GZIP" sets GZip, which reads back as "gzip"; an
				// unknown name throws and keeps the current coding.
				switch (value.ToLowerInvariant())
				{
					case "identity":
						coding = HttpTransferCoding.Identity;
						break;
					case "chunked":
						coding = HttpTransferCoding.Chunked;
						break;
					case "gzip":
						coding = HttpTransferCoding.GZip;
						break;
					case "compress":
						coding = HttpTransferCoding.Compress;
						break;
					case "deflate":
						coding = HttpTransferCoding.Deflate;
						break;
					default:
						throw new CrawlerException(string.Format("Transfer-Encoding {0} is not supported.", value));
				}
			}
		}
	}
}
