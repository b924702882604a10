/*
 * Keeps per-host, per-priority counts of queued urls and writes url state changes through stored
 * procedures. The counts live in one static dictionary shared by every instance and are loaded
 * from the database on the first Initialize. Enqueue with the Queued state, and MarkQueued, raise
 * a count. MarkDownloaded and MarkFailed lower it. The Filter methods re-sort a host's pending,
 * skipped or queued urls into queued or skipped by the given rules.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Crawler {
//////////////////////////////////////////////////////////////////////////
// UrlQueueProvider
/// <summary>
/// The queue manager administrates the queues for each host.
/// </summary>
/// <remarks>
/// It handles the distribution of urls when there are multiple instances
/// of HostOwner.
/// </remarks>
//////////////////////////////////////////////////////////////////////////
[DataConsumer("urltable",typeof(IUrlProvider))]
[DataConsumer(typeof(ClientDataProvider))]
class UrlQueueProvider : AutoDisposingProvider, IUrlQueueProvider, IUrlQueueSizeProvider {
	private IUrlProvider urlProvider = null;
	private ClientDataProvider dataProvider = null;

	[ProviderBindingProperty("urltable")]
	public IUrlProvider UrlProvider {
		set {
			urlProvider = value;
		}
	}

	[ProviderBindingProperty]
	public ClientDataProvider DataProvider {
		set {
			dataProvider=value;
		}
	}

	/// <summary>
	/// Static, so all instances share one set of counts. Get, Inc and Dec lock this dictionary.
	/// </summary>
	private static Dictionary<int,UrlCounter> queueSize;

	public override void Initialize() {
		base.Initialize();
		// Only the first Initialize loads the counts. Later calls return early and keep the
		// in-memory values.
		if(queueSize==null) queueSize=new Dictionary<int,UrlCounter>();
		else return;
		IDataReader reader=dataProvider.ExecuteReader(
			"ListQueueSizes",
			new ParameterCollection()
		);
		while(reader.Read()) {
			int id=(int)reader["host_id"];
			// A host can have one row per priority. Its counter is created on the first row, and
			// each row sets one priority.
			if(!queueSize.ContainsKey(id)) queueSize[id]=new UrlCounter();
			queueSize[id].Set((Priority)reader["priority"],(int)reader["queuesize"]);
		}
		dataProvider.TerminateReader(reader);
	}

	#region IUrlQueueSizeProvider Members
	public UrlCounter GetDownloadQueueSize(int hostId) {
		lock (queueSize) {
			try {
				// An unknown host gets a new empty counter that is not stored in the dictionary.
				return queueSize[hostId];
			}
			catch(KeyNotFoundException) {
				return new UrlCounter();
			}
		}
	}

	public List<UrlGroup> ListHostQueueSizes() {
		List<UrlGroup> result=new List<UrlGroup>();
		// Flattens each host's counter into UrlGroup entries tagged with the host id.
		foreach (KeyValuePair<int,UrlCounter> hostQueueSize in queueSize) {
			result.AddRange(hostQueueSize.Value.GetUrlGroups(hostQueueSize.Key));
		}
		return result;
	}

	private UrlCounter IncDownloadQueueSize(int hostId,Priority priority) {
		lock (queueSize) {
			if(!queueSize.ContainsKey(hostId)) queueSize[hostId]=new UrlCounter();
			queueSize[hostId].Increase(priority);
			return queueSize[hostId];
		}
	}

	private UrlCounter DecDownloadQueueSize(int hostId,Priority priority) {
		lock (queueSize) {
			// A counter is created if missing, so a decrement for an unknown host starts from a
			// new counter.
			if(!queueSize.ContainsKey(hostId)) queueSize[hostId]=new UrlCounter();
			queueSize[hostId].Decrease(priority);
			return queueSize[hostId];
		}
	}
	#endregion

	public int Enqueue(Uri url,int refererId,int hostId,Priority priority,UrlState state) {
		// The count rises only for the Queued state. The new id comes back as the Enqueue scalar.
		if(state==UrlState.Queued) IncDownloadQueueSize(hostId,priority);
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["url"]=url.ToString();
		// Negative ids mean no value, so -1 as refererId is sent as a database null.
		paramCollection["referer_id"]=refererId>=0 ? (object)refererId : System.DBNull.Value;
		paramCollection["host_id"]=hostId>=0 ? (object)hostId : System.DBNull.Value;
		paramCollection["priority"]=(int)priority;
		paramCollection["status"]=(int)state;

		return dataProvider.ExecuteScalar<int>("Enqueue", paramCollection);
	}

	public void MarkDownloaded(int urlId,Priority priority,int status) {
		// The host is looked up by url id. The priority passed in must be the one the url was
		// counted under, or a different priority's count drops.
		DecDownloadQueueSize(urlProvider[urlId].HostId,priority);
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["id"]=urlId;
		paramCollection["status"]=status;
		dataProvider.ExecuteNonQuery("MarkDownloaded",paramCollection);
	}

	/// <summary>
	/// Returns the IncAttempts scalar and leaves the counts unchanged.
	/// </summary>
	public int IncreaseAttempts(int urlId, int status) {
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["id"]=urlId;
		paramCollection["status"]=status;
		return dataProvider.ExecuteScalar<int>("IncAttempts",paramCollection);
	}

	public void MarkFailed(int urlId,Priority priority,int status) {
		DecDownloadQueueSize(urlProvider[urlId].HostId,priority);
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["id"]=urlId;
		paramCollection["status"]=status;
		dataProvider.ExecuteNonQuery("MarkFailed",paramCollection);
	}

	public void RetryFailed() {
		ParameterCollection paramCollection=new ParameterCollection();
		// Passes a null host id, while the overload below passes a single host. Neither one
		// changes the in-memory counts.
		paramCollection["host_id"]=DBNull.Value;
		dataProvider.ExecuteNonQuery("RetryFailed",paramCollection);
	}

	public void RetryFailed(int hostId) {
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["host_id"]=hostId;
		dataProvider.ExecuteNonQuery("RetryFailed",paramCollection);
	}

	private void MarkQueued(int hostId,Priority priority,int urlId) {
		IncDownloadQueueSize(hostId,priority);
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["id"]=urlId;
		dataProvider.ExecuteNonQuery("MarkQueued",paramCollection);
	}

	private void MarkSkipped(int urlId) {
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["id"]=urlId;
		dataProvider.ExecuteNonQuery("MarkSkipped",paramCollection);
	}

	/// <summary>
	/// Matching pending urls are queued and counted, both in the shared counts and in the returned
	/// counter. The others are marked skipped. The result counts only the newly queued urls.
	/// </summary>
	public UrlCounter FilterPendingUrls(int hostId, UrlFilterRules rules) {
		UrlCounter counter=new UrlCounter();
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["hostId"]=hostId;
		IDataReader rdr=dataProvider.ExecuteReader(
			"ListPendingUrls",
			paramCollection
		);

		while(rdr.Read()) {
			if(rules.Match(new Uri((string)rdr["url"]))) {
				MarkQueued(hostId, (Priority)rdr["priority"], (int)rdr["id"]);
				counter.Increase((Priority)rdr["priority"]);
			}
			else {
				MarkSkipped((int)rdr["id"]);
			}
		}
		dataProvider.TerminateReader(rdr);
		return counter;
	}

	public UrlCounter FilterSkippedUrls(int hostId, UrlFilterRules rules) {
		UrlCounter counter=new UrlCounter();
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["hostId"]=hostId;
		IDataReader rdr=dataProvider.ExecuteReader(
			"ListSkippedUrls",
			paramCollection
		);

		// Skipped urls that now match are queued and counted. Those still not matching stay
		// skipped.
		while(rdr.Read()) {
			if(rules.Match(new Uri((string)rdr["url"]))) {
				MarkQueued(hostId, (Priority)rdr["priority"], (int)rdr["id"]);
				counter.Increase((Priority)rdr["priority"]);
			}
		}
		dataProvider.TerminateReader(rdr);
		return counter;
	}

	/// <summary>
	/// Queued urls that no longer match are marked skipped. The returned counter holds those by
	/// priority, and the shared counts are not lowered here.
	/// </summary>
	public UrlCounter FilterQueuedUrls(int hostId, UrlFilterRules rules) {
		UrlCounter counter=new UrlCounter();
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["hostId"]=hostId;
		IDataReader rdr=dataProvider.ExecuteReader(
			"ListQueuedUrls",
			paramCollection
		);

		while(rdr.Read()) {
			if(!rules.Match(new Uri((string)rdr["url"]))) {
				MarkSkipped((int)rdr["id"]);
				counter.Increase((Priority)rdr["priority"]);
			}
		}
		dataProvider.TerminateReader(rdr);
		return counter;
	}
}
}// namespace Crawler
