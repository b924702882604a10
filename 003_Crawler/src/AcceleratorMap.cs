using System;

namespace Crawler
{
    /// <summary>
    /// This is an accelerator dictionary, based on the simplest form of a hash table,
    /// where collision resolution is performed by probing.
    /// </summary>
    class AcceleratorMap<K, V> : AcceleratorDictionary<K, AcceleratorMapEntry<K, V>>
    {
        public AcceleratorMap(int size) : base(size) { }

        public void Add(K key, V value)
        {
            Add(new AcceleratorMapEntry<K, V>(key, value));
        }

        /// <summary>
        /// Finds the specified key in the dictionary and retrieves the associated value.
        /// </summary>
        /// <param name="key">The key to retrieve the value to.</param>
        /// <param name="value">The value associated to the searched key.</param>
        /// <returns>Whether the searched key was present in the dictionary.
        /// If not then the output value should not be used.</returns>
        public bool TryGetValue(K key, out V value)
        {
            // Abs before the modulo gives the same slot as the base class's Abs after it, because
            // the remainder keeps the sign of the hash.
            int i = Math.Abs(key.GetHashCode()) % size;
            while (true)
            {
                AcceleratorMapEntry<K,V> element = storage[i];
                if (element == null)
                {
                    // On a miss the out value is only the type's default.
                    value = default(V);
                    return false;
                }
                if (key.Equals(element.Key))
                {
                    // A hit resets usage to 1 rather than incrementing it as ContainsKey does. The
                    // entry then lasts at least one more cleanup decrement.
                    element.Usage = 1;
                    value = element.Value;
                    return true;
                }
                if (++i >= size) i = 0;
            }
        }
    }
}
