/*
 * Server header whose text is held as product tokens: reading joins the collection, writing splits
 * the text back into it.
 */
using System;

namespace Crawler
{
	[Serializable]
	class HttpServerHeader : HttpHeader
	{
		HttpProductTokenCollection servers = new HttpProductTokenCollection();

		public HttpServerHeader() : base("Server") { }

		public static string GetName()
		{
			return "Server";
		}

		public HttpProductTokenCollection Servers
		{
			get
			{
				return servers;
			}
		}

		public override string Value
		{
			get
			{
				return servers.Concatenate();
			}
			set
			{
				servers.Split(value);
			}
		}
	}
}
