using System;
using System.Collections.Generic;

namespace Crawler
{
	/// <summary>
	/// The links of a downloaded document.
	/// </summary>
	class DocumentLinks
	{
		private Uri url;
		private List<Uri> links;

		public DocumentLinks(Uri url, List<Uri> links)
		{
			this.url = url;
			this.links = links;
		}

		public Uri Url { get { return url; } }
		public List<Uri> Links { get { return links; } }
	}

	/// <summary>
	/// Base of the parsers that take a document and produce its links.
	/// </summary>
	[InputConsumer(typeof(HttpDocument))]
	[OutputProducer(typeof(DocumentLinks))]
	abstract class LinkParser : SimpleFilter<HttpDocument, DocumentLinks>
	{
		protected abstract List<Uri> Parse(string html, Uri baseUrl);

		protected override IList<DocumentLinks> Filter(HttpDocument data)
		{
			List<DocumentLinks> result = new List<DocumentLinks>();
			result.Add(new DocumentLinks(data.Url, Parse(data.Content, data.Url)));
			return result;
		}

		/// <summary>
		/// An absolute http or https link without its fragment; anything else throws
		/// UriFormatException.
		/// </summary>
		protected Uri TestUrl(string url)
		{
			return TestUrl(new Uri(url, UriKind.Absolute));
		}

		/// <summary>
		/// The link resolved against the base URL, as TestUrl(string) checks it.
		/// </summary>
		protected Uri TestUrl(string url, Uri baseUrl)
		{
			return TestUrl(new Uri(baseUrl, url));
		}

		private static Uri TestUrl(Uri url)
		{
			if (!UrlTools.IsValidHost(url))
				throw new UriFormatException(string.Format("{0} is not an http or https address.", url));
			return UrlTools.RemoveFragment(url);
		}
	}
}
