using System;
using System.Collections.Generic;

namespace Crawler
{
	/// <summary>
	/// A number of URLs of one host and priority, and what happened to them.
	/// </summary>
	public class UrlGroup
	{
		private int hostId;
		private int count;
		private Priority priority;
		private UrlGroupEvent eventType;

		public UrlGroup(int hostId, int count, Priority priority, UrlGroupEvent eventType)
		{
			this.hostId = hostId;
			this.count = count;
			this.priority = priority;
			this.eventType = eventType;
		}

		public int HostId { get { return hostId; } }
		public int Count { get { return count; } }
		public Priority Priority { get { return priority; } }
		public UrlGroupEvent EventType { get { return eventType; } }
	}

	/// <summary>
	/// Counts URLs per priority.
	/// </summary>
	class UrlCounter
	{
		private Dictionary<Priority, int> counts = new Dictionary<Priority, int>();

		public void Set(Priority priority, int count)
		{
			counts[priority] = count;
		}

		public void Increase(Priority priority)
		{
			Set(priority, Get(priority) + 1);
		}

		public void Decrease(Priority priority)
		{
			Set(priority, Get(priority) - 1);
		}

		private int Get(Priority priority)
		{
			int count;
			return counts.TryGetValue(priority, out count) ? count : 0;
		}

		/// <summary>
		/// One queued group per priority that has URLs, High first.
		/// </summary>
		public List<UrlGroup> GetUrlGroups(int hostId)
		{
			List<UrlGroup> groups = new List<UrlGroup>();
			foreach (Priority priority in Enum.GetValues(typeof(Priority)))
			{
				if (Get(priority) > 0)
					groups.Add(new UrlGroup(hostId, Get(priority), priority, UrlGroupEvent.Queued));
			}
			return groups;
		}
	}

	/// <summary>
	/// The load balancer's account of a host: its download slots and its queued URLs.
	/// </summary>
	[Serializable]
	public class HostLoadInfo
	{
		private string hostName;
		private int maxThreadCount;
		private int waitBetweenRequests;
		private int taken;
		private int highQueued;
		private int normalQueued;

		public string HostName { get { return hostName; } set { hostName = value; } }
		public int MaxThreadCount { get { return maxThreadCount; } set { maxThreadCount = value; } }
		public int WaitBetweenRequests { get { return waitBetweenRequests; } set { waitBetweenRequests = value; } }

		/// <summary>
		/// Free download slots: MaxThreadCount less the slots taken.
		/// </summary>
		public int Available { get { return maxThreadCount - taken; } }
		public int HighQueued { get { return highQueued; } }
		public int NormalQueued { get { return normalQueued; } }
		public int TotalQueued { get { return highQueued + normalQueued; } }

		/// <summary>
		/// Frees count slots, or takes them when count is negative.
		/// </summary>
		public void UpdateAvailable(int count)
		{
			taken -= count;
		}

		public void UpdateQueueSize(Priority priority, int count)
		{
			if (priority == Priority.High)
				highQueued += count;
			else
				normalQueued += count;
		}
	}

	[Serializable]
	public class LoadBalancerProperties : ComponentPropertySheet
	{
		private int maxThreadCount;
		private int waitBetweenRequests;
		private List<HostLoadInfo> hosts;

		public int MaxThreadCount { get { return maxThreadCount; } set { maxThreadCount = value; } }
		public int WaitBetweenRequests { get { return waitBetweenRequests; } set { waitBetweenRequests = value; } }
		public List<HostLoadInfo> Hosts { get { return hosts; } set { hosts = value; } }
	}
}
