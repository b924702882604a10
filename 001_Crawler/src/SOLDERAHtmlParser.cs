/*
 * Extracts outgoing URLs from an HTML page by walking the parsed node tree in document order.
 * Parse first picks the effective base URL from a base element's href. It then collects each
 * attribute value named in urlAttributes, resolved against that base. Finally it appends a meta
 * refresh target, if there is one. Every helper re-walks the whole tree through TraverseNodes, and
 * values that throw UriFormatException are skipped.
 */
using System;
using System.Collections.Generic;
using SOLDERA.Html;

namespace Crawler {
	internal class SOLDERAHtmlParser : HtmlParser {
		private const System.StringComparison CIS = System.StringComparison.InvariantCultureIgnoreCase;

		/// <summary>
		/// Iterative pre-order walk with no stack. It descends to the first child when one exists.
		/// Otherwise it climbs parents until one has a next sibling, and stops once it climbs past
		/// the top. For a with children b (holding d) and c, it yields a, b, d, c.
		/// </summary>
		private IEnumerable<HtmlNode> TraverseNodes(HtmlDocument document) {
			if( document.Nodes.Count > 0 ) {
				HtmlNode node = document.Nodes[0];
				while( node != null ) {
					yield return node;

					if( node.FirstChild != null )
						node = node.FirstChild;
					else {
						while( ( node != null ) && ( node.Next == null ) )
							node = node.Parent;
						if( node != null )
							node = node.Next;
					}
				}
			}
		}

		private Uri FindBaseUrl( HtmlDocument doc, Uri defaultBaseUrl ) {
			foreach( HtmlNode node in TraverseNodes( doc ) ) {
				if( node is HtmlElement ) {
					HtmlElement element = (HtmlElement)node;
					if( element.Name.Equals( "base", CIS ) ) {
						HtmlAttribute attr = element.Attributes["href"];
						if( attr != null ) {
							try {
								// The first base element whose href parses wins, and a malformed
								// href lets the search continue.
								return this.TestUrl( attr.Value );
							}
							catch( UriFormatException ) { }
						}
					}
				}
			}

			return defaultBaseUrl;
		}

		private IEnumerable<Uri> FindLinks( HtmlDocument doc, Uri baseUrl ) {
			foreach( HtmlNode node in TraverseNodes( doc ) ) {
				if( node is HtmlElement ) {
					HtmlElement element = (HtmlElement)node;

					// An element matching several tag/attribute pairs can yield one URL per match.
					foreach( TagAttribute tagAttr in urlAttributes ) {
						if( element.Name.Equals( tagAttr.TagName, CIS ) ) {
							HtmlAttribute attr = element.Attributes[tagAttr.Attribute];
							if( attr != null ) {
								Uri url = null;
								try {
									url = this.TestUrl( attr.Value, baseUrl );
								}
								catch( UriFormatException ) { }

								if( url != null )
									yield return url;
							}
						}
					}
				}
			}
		}

		private Uri FindMetaRedirect( HtmlDocument doc, Uri baseUrl ) {
			foreach( HtmlNode node in TraverseNodes( doc ) ) {
				if( node is HtmlElement ) {
					HtmlElement element = (HtmlElement)node;
					if( element.Name.Equals( "meta", CIS ) ) {
						HtmlAttribute httpEquiv = element.Attributes["http-equiv"];
						if( ( httpEquiv != null ) && httpEquiv.Value.Equals( "refresh", CIS ) ) {
							HtmlAttribute attr = element.Attributes["content"];
							if( attr != null ) {
								try {
									// Only the first refresh meta whose content parses is
									// returned, and null results when none does.
									return this.TestMetaRedirect( attr.Value, baseUrl );
								}
								catch( UriFormatException ) { }
							}
						}
					}
				}
			}

			return null;
		}

		protected override List<Uri> Parse( string html, Uri baseUrl ) {
			HtmlDocument doc = new HtmlDocument( html, false );
			List<Uri> urls = new List<Uri>();

			// The base is resolved before links and the redirect so both are resolved against it,
			// not against the page URL.
			baseUrl = this.FindBaseUrl( doc, baseUrl );
			foreach( Uri url in this.FindLinks( doc, baseUrl ) )
				urls.Add( url );

			Uri metaRedirect = this.FindMetaRedirect( doc, baseUrl );
			// The redirect target, when found, is appended after all links.
			if( metaRedirect != null )
				urls.Add( metaRedirect );

			return urls;
		}
	}
}
