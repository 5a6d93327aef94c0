/*
 * Joins the non-generic ordered dictionary interfaces with the generic dictionary ones, adding an
 * Add that returns an int, an Insert at an index, and a typed positional indexer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZENLELIX.Tools
{
    public interface IGenericOrderedDictionary<TKey, TValue> : IOrderedDictionary, IDictionary, ICollection, IEnumerable, IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>
    {
        int Add(TKey key, TValue value);
        void Insert(int index, TKey key, TValue value);
        new TValue this[int index] { get; set; }
    }
}
