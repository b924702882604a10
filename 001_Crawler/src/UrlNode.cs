/*
 * Immutable record of one crawl URL: its id, referer id, host id, priority and the URL itself, all
 * set once by the constructor and exposed read-only.
 */
namespace Crawler
{
	using System;

	class UrlNode
	{
		private int id;
		/// <summary>
		/// SimpleUrlProvider always passes -1 here.
		/// </summary>
		private int refererId;
		private int hostId;
		private Priority priority;
		private Uri url;

		public int Id
		{
			get
			{
				return id;
			}
		}

		public int RefererId
		{
			get
			{
				return refererId;
			}
		}

		public int HostId
		{
			get
			{
				return hostId;
			}
		}

		public Priority Priority
		{
			get
			{
				return priority;
			}
		}

		public Uri Url
		{
			get
			{
				return url;
			}
		}

		public UrlNode(int id, int refererId, int hostId, Priority priority, Uri url)
		{
			this.id = id;
			this.refererId = refererId;
			this.hostId = hostId;
			this.priority = priority;
			this.url = url;
		}
	}
}
