namespace Crawler
{
	using System.Threading;


	/// <summary>
	/// Selects a page to download by form an input and sending it to an output.
	/// </summary>
	[DataConsumer(typeof(ClientDataProvider))]
	[OutputProducer("nextpage", typeof(DownloadRequest))]
	[InputConsumer("queuedhost", typeof(UrlGroup))]
	internal abstract class SelectionStrategy : AsynchronousComplexFilter
	{
		protected ClientDataProvider dataProvider;
		private bool selectPageOnDemand = true;
		protected DownloadRequest preSelectedPage; // Selected page

		protected EventWaitHandle canProduceEvent;

		//*********************************************************************

		/// <summary>
		/// Sets the dynamic sink reference.
		/// </summary>
		[OutputConnectorBindingProperty("nextpage")]
		public IOutputConnector<DownloadRequest> NextPageSink
		{
			set
			{
				value.ItemProduced +=
					new ConnectorProduceEventHandler<DownloadRequest>(
					connector_ItemProduced);
			}
		}

		/// <summary>
		/// Sets the static sink reference.
		/// </summary>
		[ProviderBindingProperty]
		public ClientDataProvider DataProvider
		{
			set
			{
				dataProvider = value;
			}
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			canProduceEvent = GetItemAvailableSignal("nextpage");
			// Cleared at start so no request is signalled before a page can be selected.
			canProduceEvent.Reset();

			dataProvider.ExecuteNonQuery("ResetScheduling",
				ParameterCollection.Empty);
		}

		/// <summary>
		/// Generates an outgoing signal, depending on the kind of work
		/// split in operation.
		/// </summary>
		/// <param name="connector">The producing output connector.</param>
		/// <param name="item">The produced item.</param>
		private void connector_ItemProduced(IOutputConnector connector, DownloadRequest item)
		{
			lock (this)
			{
				// On demand, only the availability is signalled and the page is chosen later.
				// Otherwise one page is chosen now and held, and at most one is held at a time.
				if (selectPageOnDemand)
				{
					if (this.CanSelectPage())
						canProduceEvent.Set();
				}
				else
				{
					// CanSelectPage is always checked before SelectPage, under the same lock.
					if (preSelectedPage == null && CanSelectPage())
					{
						preSelectedPage = SelectPage();
						canProduceEvent.Set();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the page should be
		/// selected on demand.
		/// </summary>
		public bool SelectPageOnDemand
		{
			get
			{
				return selectPageOnDemand;
			}

			set
			{
				selectPageOnDemand = value;
			}
		}

		/// <summary>
		/// Selects a new page to download.
		/// </summary>
		protected abstract DownloadRequest SelectPage();

		/// <summary>
		/// Decides whether this component can produce new items.
		/// </summary>
		protected abstract bool CanSelectPage();
	}
}
