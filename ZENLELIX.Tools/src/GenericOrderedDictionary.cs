/*
 * Stores entries in a hash dictionary for lookup and in a parallel key list that fixes their
 * order, so each entry is reachable by key and by position; every change updates both to keep them
 * in step. The generic members carry the logic. The explicit IDictionary, IOrderedDictionary and
 * ICollection members cast their object arguments and forward to the generic ones. Order is
 * insertion order, except where Insert places a key at a given index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// Dictionary that keeps its entries in insertion order, reachable by key and by position.
    /// </summary>
    public class GenericOrderedDictionary<TKey, TValue> : IGenericOrderedDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> dictionary;
        readonly List<TKey> keys = new List<TKey>();

        public GenericOrderedDictionary()
            : this(EqualityComparer<TKey>.Default)
        {
        }

        public GenericOrderedDictionary(IEqualityComparer<TKey> comparer)
        {
            dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<TKey> Keys
        {
            get { return keys.AsReadOnly(); }
        }

        public ICollection<TValue> Values
        {
            // Builds a fresh list in key order on each call, so later changes to the dictionary do
            // not show in a list already returned.
            get { return keys.Select(k => dictionary[k]).ToList(); }
        }

        public TValue this[int index]
        {
            get { return dictionary[keys[index]]; }
            // Setting by position replaces only the value; the key and its place stay.
            set { dictionary[keys[index]] = value; }
        }

        public TValue this[TKey key]
        {
            get { return dictionary[key]; }
            set
            {
                // A new key is appended at the end, while setting an existing key keeps its
                // position.
                if (!dictionary.ContainsKey(key))
                    keys.Add(key);
                dictionary[key] = value;
            }
        }

        public int Add(TKey key, TValue value)
        {
            // Dictionary.Add runs first, so a duplicate key throws before the list gets a second
            // copy.
            dictionary.Add(key, value);
            keys.Add(key);
            // The position of the new entry, which is always the last one.
            return keys.Count - 1;
        }

        public void Insert(int index, TKey key, TValue value)
        {
            // An index equal to Count is allowed and appends the entry.
            if (index < 0 || index > keys.Count)
                throw new ArgumentOutOfRangeException("index");
            dictionary.Add(key, value);
            keys.Insert(index, key);
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public int IndexOfKey(TKey key)
        {
            // The hash lookup rules out an absent key in constant time, before the linear scan of
            // the list.
            if (!dictionary.ContainsKey(key))
                return -1;
            var comparer = dictionary.Comparer;
            // The scan uses the dictionary's own comparer, so it matches keys the same way lookups
            // do. For example, with a case-insensitive comparer, asking for "KEY" finds the stored
            // "Key".
            return keys.FindIndex(k => comparer.Equals(k, key));
        }

        public bool Remove(TKey key)
        {
            int index = IndexOfKey(key);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            dictionary.Remove(keys[index]);
            keys.RemoveAt(index);
        }

        public void Clear()
        {
            dictionary.Clear();
            keys.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (TKey key in keys)
                yield return new KeyValuePair<TKey, TValue>(key, dictionary[key]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value)
        {
            Add(key, value);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches both the key and the value, comparing values with the default equality of
            // TValue.
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var pair in this)
                array[arrayIndex++] = pair;
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both the key and the value match.
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        // The non-generic views of IOrderedDictionary and IDictionary.

        object IOrderedDictionary.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (TValue)value; }
        }

        void IOrderedDictionary.Insert(int index, object key, object value)
        {
            Insert(index, (TKey)key, (TValue)value);
        }

        IDictionaryEnumerator IOrderedDictionary.GetEnumerator()
        {
            return ((IDictionary)this).GetEnumerator();
        }

        object IDictionary.this[object key]
        {
            // A key of the wrong type or an absent key gives null instead of throwing.
            get { return key is TKey && ContainsKey((TKey)key) ? (object)this[(TKey)key] : null; }
            set { this[(TKey)key] = (TValue)value; }
        }

        ICollection IDictionary.Keys
        {
            // A copy, so a caller of the non-generic view cannot change the key order.
            get { return keys.ToList(); }
        }

        ICollection IDictionary.Values
        {
            get { return (ICollection)Values; }
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        void IDictionary.Add(object key, object value)
        {
            Add((TKey)key, (TValue)value);
        }

        bool IDictionary.Contains(object key)
        {
            return key is TKey && ContainsKey((TKey)key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // The enumerator walks a snapshot copied into an OrderedDictionary, so it keeps key
            // order and is not affected by later changes here.
            var table = new OrderedDictionary();
            foreach (var pair in this)
                table.Add(pair.Key, pair.Value);
            return table.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            if (key is TKey)
                Remove((TKey)key);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // Shares its SyncRoot with the inner dictionary.
            get { return ((ICollection)dictionary).SyncRoot; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (var pair in this)
                array.SetValue(new DictionaryEntry(pair.Key, pair.Value), index++);
        }
    }
}
