/*
 * Sends each downloaded document to the robots.txt, HTML or CSS output list; a document with any
 * other media type goes to no output.
 */
using System.Collections.Generic;

namespace Crawler
{
	[InputConsumer("downloadeddocument", typeof(HttpDocument))]
	[OutputProducer("text/css", typeof(HttpDocument))]
	[OutputProducer("text/html", typeof(HttpDocument))]
	[OutputProducer("robots.txt", typeof(HttpDocument))]
	class ParserSelector : SynchronousComplexFilter
	{
		[InputProperty("downloadeddocument")]
		HttpDocument document = null;

		[OutputProperty("text/html")]
		List<HttpDocument> toHtmlParser = new List<HttpDocument>();

		[OutputProperty("text/css")]
		List<HttpDocument> toCssParser = new List<HttpDocument>();

		[OutputProperty("robots.txt")]
		List<HttpDocument> toRobotsTxtParser = new List<HttpDocument>();

		protected override void Filter()
		{
			// The URL is tested before the content type, so a robots.txt file never goes to the
			// HTML or CSS parser, whatever type it is served as.
			if (UrlTools.IsRobotsTxt(document.Url))
			{
				// A null output list is skipped instead of being added to.
				if (toRobotsTxtParser != null)
					toRobotsTxtParser.Add(document);
			}
			else
			{
				switch (document.Headers.ContentType.FullMediaType)
				{
					case "text/html":
						if (toHtmlParser != null)
							toHtmlParser.Add(document);
						break;
					case "text/css":
						if (toCssParser != null)
							toCssParser.Add(document);
						break;
				}
			}
		}
	}
}
