/*
 * Gives HTML link parsers the tag and attribute pairs that carry URLs, plus a helper that takes
 * the target from a meta refresh value and resolves it through TestUrl against the base address.
 */
using System;
using System.Text.RegularExpressions;

namespace Crawler
{
	/// <summary>
	/// Abstract class wrapping parser interface for a given mime type
	/// </summary>
	abstract class HtmlParser : LinkParser
	{
		protected Uri TestMetaRedirect(string attrValue, Uri baseUrl)
		{
			// The match is unanchored and ignores case, so "5; URL=next.html" yields "next.html";
			// a value lacking digits followed by ;url= throws UriFormatException instead of
			// returning null.
			Match m = Regex.Match(attrValue,@"\d+\s*;\s*url\s*=\s*(.*)",RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.CultureInvariant);
			if (m.Success)
			{
				return TestUrl(m.Groups[1].Value,baseUrl);
			}
			else throw new UriFormatException();
		}

		protected readonly TagAttribute[] urlAttributes = new TagAttribute[]
				{
					new TagAttribute("a","href"),
					new TagAttribute("link","href"),
					new TagAttribute("frame","src"),
					new TagAttribute("iframe","src"),
					new TagAttribute("script","src")
				};

        protected class TagAttribute
        {
            public string TagName;
            public string Attribute;

            public TagAttribute(string tagName, string attribute)
            {
                TagName = tagName;
                Attribute = attribute;
            }
        };
	}
}
