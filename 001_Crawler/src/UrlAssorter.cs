namespace Crawler
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Filter that recives urls of all kind (robots.txt, new pages,
	/// urls extracted from pages to harvest) and sends urls which need
	/// to be downloaded to the UrlGroupSplitter.
	/// </summary>
	[InputConsumer("finisheddownload", typeof(DownloadStatistics))]
	[InputConsumer("exclusionrules", typeof(ParsedUrlFilterRules))]
	[OutputProducer("internaluri", typeof(UrlGroup))]
	[DataConsumer("urltable", typeof(IUrlProvider))]
	[DataConsumer("host", typeof(IHostProvider))]
	[DataConsumer("urlqueue", typeof(IUrlQueueProvider))]
	[OutputProducer("externaluri", typeof(Uri))]
	[InputConsumer("externaluri", typeof(Uri))]
	[InputConsumer("documentlinks", typeof(DocumentLinks))]
	internal class UrlAssorter : SemiSynchronousComplexFilter
	{
		internal IUrlProvider urlProvider;
		internal IHostProvider hostProvider;
		internal IUrlQueueProvider urlQueueProvider;
		internal IOutputConnector<UrlGroup> internalUriQueue;

		[OutputProperty("externaluri")]
		public List<Uri> SentExternalUris =	new List<Uri>();

		[OutputProperty("internaluri")]
		public List<UrlGroup> InternalUrlGroups = new List<UrlGroup>();

		private object propertyLock = new object();
		private int queuedPages = 0;
		private int downloadedPages = 0;
		private int failedPages = 0;
		private int pageCountLimit = -1;
		private bool obeyRobotsTxt = true;

		//*********************************************************************

		/// <summary>
		/// Initializes a new instance of the <see cref="UrlAssorter"/> class.
		/// </summary>
		public UrlAssorter()
		{
			ThreadInitialization +=
				new ThreadNotificationDelegate(UrlAssorter_ThreadInitialization);
		}

		/// <summary>
		/// Sets the url group output mechanism.
		/// </summary>
		[OutputConnectorBindingProperty("internaluri")]
		public IOutputConnector<UrlGroup> InternalUri
		{
			set
			{
				internalUriQueue = value;
			}
		}

		//*********************************************************************

		/// <summary>
		/// Sets the Urls table reference.
		/// </summary>
		[ProviderBindingProperty("urltable")]
		public IUrlProvider UrlProvider
		{
			set
			{
				urlProvider = value;
			}
		}

		/// <summary>
		/// Sets the URL queue provider.
		/// </summary>
		[ProviderBindingProperty("host")]
		public IHostProvider HostProvider
		{
			set
			{
				hostProvider = value;
			}
		}

		/// <summary>
		/// Sets the URL queue provider.
		/// </summary>
		[ProviderBindingProperty("urlqueue")]
		public IUrlQueueProvider UrlQueueProvider
		{
			set
			{
				urlQueueProvider = value;
			}
		}

		/// <summary>
		/// Pops all existing queued groups when the component is loaded.
		/// </summary>
		private void UrlAssorter_ThreadInitialization(
			GenericComponent component)
		{
			List<UrlGroup> urlGroups;
			
			// Puts back the host groups already held in the download queue at startup, so
			// downloads continue from where they stopped.
			urlGroups = urlQueueProvider.ListHostQueueSizes();
			LogStatusMessage(
				"Initialization: {0} host{1} loaded from download queue",
				urlGroups.Count, urlGroups.Count == 1 ? "" : "s");
			internalUriQueue.BulkProduce(urlGroups);
		}

		/// <summary>
		/// Enqueues a url in the assorter with its relevant data,
		/// including its host information and its referrer.
		/// </summary>
		/// <param name="url">Awaiting download url.</param>
		/// <param name="host">Host from where to download the url.</param>
		/// <param name="referrerId">Identifier of the referrer of the url.</param>
		private void Enqueue(Uri url, Host host, int referrerId)
		{
			UrlState urlState;

			// A negative limit means unlimited. The count rises before filtering, so filtered and
			// pending URLs also use up the limit.
			if (PageCountLimit >= 0 && QueuedPages >= PageCountLimit)
			{
				return;
			}

			QueuedPages++;

			// A pending host keeps its URLs pending whatever the rules say. Otherwise the host's
			// filter rules decide between queued and skipped.
			urlState = host.Pending ? UrlState.Pending :
				host.Settings.FilterRules.Match(url) ?
				UrlState.Queued : UrlState.Skipped;
						
			urlQueueProvider.Enqueue(url, referrerId, host.Id,
				host.Settings.Priority, urlState);

			// Ask for filtered so there is always something awaiting to be
			// filtered when downloading finishes
			if (urlState == UrlState.Queued)
			{
				// Only queued URLs are announced downstream, because only they are ready to
				// download.
				InternalUrlGroups.Add(new UrlGroup(host.Id, 1,
					host.Settings.Priority, UrlGroupEvent.Queued));
			}
		}

		//*********************************************************************

		/// <summary>
		/// Sets the Uri received from another host.
		/// </summary>
		[InputProperty("externaluri")]
		public Uri ReceivedExternalUri
		{
			set
			{
				Host host;
				bool hostExisting;
				
				host = hostProvider.FindOrCreateHost(value, out hostExisting);

				// A URL whose host the provider does not return is dropped.
				if (host != null)
				{
					if (!hostExisting)
					{
						UriBuilder url;
						
						// A new host first gets its robots.txt queued at high priority, with no
						// referrer (-1). This bypasses the page limit but is still counted.
						QueuedPages ++;
						url = new UriBuilder(host.Url);
						hostProvider.Update(host, ObeyRobotsTxt);
						url.Path = "/robots.txt";
						urlQueueProvider.Enqueue(url.Uri, -1, host.Id,
							Priority.High, UrlState.Queued);
						InternalUrlGroups.Add(new UrlGroup(host.Id, 1,
							Priority.High, UrlGroupEvent.Queued));
					}

					bool newUrl = urlProvider[value] == null;
					LogStatusMessage("{0}: {1}",
						newUrl ? "New url added" : "Existing url", value);
					
					if (newUrl)
					{
						Enqueue(value, host, -1);
					}
				}
			}
		}

		/// <summary>
		/// Sets the requested document links.
		/// </summary>
		[InputProperty("documentlinks")]
		public DocumentLinks DocumentLinks
		{
			set
			{
				// Assumes the parsed document's own URL is already known to the URL table.
				int referrerId = urlProvider[value.Url].Id;

				foreach (Uri link in value.Links)
				{
					// Links already known are skipped. Links on hosts this client doesn't know are
					// passed on as external URIs.
					if (urlProvider[link] == null)
					{
						Host host = hostProvider[link];
						
						if (host != null)
						{
							// Enqueues the url.
							Enqueue(link, host, referrerId);
						}
						else
						{
							// We should notify to all
							// interested parties...
							SentExternalUris.Add(link);
						}
					}
				}

				LogStatusMessage("Parsed: {0}\n  {1} new and " +
					"{2} external urls out of {3}",
					urlProvider[referrerId].Url, InternalUrlGroups.Count,
					SentExternalUris.Count, value.Links.Count);
			}
		}

		/// <summary>
		/// Sets the download report for a document.
		/// </summary>
		[InputProperty("finisheddownload")]
		public DownloadStatistics DownloadReport
		{
			set
			{
				UrlNode url;

				url = urlProvider[value.Url];

				if (value.Status.IsSuccessful)
				{
					urlQueueProvider.MarkDownloaded(url.Id, url.Priority,
						value.Status.HttpStatusCode);
					DownloadedPages++;
				}
				else
				{
					Host host;
					int attempts;

					// Every failure is counted. Example: with MaxAttempts 3, the third failure
					// marks the URL failed, and earlier ones re-queue it.
					attempts = urlQueueProvider.
						IncreaseAttempts(url.Id, (int)value.Status);

					host = hostProvider[url.HostId];

					if (attempts >= host.Settings.MaxAttempts)
					{
						urlQueueProvider.MarkFailed(url.Id, url.Priority,
							(int)value.Status);

						// If failed to download robots.txt, empty it's queue,
						// and unblock the queue (since the rules are not set).
						if (UrlTools.IsRobotsTxt(value.Url))
						{
							UrlCounter urlCounter;

							// The robots.txt failed for good, so the host is released with the
							// rules it already has and its pending URLs are filtered.
							hostProvider.Update(host, false);
							urlCounter =
								urlQueueProvider.FilterPendingUrls(
								host.Id, host.Settings.FilterRules);
							InternalUrlGroups.AddRange(
								urlCounter.GetUrlGroups(url.HostId));
						}

						++FailedPages;
					}
					else
					{
						InternalUrlGroups.Add(new UrlGroup(url.HostId,
							1, url.Priority, UrlGroupEvent.Queued));
					}
				}

				// Sent for every finished download, successful or not, so the host's count of
				// active downloads is released.
				InternalUrlGroups.Add(new UrlGroup(url.HostId,
					1, url.Priority, UrlGroupEvent.DownloadFinished));
			}
		}

		/// <summary>
		/// Sets the parsed url filter rules.
		/// </summary>
		[InputProperty("exclusionrules")]
		public ParsedUrlFilterRules ExclusionRules
		{
			set
			{
				Host host = hostProvider[value.Source];
				// Rules are merged into the host before any re-filtering.
				host.Settings.FilterRules.AddRange(value);

				// For a host already released, only URLs not yet downloaded are rechecked. For a
				// pending host, rules from its robots.txt release it and sort its held URLs.
				if (!host.Pending)
				{
					// Filter host urls in url queue
					// update those urls that have not been downloaded
					UrlCounter urlCounter =
						urlQueueProvider.FilterSkippedUrls(host.Id, value);
					InternalUrlGroups.AddRange(urlCounter.GetUrlGroups(host.Id));
				}
				else if (UrlTools.IsRobotsTxt(value.Source))
				{
					hostProvider.Update(host, false);

					// Drop the queue for the host
					UrlCounter urlCounter =
						urlQueueProvider.FilterPendingUrls(host.Id, value);
					InternalUrlGroups.AddRange(urlCounter.GetUrlGroups(host.Id));
				}
			}
		}

		/// <summary>
		/// Gets or sets the requested pages count.
		/// </summary>
		public int QueuedPages
		{
			get
			{
				lock (propertyLock)
				{
					return queuedPages;
				}
			}

			set
			{
				lock (propertyLock)
				{
					queuedPages = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of requested and downloaded pages.
		/// </summary>
		public int DownloadedPages
		{
			get
			{
				lock (propertyLock)
				{
					return downloadedPages;
				}
			}

			set
			{
				lock (propertyLock)
				{
					downloadedPages = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of requested pages that have not been
		/// downloaded.
		/// </summary>
		public int FailedPages
		{
			get
			{
				return failedPages;
			}

			set
			{
				failedPages = value;
			}
		}

		/// <summary>
		/// Creates the component metrics.
		/// </summary>
		protected override global::Metrics CreateMetrics()
		{
			return new UrlAssorterMetrics();
		}

		/// <summary>
		/// Fills the metrics parameter.
		/// </summary>
		/// <param name="metrics">Component metrics.</param>
		protected override void FillMetrics(global::Metrics metrics)
		{
			UrlAssorterMetrics urlMetrics;
			
			base.FillMetrics(metrics);
			urlMetrics = (UrlAssorterMetrics)metrics;

			urlMetrics.QueuedPages = QueuedPages;
			urlMetrics.DownloadedPages = DownloadedPages;
			urlMetrics.FailedPages = FailedPages;
		}

		/// <summary>
		/// Gets or sets a value indicating the pages count limit. Negative
		/// values mean unlimited pages.
		/// </summary>
		public int PageCountLimit
		{
			get
			{
				lock (propertyLock)
				{
					return pageCountLimit;
				}
			}

			set
			{
				lock (propertyLock)
				{
					pageCountLimit = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the components obeys
		/// the rules in the <b>robots.txt</b> file from a host.
		/// </summary>
		public bool ObeyRobotsTxt
		{
			get
			{
				lock (propertyLock)
				{
					return obeyRobotsTxt;
				}
			}

			set
			{
				lock (propertyLock)
				{
					obeyRobotsTxt = value;
				}
			}
		}

		/// <summary>
		/// Creates a properties instance.
		/// </summary>
		/// <returns>The newly created properties instance.</returns>
		protected override PropertySheet CreateProperties()
		{
			return new UrlAssorterProperties();
		}

		/// <summary>
		/// Fills the specified property sheet.
		/// </summary>
		/// <param name="propertySheet">The property sheet.</param>
		protected override void FillProperties(PropertySheet propertySheet)
		{
			UrlAssorterProperties urlAssorterProperties;

			base.FillProperties(propertySheet);
			urlAssorterProperties = (UrlAssorterProperties)propertySheet;
			// Only PageCountLimit goes through the property sheet; ObeyRobotsTxt does not.
			urlAssorterProperties.PageCountLimit = this.PageCountLimit;
		}

		/// <summary>
		/// Sets the properties from the specified property sheet.
		/// </summary>
		/// <param name="propertySheet">The property sheet.</param>
		protected override void SetProperties(PropertySheet propertySheet)
		{
			UrlAssorterProperties urlAssorterProperties;

			base.SetProperties(propertySheet);
			urlAssorterProperties = (UrlAssorterProperties)propertySheet;
			this.PageCountLimit = urlAssorterProperties.PageCountLimit;
		}
	}
}
