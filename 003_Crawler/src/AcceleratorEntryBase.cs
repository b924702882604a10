/*
 * Key with a usage counter for the accelerator tables; hash and equality use only the key, and
 * usage starts at 1 unless a count is given.
 */
using System;

namespace Crawler
{
    public class AcceleratorEntryBase<K>
    {
        public K Key;
        public int Usage;

        public AcceleratorEntryBase(K key)
        {
            Key = key;
            Usage = 1;
        }

        public AcceleratorEntryBase(K key, int usage)
        {
            Key = key;
            Usage = usage;
        }

        public void SetUsage()
        {
            Usage = 1;
        }

        public int IncrementUsage()
        {
            return Usage++;
        }

        /// <summary>
        /// Returns the old count, so cleanup keeps an entry at 1 once (1 &gt; 0) and evicts it on
        /// the next pass (0).
        /// </summary>
        public int DecrementUsage()
        {
            return Usage--;
        }

        public bool KeyEquals(K key)
        {
            return Key.Equals(key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
