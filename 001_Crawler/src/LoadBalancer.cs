using System;
using System.Threading;
using System.Collections.Generic;

namespace Crawler
{
    /// <summary>
    /// Takes per-host queue and download-finished events and hands out groups of URLs that a host
    /// can download now, within its thread limit and request pause.
    /// </summary>
    [InputConsumerAttribute("queuechange", typeof(UrlGroup)), OutputProducerAttribute("downloadable", typeof(UrlGroup))]
	public class LoadBalancer : AsynchronousComplexFilter
	{
		private EventWaitHandle downloadableHostExists;
		private Timer timer;
		private Dictionary<int,HostLoadInfo> hosts = new Dictionary<int,HostLoadInfo>();
		/// <summary>
		/// Holds one entry per freed download slot, keyed by the time that slot may be used again;
		/// a host can appear many times.
		/// </summary>
		private IPriorityQueue<DateTime,int> waiting = new BinaryHeap<DateTime,int>();
		private Set<int> downloadableHosts = new Set<int>();
        private object propertyLock = new object();

        public LoadBalancer()
		{
			// Created disarmed (due time -1); SetTimer arms it once for the earliest waiting
			// entry.
			timer = new Timer(new TimerCallback(StaticTick),this,-1,-1);
		}

		public override void Initialize()
		{
			base.Initialize();
			downloadableHostExists = GetItemAvailableSignal("downloadable");
			// Starts unsignalled so consumers wait until some host actually has a free slot and
			// queued work.
			downloadableHostExists.Reset();
		}

        private int maxThreadCount = 2;
        public int MaxThreadCount
        {
            get
            {
                lock (propertyLock)
                {
                    return maxThreadCount;
                }
            }
            set
            {
                lock (propertyLock)
                {
                    maxThreadCount = value;
                }
            }
        }

        private int waitBetweenRequests = 500;
        public int WaitBetweenRequests
        {
            get
            {
                lock (propertyLock)
                {
                    return waitBetweenRequests;
                }
            }
            set
            {
                lock (propertyLock)
                {
                    waitBetweenRequests = value;
                }
            }
        }

        protected override PropertySheet CreateProperties()
        {
            return new LoadBalancerProperties();
        }

        protected override void FillProperties(Crawler.PropertySheet propertySheet)
        {
            base.FillProperties(propertySheet);
            LoadBalancerProperties p = (LoadBalancerProperties)propertySheet;

            p.MaxThreadCount = MaxThreadCount;
            p.WaitBetweenRequests = WaitBetweenRequests;

            lock (this)
            {
                // Copied under the lock its writers hold, so the sheet holds a snapshot rather
                // than the live dictionary.
                p.Hosts = new List<HostLoadInfo>(hosts.Values);
            }
        }
        
        private void SetTimer()
		{
			if (!waiting.IsEmpty)
				timer.Change(Math.Max(0,(int)(waiting.Peek().First-DateTime.Now).TotalMilliseconds),Timeout.Infinite);
		}

		private void Tick() //locked
		{
			lock (this)
			{
				// Frees every entry whose time has come in one pass, one slot each, so entries
				// sharing a timestamp all fire together; a tick that finds none due frees nothing,
				// since a queue change may have re-armed the timer after an earlier tick drained them.
				while (!waiting.IsEmpty && waiting.Peek().First<=DateTime.Now)
				{
					//get a host from the waiting queue and update that host's load info
					int hostId = waiting.Pop().Second;
					HostLoadInfo info = hosts[hostId];
					info.UpdateAvailable(1);
					
					//if this host isn't a downloable host already, then add it
					if (!downloadableHosts.Contains(hostId))
						downloadableHosts.Add(hostId);
					
				}
			
				SetTimer();
			
				downloadableHostExists.Set();
			}
		}

		static private void StaticTick(object instance)
		{
			((LoadBalancer)instance).Tick();
		}

		[InputProperty("queuechange")]
		public UrlGroup QueueChange //locked
		{
			set //locked
			{
				lock (this)
				{
					//if this host isnt already keeping track of it, then create an info object for that host
					if (!hosts.ContainsKey(value.HostId))
					{
                        HostLoadInfo newInfo = new HostLoadInfo();
                        newInfo.HostName = "Host name";
                        // Limits are copied when the host is first seen; later changes to
                        // MaxThreadCount or WaitBetweenRequests do not reach existing hosts.
                        newInfo.MaxThreadCount = MaxThreadCount;
                        newInfo.WaitBetweenRequests = WaitBetweenRequests;
                        hosts.Add(value.HostId, newInfo);
					}
					
					// get the host information
					HostLoadInfo info = hosts[value.HostId];
					
					// update the host
					switch (value.EventType)
					{
						case UrlGroupEvent.DownloadFinished:
							// With a pause, each finished download returns its slot only after the
							// delay, e.g. Count 3 and 500 ms pushes three entries due 500 ms from
							// now; with no pause the slots return at once.
							if (info.WaitBetweenRequests>0)
							{
								DateTime time = DateTime.Now+TimeSpan.FromMilliseconds(info.WaitBetweenRequests);
								for (int i=0; i<value.Count; i++)
									waiting.Push(time,value.HostId);
							}
							else
							{
								info.UpdateAvailable(value.Count);
							}
						break;
						
						case UrlGroupEvent.Queued:
							info.UpdateQueueSize(value.Priority,value.Count);
						break;
					}
					
					// Rearmed after every event because a newly pushed entry may be due sooner
					// than the one the timer was set for.
					SetTimer();

                    // The signal is raised only when the host has both a free slot and queued
                    // URLs.
                    if (info.Available > 0 && info.TotalQueued > 0)
                    {
                        if (!downloadableHosts.Contains(value.HostId))
                            downloadableHosts.Add(value.HostId);

                        downloadableHostExists.Set();
                    }
				}
			}
		}

		private List<UrlGroup> downloadable = new List<UrlGroup>();

		#region Output Properties
		[OutputProperty("downloadable")]
		public List<UrlGroup> Downloadable //locked -> locked -> locked
		{
			get //locked -> locked -> locked
			{
				lock (this)
				{
					// High priority URLs take free slots first; Normal gets only what remains,
					// e.g. Available 2, HighQueued 1, NormalQueued 5 gives one High and one
					// Normal.
					foreach (int hostId in downloadableHosts)
					{
						HostLoadInfo host = hosts[hostId];
						
						// find out how many high priority items are queued for the host
						// and how many are available to download
						int count = Math.Min(host.Available,host.HighQueued);
						
						// if there are any high priority downloads for this host available
						if (count>0)
						{
							// add the url group
							downloadable.Add(new UrlGroup(hostId,count,Priority.High,UrlGroupEvent.Queued));
							
							// update the host load information
							host.UpdateQueueSize(Priority.High,-count);
							host.UpdateAvailable(-count);
						}
						
						// all the other stuff as for the high priority links
						count = Math.Min(host.Available,host.NormalQueued);
						if (count>0)
						{
							downloadable.Add(new UrlGroup(hostId,count,Priority.Normal,UrlGroupEvent.Queued));
							host.UpdateQueueSize(Priority.Normal,-count);
							host.UpdateAvailable(-count);
						}
					}
					
					// Returns the same list object on every call and adds to it without clearing.
					return downloadable;
				}
			}
		}
		#endregion
	}
}
