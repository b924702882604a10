/*
 * Builds a tree of its own node types from HTML parsed by HtmlAgilityPack. The constructor parses
 * the text and calls Add on the top-level children. Add walks each level in order and recurses
 * into children, turning elements into HtmlElement with decoded attribute values and every other
 * node into a bare HtmlNode. It links each node to its parent, to its next sibling and, as the
 * first kept child, to its parent. Only top-level nodes go into Nodes.
 */
using System;
using System.Collections.Generic;

namespace SOLDERA.Html
{
	/// <summary>
	/// An HTML document as a tree of nodes, parsed by HtmlAgilityPack. Nodes holds the top-level
	/// nodes; the rest are reached through FirstChild, Next and Parent.
	/// </summary>
	public class HtmlDocument
	{
		private List<HtmlNode> nodes = new List<HtmlNode>();

		/// <summary>
		/// Text nodes that hold only white space are left out unless wantSpaces is set.
		/// </summary>
		public HtmlDocument(string html, bool wantSpaces)
		{
			HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
			document.LoadHtml(html);
			Add(document.DocumentNode.ChildNodes, null, wantSpaces);
		}

		public List<HtmlNode> Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// Depth first: a node is linked in before its children are added.
		/// </summary>
		private void Add(HtmlAgilityPack.HtmlNodeCollection children, HtmlNode parent, bool wantSpaces)
		{
			HtmlNode previous = null;
			foreach (HtmlAgilityPack.HtmlNode child in children)
			{
				// A skipped text node leaves previous unchanged, so the next kept sibling is
				// linked to the node before the skipped one.
				if (!wantSpaces && child.NodeType == HtmlAgilityPack.HtmlNodeType.Text && child.InnerText.Trim().Length == 0)
					continue;

				HtmlNode node;
				// Comments and text become plain HtmlNode, which holds no name or text, only its
				// links.
				if (child.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
				{
					HtmlElement element = new HtmlElement(child.Name);
					foreach (HtmlAgilityPack.HtmlAttribute attribute in child.Attributes)
						element.Attributes.Add(new HtmlAttribute(attribute.Name, attribute.DeEntitizeValue));
					node = element;
				}
				else
				{
					node = new HtmlNode();
				}

				node.Parent = parent;
				// Only the first kept child is set as FirstChild; each later one hangs off Next of
				// the one before it.
				if (previous != null)
					previous.Next = node;
				else if (parent != null)
					parent.FirstChild = node;
				if (parent == null)
					nodes.Add(node);
				previous = node;

				Add(child.ChildNodes, node, wantSpaces);
			}
		}
	}

	public class HtmlNode
	{
		private HtmlNode parent;
		private HtmlNode firstChild;
		private HtmlNode next;

		public HtmlNode Parent { get { return parent; } internal set { parent = value; } }
		public HtmlNode FirstChild { get { return firstChild; } internal set { firstChild = value; } }
		public HtmlNode Next { get { return next; } internal set { next = value; } }
	}

	public class HtmlElement : HtmlNode
	{
		private string name;
		private HtmlAttributeCollection attributes;

		public HtmlElement(string name)
		{
			this.name = name;
			// The collection is built with its owning element.
			attributes = new HtmlAttributeCollection(this);
		}

		public string Name { get { return name; } }
		public HtmlAttributeCollection Attributes { get { return attributes; } }
	}

	public class HtmlAttribute
	{
		private string name;
		private string value;

		public HtmlAttribute(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name { get { return name; } }
		public string Value { get { return value; } }
	}
}
