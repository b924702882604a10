using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Crawler {
////////////////////////////////////////////////////////////////////////
// CachedHostProvider
/// <summary>
/// This class is a common host handling service for hostowners but prefixes will be removed from host names
/// if the derived class is a secondary host provider.
/// </summary>
////////////////////////////////////////////////////////////////////////
[DataConsumer(typeof(ClientDataProvider))]
internal class CachedHostProvider: AutoDisposingProvider, IHostProvider {
	/// <summary>
	/// Both maps hold the same Host objects. They are filled only by AddHostToCache and emptied by
	/// Initialize and PassivateHost, so each change must touch both maps.
	/// </summary>
	private Dictionary<int, Host> activeHostsById;

	private Dictionary<string, Host> activeHostsByName;

	private ClientDataProvider dataProvider=null;

	[ProviderBindingProperty]
	public ClientDataProvider DataProvider {
		set {
			dataProvider=value;
		}
	}

	public CachedHostProvider() {
		activeHostsById = new Dictionary<int, Host>();
		activeHostsByName=new Dictionary<string, Host>();
	}

	/// <summary>
	/// Reloads the cache from the database. Each listed host costs one more query, because
	/// LoadSettings runs once per row.
	/// </summary>
	public override void Initialize() {
		base.Initialize();
		activeHostsById.Clear();
		activeHostsByName.Clear();
		IDataReader reader=dataProvider.ExecuteReader(
			"listQueuedHosts",
			new ParameterCollection()
		);
		try {
			while(reader.Read()) {
				int id=(int)reader["id"];
				string host=(string)reader["host"];
				Host h=new Host(id,new Uri(host),((int)reader["pending"]!=0),LoadSettings(host));
				AddHostToCache(h);
			}
		}
		finally {
			dataProvider.TerminateReader(reader);
		}
	}

	/// <summary>
	/// Hook for derived providers to fold several names into one key. Name lookups and
	/// AddHostToCache both go through it.
	/// </summary>
	protected virtual string GetCacheKeyForHostName(string hostName) {
		return hostName;
	}

	/// <summary>
	/// Settings are stored as BinaryFormatter bytes. A host with no settings row gets a default
	/// HostSettings instead of null.
	/// </summary>
	private HostSettings LoadSettings(string name) {
		HostSettings settings;
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["host"]=name;
		IDataReader reader=dataProvider.ExecuteReader(
			"GetHostSettings",
			paramCollection
		);
		try {
			if(reader.Read()) {
				MemoryStream stream=new MemoryStream((byte[])reader["settings"]);
				BinaryFormatter bFormatter=new BinaryFormatter();
				settings=(HostSettings)bFormatter.Deserialize(stream);
			}
			else {
				settings=new HostSettings();
			}
		}
		finally {
			dataProvider.TerminateReader(reader);
		}
		return settings;
	}

	private void SaveSettings(Host host) {
		MemoryStream stream=new MemoryStream();
		new BinaryFormatter().Serialize(stream,host.Settings);
		ParameterCollection paramCollection=new ParameterCollection();
		paramCollection["host"]=host.FullHostName;
		paramCollection["settings"]=stream.ToArray();
		dataProvider.ExecuteNonQuery("SetHostSettings",paramCollection);
	}

	/// <summary>
	/// A duplicate id is ignored: the first Host stays, and the name map is not touched either.
	/// </summary>
	private void AddHostToCache(Host host) {
		if(!activeHostsById.ContainsKey(host.Id)) {
			activeHostsById[host.Id]=host;
			activeHostsByName[GetCacheKeyForHostName(host.FullHostName)]=host;
		}
	}

#region IHostProvider Members
	/// <summary>
	/// Return a host object with optionally creating it from a host string.
	/// </summary>
	/// <param name="fullName">The scheme and authority parts of the url separated by "://".</param>
	/// <returns>Returns the host object.</returns>
	public Host FindOrCreateHost(string fullName,out bool existing) {
		// On a miss the database round trip runs inside the lock, so other callers of this
		// provider wait for it.
		lock(this) {
			try {
				// The out parameter must be set before the lookup can throw. On a miss it is
				// replaced by the database's existing flag.
				existing=true;
				return activeHostsByName[GetCacheKeyForHostName(fullName)];
			}
			catch(KeyNotFoundException) {
				ParameterCollection paramCollection=new ParameterCollection();
				paramCollection["host"]=fullName;
				IDataReader reader=dataProvider.ExecuteReader(
					"FindOrCreateHost",
					paramCollection
				);
				reader.Read();
				int id=(int)reader["id"];
				// Non-zero means the host row was already in the database, even though it was not
				// cached.
				existing=((int)reader["existing"]!=0);
				bool pending=((int)reader["pending"]!=0);
				dataProvider.TerminateReader(reader);
				Host h=new Host(id,new Uri(fullName),pending,LoadSettings(fullName));
				AddHostToCache(h);
				return h;
			}
		}
	}

	public Host FindOrCreateHost(Uri url, out bool existing) {
		existing=false;
		return UrlTools.IsValidHost(url) ? FindOrCreateHost(url.GetLeftPart(UriPartial.Authority), out existing) : null;
	}

	/// <summary>
	/// Unlike FindOrCreateHost, a miss here creates no row; a host found in the database is added
	/// to the cache. It returns null when FindHost yields no row.
	/// </summary>
	public Host this[string fullName] {
		get {
			lock(this) {
				try {
					return activeHostsByName[GetCacheKeyForHostName(fullName)];
				}
				catch(KeyNotFoundException) {
					ParameterCollection paramCollection=new ParameterCollection();
					paramCollection["host"]=fullName;
					IDataReader reader=dataProvider.ExecuteReader(
						"FindHost",
						paramCollection
					);
					Host host=null;
					if(reader.Read()) {
						host=new Host(
							(int)reader["id"],
							new Uri(fullName),
							((int)reader["pending"]!=0),
							LoadSettings(fullName)
						);
						AddHostToCache(host);
					}
					dataProvider.TerminateReader(reader);
					return host;
				}
			}
		}
	}

	public Host this[Uri url] {
		get {
			return UrlTools.IsValidHost(url) ? this[url.GetLeftPart(UriPartial.Authority)] : null;
		}
	}

	/// <summary>
	/// Looks in the cache only; an id that is not cached gives null.
	/// </summary>
	public Host this[int id] {
		get {
			lock(this) {
				try {
					return activeHostsById[id];
				}
				catch(KeyNotFoundException) {
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Returns a copy of the cached hosts taken under the lock, so later changes to the cache
	/// don't reach a caller that enumerates it.
	/// </summary>
	public ICollection<Host> GetActiveHosts() {
		lock(this) {
			return new List<Host>(activeHostsById.Values);
		}
	}

	public void Update(Host host, bool pending) {
		ParameterCollection paramCollection=new ParameterCollection();
		// The in-memory flag changes before the database write, outside the lock.
		host.Pending=pending;
		paramCollection["id"]=host.Id;
		paramCollection["pending"]=pending ? 1 : 0;
		lock (this) {
			dataProvider.ExecuteNonQuery("UpdateHost", paramCollection);
			// The settings hold the rules merged from robots.txt, so they come back with the host.
			SaveSettings(host);
		}
	}

	public void PassivateHost(int id) {
		lock (this) {
			// The Dictionary indexer throws KeyNotFoundException for an id that is not cached.
			string host = activeHostsById[id].FullHostName;
			activeHostsById.Remove(id);
			activeHostsByName.Remove(GetCacheKeyForHostName(host));
		}
	}

	public void AddFilterRule(Host host,UrlFilterRule rule) {
		lock (this) {
			// Changes the cached settings only; nothing is written to the database here.
			host.Settings.FilterRules.Add(rule);
		}
	}
#endregion
}
}// namespace Crawler
