/*
 * Declares a cache that is read by key, with a settable capacity and two write-only hooks: one
 * turns a key into a value, the other tests a value.
 */
namespace Crawler
{
    public delegate V DataSourceDelegate<K, V>(K key);
    public delegate bool CacheableDelegate<V>(V value);

    public interface ICache<K, V>
    {
        /// <summary>Capacity of the cache</summary>
        int Capacity { get; set; }

        /// <summary>Indexed by key</summary>
        V this[K key] { get; }

        DataSourceDelegate<K, V> DataSource { set; }

        CacheableDelegate<V> Cacheable { set; }
    }
}
