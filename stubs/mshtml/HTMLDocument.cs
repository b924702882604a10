// Stand-in for MSHTML, the Windows HTML engine reached through COM, which cannot run here. It
// offers the members MSHtmlParser calls, over HtmlAgilityPack.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace mshtml
{
	interface IHTMLDocument2
	{
		void write(object[] psarray);
	}

	interface IHTMLElement
	{
		/// <summary>
		/// The attribute's text, or null. As in MSHTML, http-equiv goes by the name httpequiv; the
		/// flags are not used, since the text is always returned as written.
		/// </summary>
		object getAttribute(string strAttributeName, int lFlags);
	}

	class HTMLDocumentClass : IHTMLDocument2
	{
		private HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
		private StringBuilder html = new StringBuilder();

		public void write(object[] psarray)
		{
			foreach (object text in psarray)
				html.Append(text);
			document.LoadHtml(html.ToString());
		}

		public IEnumerable getElementsByTagName(string v)
		{
			List<IHTMLElement> elements = new List<IHTMLElement>();
			foreach (HtmlAgilityPack.HtmlNode node in document.DocumentNode.Descendants(v.ToLowerInvariant()))
				elements.Add(new HTMLElement(node));
			return elements;
		}
	}

	class HTMLElement : IHTMLElement
	{
		private HtmlAgilityPack.HtmlNode node;

		public HTMLElement(HtmlAgilityPack.HtmlNode node)
		{
			this.node = node;
		}

		public object getAttribute(string strAttributeName, int lFlags)
		{
			HtmlAgilityPack.HtmlAttribute attribute = node.Attributes[strAttributeName == "httpequiv" ? "http-equiv" : strAttributeName];
			return attribute != null ? attribute.DeEntitizeValue : null;
		}
	}
}
