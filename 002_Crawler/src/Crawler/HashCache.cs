/*
 * Read-through cache: the indexer returns a stored value, or fetches one from DataSource on a miss
 * and keeps it when Cacheable is unset or approves it. Each hit marks its key as referenced, and
 * when count reaches capacity before an insert, unmarked keys are evicted and all marks are reset.
 */
using System.Collections.Generic;

namespace Crawler
{
	public class HashCache<K, V> : ICache<K, V>
	{
		private int capacity = 100;
		private int count = 0;
		private int minCount = 50;
		private Dictionary<K, V> cache = new Dictionary<K, V>();
		private Dictionary<K, object> referenced = new Dictionary<K, object>();

		public int Capacity
		{
			get
			{
				return capacity;
			}
			set
			{
				capacity = value;
				// Eviction stops at half the capacity, rounded down by integer division, so a
				// capacity of 7 gives a minCount of 3.
				minCount = capacity/2;
			}
		}

		private DataSourceDelegate<K, V> dataSource;
		public DataSourceDelegate<K, V> DataSource
		{
			set
			{
				dataSource = value;
			}
		}

		private CacheableDelegate<V> cacheable;
		public CacheableDelegate<V> Cacheable
		{
			set
			{
				cacheable = value;
			}
		}

		public V this[K key]
		{
			get
			{
				V value;
				if (cache.TryGetValue(key, out value))
				{
					referenced[key] = null;
					return value;
				}

				value = dataSource(key);
				if (cacheable == null || cacheable(value))
				{
					if (count >= capacity)
					{
						List<K> clear = new List<K>();
						foreach (K k in cache.Keys)
						{
							if (!referenced.ContainsKey(k))
							{
								clear.Add(k);
								// With the default capacity of 100, a full cache drops
								// unreferenced keys until count falls to 50, and the new entry
								// then brings it to 51.
								if (--count <= minCount)
								{
									break;
								}
							}
						}
						foreach (K k in clear)
						{
							cache.Remove(k);
						}
						referenced.Clear();
					}
					cache[key] = value;
					++count;
				}

				return value;
			}
		}
	}
}
