/*
 * Records one write to a Variable<T> so it can be replayed or undone; index entries leave Key
 * null, which is how replay tells them apart from key entries.
 */
using System;

namespace DalraDor.Value
{
    public class ValueLog<T>
    {
        public int Index;
        /// <summary>
        /// EnableOldValue restores OldValue, DisableOldValue removes a key that the write created,
        /// and ParentValue rewrites the existing entry found through the parent chain.
        /// </summary>
        public enum KeyValueSetType { EnableOldValue = 0, DisableOldValue, ParentValue };
        public KeyValueSetType SetType;
        public T OldValue;
        public T NewValue;
        public string Key = null;

        public ValueLog(int index, T oldValue, T newValue)
        {
            Index = index;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public ValueLog(string key, T oldValue, T newValue, bool isParent = false)
        {
            Key = key;
            NewValue = newValue;
            SetType = isParent ? KeyValueSetType.ParentValue : KeyValueSetType.EnableOldValue;
            OldValue = oldValue;
        }
        public ValueLog(string key, T newValue)
        {
            Key = key;
            NewValue = newValue;
            SetType = KeyValueSetType.DisableOldValue;
        }
    }
}
