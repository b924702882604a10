/*
 * Unordered collection of distinct items kept as the keys of a dictionary whose values are all
 * null, giving hashed Add, Contains and Remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Crawler
{
    public class Set<T> : ICollection<T>
    {
        Dictionary<T, object> dictionary = new Dictionary<T, object>();

        #region ICollection<T> Members

        public void Add(T item)
        {
            // Dictionary.Add throws ArgumentException when the item is already present and
            // ArgumentNullException for a null item.
            this.dictionary.Add(item, null);
        }

        public void Clear()
        {
            this.dictionary.Clear();
        }

        public bool Contains(T item)
        {
            return this.dictionary.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count
        {
            get
            {
                return dictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            // Returns false, changing nothing, when the item is absent.
            return this.dictionary.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration follows the dictionary's key order, which is neither insertion nor
            // sorted order by contract.
            foreach (T item in this.dictionary.Keys)
            {
                yield return item;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (T item in this.dictionary.Keys)
            {
                yield return item;
            }
        }

        #endregion
    }
}
