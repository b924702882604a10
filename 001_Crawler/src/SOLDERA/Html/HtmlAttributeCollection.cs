/*
 * List of HTML attributes that may be tied to an owning element, looked up by position or by name.
 */
using System;
using System.Collections.Generic;

namespace SOLDERA.Html
{
	public class HtmlAttributeCollection : System.Collections.CollectionBase
	{
		HtmlElement mElement;

		public HtmlAttributeCollection()
		{
			mElement = null;
		}

		internal HtmlAttributeCollection(HtmlElement element)
		{
			mElement = element;
		}

		public int Add(HtmlAttribute attribute)
		{
			return base.List.Add(attribute);
		}

		public HtmlAttribute this[int index]
		{
			get
			{
				return (HtmlAttribute)this.List[index];
			}
			set
			{
				this.List[index] = value;
			}
		}

		/// <summary>
		/// Returns null instead of throwing when no attribute has the name.
		/// </summary>
		public HtmlAttribute FindByName(string name)
		{
			int i = IndexOf(name);
			if (i == -1)
			{
				return null;
			}

			return this[IndexOf(name)];
		}

		/// <summary>
		/// Linear scan comparing names after ToLower; returns the first match, so with repeated
		/// names the earlier attribute wins, and -1 when none matches.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < this.List.Count; i++)
			{
				if (((HtmlAttribute)this.List[i]).Name.ToLower().Equals(name.ToLower()))
				{
					return i;
				}
			}

			return -1;
		}

		public HtmlAttribute this[string name]
		{
			get
			{
				return FindByName(name);
			}
		}
	}
}
