/*
 * Extends Dictionary so each key maps to a list of values. Add with a single value appends it to
 * the key's list, or creates a one-item list on first use, so duplicate values are kept in
 * insertion order.
 */
using System.Collections.Generic;

namespace DalraDor
{
    /// <summary>
    /// キーに対して複数の値があるコレクション
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public sealed class MultiDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            if (base.ContainsKey(key))
            {
                base[key].Add(value);
            }
            else
            {
                var list = new List<TValue>();
                list.Add(value);
                base.Add(key, list);
            }
        }
    }
}
