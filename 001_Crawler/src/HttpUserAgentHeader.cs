/*
 * User-Agent header whose text is held as product tokens: reading joins the collection and writing
 * splits the text back into it.
 */
using System;

namespace Crawler
{
	[Serializable]
	class HttpUserAgentHeader : HttpHeader
	{
		HttpProductTokenCollection userAgents = new HttpProductTokenCollection();

		public HttpUserAgentHeader() : base("User-Agent") { }

		public static string GetName()
		{
			return "User-Agent";
		}

		public HttpProductTokenCollection UserAgents
		{
			get
			{
				return userAgents;
			}
		}

		public override string Value
		{
			get
			{
				return userAgents.Concatenate();
			}
			set
			{
				userAgents.Split(value);
			}
		}
	}
}
