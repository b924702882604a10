using System;
using System.Collections.Generic;

namespace Crawler
{
    /// <summary>Version of Dictionary that has an upper limit count and removes
    /// the least recently used items first</summary>
    public class FiniteDictionary<Key, Value> : IDictionary<Key, Value>
    {
        /// <summary>
        /// Each entry pairs its value with its own node in the recency list, so a touch or removal
        /// unlinks that node directly instead of searching the list for the key.
        /// </summary>
        private class ValueReferencePair<ValueType>
        {
            /// <summary>Represents a value stored in the dictionary or queue,
            /// with a reference to where in the least recently used queue the
            /// value stands</summary>
            public ValueType Value;
            /// <summary>
            /// Must stay the node that holds this entry's key in the recency list; Add and
            /// TryGetValue relink this same node rather than making a new one.
            /// </summary>
            public LinkedListNode<Key> Reference;

            /// <summary>Create a ValueReferencePair with the specified value
            /// and reference</summary>
            public ValueReferencePair(ValueType value, LinkedListNode<Key> reference)
            {
                this.Value = value;
                Reference = reference;
            }
        }

        /// <summary>Keeps track of each key's value, and where the key is in the
        /// least recently used queue</summary>
        private Dictionary<Key, ValueReferencePair<Value>> items =
            new Dictionary<Key, ValueReferencePair<Value>>();

        /// <summary>Keeps track of the most recently used item(s)</summary>
        private LinkedList<Key> reference = new LinkedList<Key>();

        /// <summary>
        /// Default used by the constructors that take no capacity; IDictionary contents past 256
        /// entries are dropped when copied in.
        /// </summary>
        private int capacity = 256;
        /// <summary>Maximum number of items to contain; must be positive integer</summary>
        public int Capacity
        {
            get { return capacity; }
            set
            {
                // Zero or negative would make every Add evict the entry it just inserted.
                if (value < 1)
                    throw new ArgumentException("Capacity must be positive");

                capacity = value;
                // Shrinking evicts from the tail, the least recently used end, until the count
                // fits; growing evicts nothing.
                while (items.Count > capacity)
                {
                    items.Remove(reference.Last.Value);
                    reference.RemoveLast();
                }
            }
        }

        /// <summary>Create a new, empty FiniteDictionary</summary>
        public FiniteDictionary() {}

        /// <summary>Create a new, empty FiniteDictionary with the specified
        /// capacity</summary>
        public FiniteDictionary(int capacity)
        {
            this.Capacity = capacity;
        }

        /// <summary>Create a new FiniteDictionary with the specified content
        /// and the default capacity</summary>
        public FiniteDictionary(IDictionary<Key, Value> items)
        {
            // Once capacity is reached the rest of the source is skipped, so the first entries
            // enumerated are kept, not the last.
            foreach (KeyValuePair<Key, Value> item in items)
            {
                if (this.items.Count >= capacity)
                    break;
                this.Add(item.Key, item.Value);
            }
        }

        /// <summary>Create a new FiniteDictionary with the specified content
        /// and max capacity</summary>
        public FiniteDictionary(IDictionary<Key, Value> items, int capacity)
        {
            // Capacity is set before copying so the limit checked in the loop is the requested one
            // rather than 256.
            this.Capacity = capacity;
            foreach (KeyValuePair<Key, Value> item in items)
            {
                if (this.items.Count >= capacity)
                    break;
                this.Add(item.Key, item.Value);
            }
        }

        /// <summary>Add a key/value pair to the dictionary</summary>
        public bool Add(Key key, Value value)
        {
            ValueReferencePair<Value> pair;

            // If key is already in the dictionary, set its new value and touch
            // it in the LRU queue
            if (items.TryGetValue(key, out pair))
            {
                pair.Value = value;
                // Relinking the existing node keeps the stored Reference valid; an updated key
                // becomes the most recently used but the count does not change, so nothing is
                // evicted.
                reference.Remove(pair.Reference);
                reference.AddFirst(pair.Reference);
                // False means the key already existed and its value was replaced, not that the add
                // failed.
                return false;
            }

            // On an add, insert the key as the most recently used and add it to the
            // dictionary
            LinkedListNode<Key> keyRef = reference.AddFirst(key);
            items.Add(key, new ValueReferencePair<Value>(value, keyRef));

            // The count exceeds capacity by at most one here, so a single eviction restores the
            // limit. The new key sits at the head, so it is never the one evicted while capacity
            // is at least 1.
            if (items.Count > capacity)
            {
                // Kick out the last item to put us back within our
                // capacity
                items.Remove(reference.Last.Value);
                reference.RemoveLast();
            }

            return true;
        }

        /// <summary>Removes the least recently used key in the dictionary</summary>
        public void RemoveLast()
        {
            // Guards the empty case, where reference.Last would be null.
            if (items.Count == 0)
                throw new InvalidOperationException();

            items.Remove(reference.Last.Value);
            reference.RemoveLast();
        }

