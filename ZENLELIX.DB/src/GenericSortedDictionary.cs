/*
 * Keeps a hash dictionary for lookup by key and a parallel list of its keys, kept sorted by the
 * given comparer, so an entry is reachable both by key and by sorted position. Add puts the pair
 * in the dictionary first and then inserts the key at its binary-search position. RemoveAt drops
 * the entry from both collections by position. The two collections must stay in step, and there is
 * no removal by key.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZENLELIX.DB
{
    /// <summary>
    /// Dictionary that keeps its entries sorted by key, reachable by key and by sorted position;
    /// enumerating it gives the values in key order.
    /// </summary>
    public class GenericSortedDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        readonly Dictionary<TKey, TValue> dictionary;
        readonly List<TKey> keys = new List<TKey>();
        readonly IComparer<TKey> comparer;

        public GenericSortedDictionary(IComparer<TKey> comparer, IEqualityComparer<TKey> equalityComparer)
        {
            this.comparer = comparer;
            dictionary = new Dictionary<TKey, TValue>(equalityComparer);
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public TValue this[int index]
        {
            get { return dictionary[keys[index]]; }
        }

        public TValue this[TKey key]
        {
            get { return dictionary[key]; }
        }

        public void Add(TKey key, TValue value)
        {
            // The dictionary is filled first, so a duplicate key throws before the sorted list
            // changes.
            dictionary.Add(key, value);
            InsertKey(key);
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public void RemoveAt(int index)
        {
            dictionary.Remove(keys[index]);
            keys.RemoveAt(index);
        }

        void InsertKey(TKey key)
        {
            // When the key is absent, BinarySearch returns the bitwise complement of its insertion
            // point. For example, keys {1, 3} and key 2 give -2, and ~(-2) = 1 puts 2 between
            // them. A key that the comparer calls equal to one already present is inserted at the
            // index that was found.
            int index = keys.BinarySearch(key, comparer);
            keys.Insert(index < 0 ? ~index : index, key);
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            foreach (TKey key in keys)
                yield return dictionary[key];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
