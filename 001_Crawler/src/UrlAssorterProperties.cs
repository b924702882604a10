/*
 * Holds the page download limit; any negative value is stored as -1, meaning no limit, so -5
 * becomes -1.
 */
namespace Crawler
{
	using System;
	using System.ComponentModel;

	[Serializable]
	class UrlAssorterProperties : ComponentPropertySheet
	{
		private int pageCountLimit;

		[Description("Maximum number of downloadable pages, -1 means infinity.")]
		[ReadOnly(true)]
		public int PageCountLimit
		{
			get
			{
				return pageCountLimit;
			}
			set
			{
				pageCountLimit = value < 0 ? -1 : value;
			}
		}
	}
}
