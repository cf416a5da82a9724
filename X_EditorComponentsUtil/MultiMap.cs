/*
 * Groups values under keys, appending each added value or range to a per-key list that is created
 * on the first add for that key. Reading a key that was never added gives a new empty list that is
 * not stored.
 */
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// A map from a key to a list of values. A key that was never added has an empty list.
    /// </summary>
    public class MultiMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> _map = new Dictionary<TKey, List<TValue>>();

        public void Add(TKey key, TValue value)
        {
            GetOrCreate(key).Add(value);
        }

        public void Add(TKey key, IEnumerable<TValue> values)
        {
            GetOrCreate(key).AddRange(values);
        }

        public bool ContainsKey(TKey key)
        {
            return _map.ContainsKey(key);
        }

        public IList<TValue> this[TKey key]
        {
            get
            {
                List<TValue> values;
                // A known key returns the stored list itself, so edits through it change the map;
                // an unknown key gets a fresh list on each call.
                return _map.TryGetValue(key, out values) ? values : new List<TValue>();
            }
        }

        private List<TValue> GetOrCreate(TKey key)
        {
            List<TValue> values;
            // An add with an empty range still creates the key, so ContainsKey becomes true even
            // though the key has zero values.
            if (!_map.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                _map.Add(key, values);
            }
            return values;
        }
    }
}
