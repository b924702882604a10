/*
 * Pulls link URIs out of an HTML string with the MSHTML document object. The markup is written
 * into a new document, a first <base> element with a usable href replaces baseUrl, then the
 * attribute named by each urlAttributes entry is read from every matching tag, and meta refresh
 * targets are added last. Each candidate goes through TestUrl or TestMetaRedirect, and a malformed
 * one is skipped without stopping the others.
 */
namespace Crawler
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using mshtml;

	class MSHtmlParser : HtmlParser
	{
		protected override List<Uri> Parse(string html, Uri baseUrl)
		{
			// Getting ready.
			HTMLDocumentClass document = new HTMLDocumentClass();
			((IHTMLDocument2)document).write(new object[] { html });
			List<Uri> links = new List<Uri>();

			// Checking whether there's a <base> tag.
			IEnumerator baseElements = document.getElementsByTagName("base").GetEnumerator();
			// Only the first <base> element is looked at.
			IHTMLElement element = baseElements.MoveNext() ? (IHTMLElement)baseElements.Current : null;

			if (element != null)
			{
				object att = element.getAttribute("href", 2);

				if (att != null)
				{
					try
					{
						// A malformed base href is ignored, and links resolve against the URL the
						// caller passed.
						baseUrl = TestUrl(att.ToString());
					}
					catch (UriFormatException) {}
				}
			}

			// Getting the href attributes from specific tags.
			foreach (HtmlParser.TagAttribute tagAttribute in urlAttributes)
			{
				IEnumerator tagElements = document.getElementsByTagName(tagAttribute.TagName).GetEnumerator();
				IHTMLElement tagElement;
				object att;

				// The finally block disposes the COM enumerator even when reading an element
				// throws.
				try
				{
					while (tagElements.MoveNext())
					{
						tagElement = (IHTMLElement)tagElements.Current;
						att = tagElement.getAttribute(tagAttribute.Attribute, 2);

						if (att != null)
						{
							try
							{
								// A single bad link is skipped here so the rest of the page's
								// links are still collected.
								links.Add(TestUrl(att.ToString(), baseUrl));
							}
							catch (UriFormatException) {}
						}
					}
				}
				finally
				{
					IDisposable tagDisposable = tagElements as IDisposable;
					if (tagDisposable != null) tagDisposable.Dispose();
				}
			}

			// Getting redirects.
			IEnumerator metaElements = document.getElementsByTagName("meta").GetEnumerator();
			IHTMLElement metaElement;
			object httpEquiv, content;

			try
			{
				while (metaElements.MoveNext())
				{
					metaElement = (IHTMLElement)metaElements.Current;
					httpEquiv = metaElement.getAttribute("httpequiv", 2);

					// Compared after lowercasing, so "Refresh" and "REFRESH" both count as a
					// redirect.
					if (httpEquiv != null && httpEquiv.ToString().ToLower() == "refresh")
					{
						content = metaElement.getAttribute("content", 2);

						if (content != null)
						{
							try
							{
								links.Add(TestMetaRedirect(content.ToString(), baseUrl));
							}
							catch (UriFormatException) {}
						}
					}
				}
			}
			finally
			{
				IDisposable metaDisposable = metaElements as IDisposable;
				if (metaDisposable != null) metaDisposable.Dispose();
			}

			// Duplicates are not removed; tag links come first in urlAttributes order, then
			// redirects.
			return links;
		}
	}
}
