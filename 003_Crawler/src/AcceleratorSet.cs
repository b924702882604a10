/*
 * Key-only set built on the probing accelerator table.
 */
namespace Crawler
{
    class AcceleratorSet<K> : AcceleratorDictionary<K, AcceleratorSetEntry<K>>
    {
        public AcceleratorSet(int size) : base(size) { }

        public void Add(K key)
        {
            Add(new AcceleratorSetEntry<K>(key));
        }

        /// <summary>
        /// True if already present, which bumps its usage; otherwise inserts it, which may trigger
        /// cleanup, and returns false.
        /// </summary>
        public bool TestAndAdd(K key)
        {
            if (ContainsKey(key)) return true;
            else
            {
                Add(key);
                return false;
            }
        }
    }
}