        #region IDictionary<Key, Value> Members

        /// <summary>
        /// The interface version discards the bool, so adding an existing key overwrites it instead
        /// of throwing as Dictionary does.
        /// </summary>
        void IDictionary<Key, Value>.Add(Key key, Value value)
        {
            Add(key, value);
        }

        /// <summary>Returns true if the specified key is in the dictionary</summary>
        public bool ContainsKey(Key key)
        {
            return items.ContainsKey(key);
        }

        /// <summary>Collection of all keys in the dictionary</summary>
        public ICollection<Key> Keys
        {
            get
            {
                List<Key> keys = new List<Key>();
                // Keys come out in recency order, most recently used first, as a snapshot list;
                // editing it does not change the dictionary.
                foreach (Key key in reference)
                {
                    keys.Add(key);
                }
                return keys;
            }
        }

        /// <summary>Removes the specified key and its value from the dictionary,
        /// if the key is present</summary>
        public bool Remove(Key key)
        {
            if (items.TryGetValue(key, out ValueReferencePair<Value> pair))
            {
                reference.Remove(pair.Reference);
                items.Remove(key);
                return true;
            }
            return false;
        }

        /// <summary>Attempts to retrieve a key's value from the dictionary,
        /// returning true if the value is present and false if it is absent</summary>
        public bool TryGetValue(Key key, out Value value)
        {
            // A successful lookup counts as a use and moves the key to the head, so reads change
            // which entry is evicted next.
            if (items.TryGetValue(key, out ValueReferencePair<Value> pair))
            {
                value = pair.Value;

                // Touch the key in the LRU queue
                reference.Remove(pair.Reference);
                reference.AddFirst(pair.Reference);

                return true;
            }
            else
            {
                value = default(Value);
                return false;
            }
        }

        /// <summary>Collection of all values in the dictionary</summary>
        public ICollection<Value> Values
        {
            get
            {
                List<Value> values = new List<Value>();
                // Reading through items[key] here does not touch recency, unlike the indexer.
                foreach (Key key in reference)
                {
                    values.Add(items[key].Value);
                }
                return values;
            }
        }

        /// <summary>The value associated with the specified key, or setting this
        /// property will either change the key's value or add a new key/value
        /// pair (if the key is not present)</summary>
        public Value this[Key key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the inner dictionary, and the
                // recency list is left unchanged.
                ValueReferencePair<Value> pair = items[key];
                // Touch the key in the LRU queue
                reference.Remove(pair.Reference);
                reference.AddFirst(pair.Reference);

                return pair.Value;
            }
            set { Add(key, value); }
        }

        #endregion

        #region ICollection<KeyValuePair<Key,Value>> Members

        /// <summary>Adds a key/value pair to the dictionary</summary>
        public void Add(KeyValuePair<Key, Value> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>Removes all key/value pairs from the dictionary</summary>
        public void Clear()
        {
            items.Clear();
            reference.Clear();
        }

        /// <summary>Return true if the specified key/value pair is contained in
        /// the dictionary, based on key and value equality</summary>
        public bool Contains(KeyValuePair<Key, Value> item)
        {
            // Contains and Remove of a pair do not touch recency.
            return items.ContainsKey(item.Key) &&
                   EqualityComparer<Value>.Default.Equals(items[item.Key].Value, item.Value);
        }

        /// <summary>The number of items in the dictionary</summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>Copy all key/value pairs to the target array</summary>
        public void CopyTo(KeyValuePair<Key, Value>[] array, int arrayIndex)
        {
            // Copies in the inner dictionary's order, not recency order, and does no bounds check
            // beyond the array's own.
            foreach (KeyValuePair<Key, ValueReferencePair<Value>> item in items)
                array[arrayIndex++] =
                    new KeyValuePair<Key, Value>(item.Key, item.Value.Value);
        }

        /// <summary>Always returns false; this dictionary is always read/write</summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>Removes the specified key/value pair if both the key and its
        /// value match</summary>
        public bool Remove(KeyValuePair<Key, Value> item)
        {
            if (items.ContainsKey(item.Key) &&
                EqualityComparer<Value>.Default.Equals(items[item.Key].Value, item.Value))
                return Remove(item.Key);
            return false;
        }

        #endregion

        #region IEnumerable<KeyValuePair<Key,Value>> Members

        /// <summary>Enumerator for key/value pairs in the dictionary, from
        /// most recently used to least recently used.</summary>
        public IEnumerator<KeyValuePair<Key, Value >> GetEnumerator()
        {
            // Any Add, Remove or touching read made while enumerating changes the linked list and
            // makes the next step throw.
            foreach (Key key in reference)
            {
                yield return new KeyValuePair<Key, Value>(key, items[key].Value);
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Yields the same recency-ordered pairs as the generic enumerator, boxed as objects.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (Key key in reference)
            {
                yield return
                    new KeyValuePair<Key, Value>(key, items[key].Value);
            }
        }

        #endregion
    }
}
