/*
 * Passes a URI through unchanged when its host ends with HostSuffix, compared ordinally and so
 * case-sensitively, and otherwise returns an empty list.
 */
namespace Crawler
{
	using System;
	using System.Collections.Generic;

	[OutputProducer(typeof(Uri))]
	[InputConsumer(typeof(Uri))]
	class HostFilter : SimpleFilter<Uri, Uri>
	{
		private string hostSuffix;

		/// <summary>
		/// Must be set before Filter runs, because EndsWith throws on a null suffix.
		/// </summary>
		public string HostSuffix
		{
			set
			{
				hostSuffix = value;
			}
		}

		protected override IList<Uri> Filter(Uri data)
		{
			List<Uri> result = new List<Uri>(1);
			if (data.Host.EndsWith(hostSuffix, StringComparison.Ordinal)) result.Add(data);

			return result;
		}
	}
}
