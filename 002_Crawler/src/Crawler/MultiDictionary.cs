/*
 * Keeps a list of values per key on top of Dictionary, creating the list when a key is first
 * added. Duplicate values are kept, and lookups never throw for a missing key.
 */
using System.Collections.Generic;

namespace Crawler
{
	/// <summary>
	/// Maps a name to every instance registered under it, in registration order.
	/// </summary>
	public class MultiDictionary<K, V> : Dictionary<K, List<V>>
	{
		public void Add(K key, V value)
		{
			List<V> values;
			if (!TryGetValue(key, out values))
			{
				values = new List<V>();
				// Values is a List<V>, so this calls the inherited Dictionary Add.
				Add(key, values);
			}
			values.Add(value);
		}

		public bool TryGetFirstValue(K key, out V value)
		{
			List<V> values;
			// A key whose list is empty counts as not found, and value is then default(V).
			bool found = TryGetValue(key, out values) && values.Count > 0;
			value = found ? values[0] : default(V);
			return found;
		}

		public bool TryGetAllValues(K key, out List<V> values)
		{
			// A missing key leaves values null.
			return TryGetValue(key, out values);
		}

		public int GetValueCount(K key)
		{
			List<V> values;
			return TryGetValue(key, out values) ? values.Count : 0;
		}
	}
}
