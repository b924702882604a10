using System;
using System.Collections.Generic;

namespace Crawler
{
    /// <summary>
    /// This is an accelerator dictionary, based on the simplest form of a hash table,
    /// where collision resolution is performed by probing.
    /// </summary>
    class AcceleratorDictionary<K, T> where T : AcceleratorEntryBase<K>
    {
        /// <summary>
        /// Number of slots; fixed at construction and never grown, so cleanup is the only way room
        /// is made.
        /// </summary>
        protected int size;
        int occupied;

        protected T[] storage;

        public AcceleratorDictionary(int size)
        {
            this.size = size;
            occupied = 0;
            storage = new T[size];
        }

        public int Capacity
        {
            get { return size; }
        }

        /// <summary>
        /// Tests for existence of a key in O(1) time.
        /// </summary>
        public bool ContainsKey(K key)
        {
            // Abs is taken after the modulo, so the slot is in 0..size-1; e.g. hash -7 with size 5
            // gives -7 % 5 = -2, slot 2.
            int i = Math.Abs(key.GetHashCode() % size);
            // The probe ends at the first empty slot or at a match; it relies on at least one slot
            // being empty.
            while (true)
            {
                T element = storage[i];
                if (element == null) return false;
                else
                {
                    if (element.KeyEquals(key))
                    {
                        // A hit counts as a use, so the entry survives more cleanup passes.
                        element.IncrementUsage();
                        return true;
                    }
                    if (++i >= size) i = 0;
                }
            }
        }

        /// <remarks>
        /// Assumptions: key does not exist in cache, therefore the index is free up to the first null.
        /// </remarks>
        protected void AddUnconditionally(T element)
        {
            // Uses the same slot formula as ContainsKey, since the entry hashes by its key alone.
            int i = Math.Abs(element.GetHashCode() % size);
            while (true)
            {
                if (storage[i] == null)
                {
                    storage[i] = element;
                    occupied++;
                    break;
                }
                else if (++i >= size) i = 0;
            }
        }

        public void Add(T new_element)
        {
            AddUnconditionally(new_element);
            // Cleanup starts once more than half the slots are used; with size 100 that is at 51
            // entries.
            if (occupied > size / 2)
            {
                // We are close to the maximum, the cache needs to be cleaned-up.
                List<T> carryOverList = new List<T>();
                while (occupied > size / 2)
                {
                    for (int i = 0; i < size; i++)
                    {
                        T element = storage[i];

                        // If this is an empty position, continue search with other elements...
                        if (element == null) continue;

                        // Positions tested so far can not be shrunk.
                        if (element.DecrementUsage() > 0) continue;

                        // Free-up the first entry to minimize shrinking time and to create some comfort zone.
                        storage[i] = null;
                        occupied--;

                        // If there is a null right after this element, shrinking stops.
                        // Shrinking needs to be analyzed for the next positions in a cyclic fashion.
                        if (++i >= size) i = 0;
                        // Linear probing stops at the first empty slot, so entries after a new
                        // hole could no longer be found. The whole run up to the next empty slot
                        // is therefore cleared.
                        int j = i;
                        while (storage[j] != null)
                        {
                            element = storage[j];

                            // Entries in the run that still have usage left are kept for
                            // reinsertion, at one less usage.
                            if (element.DecrementUsage() > 0) carryOverList.Add(element);
                            // Every removed entry is counted out, carried over or not; reinsertion
                            // counts the carried ones back in.
                            occupied--;
                            storage[j] = null;

                            if (++j >= size) j = 0;
                        }

                        // In this case storage[j] is null and the overall loop may be stopped.
                        if (j > i) i = j;
                        else break;
                    }
                }

                // Reinsertion of elements.
                foreach (T element in carryOverList)
                {
                    // Reinsertion waits until all removal is done, so the carried entries are
                    // placed into the thinned table. No second cleanup follows.
                    AddUnconditionally(element);
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new AcceleratorCacheEnumerator<K, T>(this);
        }

        /// <summary>
        /// Walks the slots in index order, skipping empty ones. The order follows the hash slots,
        /// not insertion order.
        /// </summary>
        public class AcceleratorCacheEnumerator<U, V> : IEnumerator<V> where V : AcceleratorEntryBase<U>
        {
            AcceleratorDictionary<U, V> accelerator;
            V element;
            int position = -1;

            public AcceleratorCacheEnumerator(AcceleratorDictionary<U, V> a) { accelerator = a; }

            public V Current
            {
                get
                {
                    // Throws before the first MoveNext and after the end has been reached.
                    if ((position < 0) || (position >= accelerator.size)) throw new InvalidOperationException();
                    return element;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public void Reset() { position = -1; }

            public bool MoveNext()
            {
                position++;
                while (position < accelerator.size)
                {
                    element = accelerator.storage[position];
                    if (element != null) return true;
                    position++;
                }
                return false;
            }

            public void Dispose() { }
        }
    }
}
