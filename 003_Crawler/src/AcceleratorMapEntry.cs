/*
 * Entry holding a value beside its key so the map can return it; the two-argument form starts
 * usage at 1.
 */
namespace Crawler
{
    class AcceleratorMapEntry<K, V> : AcceleratorEntryBase<K>
    {
        public V Value;

        public AcceleratorMapEntry(K key, V value) : base(key, 1)
        {
            Value = value;
        }

        public AcceleratorMapEntry(K key, V value, int usage) : base(key, usage)
        {
            Value = value;
        }
    }
}
