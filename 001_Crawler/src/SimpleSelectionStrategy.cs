namespace Crawler
{
	using System;
	using System.Collections.Generic;
	using System.Data;

	/// <summary>
	/// For each downloadable group, schedules that many queued URLs of the host and priority in
	/// the database and hands them out one at a time as next pages.
	/// </summary>
	internal class SimpleSelectionStrategy : SelectionStrategy
	{
		private Queue<DownloadRequest> pages = new Queue<DownloadRequest>();

		[InputProperty("queuedhost")]
		public UrlGroup QueuedHost
		{
			set
			{
				ParameterCollection parameters = new ParameterCollection();
				parameters["host_id"] = value.HostId;
				parameters["priority"] = (int)value.Priority;
				parameters["count"] = value.Count;
				IDataReader reader = dataProvider.ExecuteReader("ScheduleUrls", parameters);
				lock (pages)
				{
					while (reader.Read())
					{
						pages.Enqueue(new DownloadRequest(new Uri((string)reader["url"]),
							reader["referer"] is DBNull ? null : new Uri((string)reader["referer"])));
					}
				}
				dataProvider.TerminateReader(reader);
				if (CanSelectPage())
					canProduceEvent.Set();
			}
		}

		[OutputProperty("nextpage")]
		public DownloadRequest NextPage
		{
			get
			{
				lock (this)
				{
					DownloadRequest page = preSelectedPage != null ? preSelectedPage : SelectPage();
					preSelectedPage = null;
					return page;
				}
			}
		}

		protected override DownloadRequest SelectPage()
		{
			lock (pages)
			{
				return pages.Count > 0 ? pages.Dequeue() : null;
			}
		}

		protected override bool CanSelectPage()
		{
			lock (pages)
			{
				return pages.Count > 0;
			}
		}
	}
}
