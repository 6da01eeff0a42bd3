/*
 * Stores values of one type in two ways: as numbered slots, in a list bounded by Capacity and
 * padded with default values on demand, and as named entries in a dictionary. Named reads fall
 * back along the parent chain. Named writes update the most distant ancestor already holding the
 * key, or else create the key here. Numbered reads consult the parent only for indexes outside
 * Capacity. With logging on, each write becomes a ValueLog that SetAfterLogValue replays and
 * SetBeforeLogValue undoes.
 */
using DalraDor.File;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Value
{
    [ProtoContract]
    [ProtoInclude(2, typeof(Variable<int>))]
    [ProtoInclude(3, typeof(Variable<string>))]
    public class Variable
    {
        /// <summary>
        /// SetCapacity accepts only sizes from DefaultCapacity to LimitCapacity inclusive; the
        /// constructor does not check these bounds.
        /// </summary>
        public const int DefaultCapacity = 1024;
        public const int LimitCapacity = 65536;

        [ProtoMember(1)]
        public virtual int Capacity { get; internal set; }

        [ProtoIgnore]
        public virtual int Count
        {
            get { return 0; }
        }

        public bool SetCapacity(int capacity, bool isNew = false)
        {
            // Example: with Capacity 2048, SetCapacity(1500) fails and SetCapacity(4096) raises
            // Capacity while keeping the values; in Variable<T>, SetCapacity(4096, true) starts an
            // empty list with Capacity 4096.
            if (capacity < DefaultCapacity || capacity > LimitCapacity) { return false; }
            if (isNew) { NewRange(capacity); return true; }
            else if (capacity < Capacity) { return false; }
            else { Capacity = capacity; return true; }
        }

        protected virtual void NewRange(int size)
        {

        }

        protected virtual void SetRange(int size)
        {

        }

        public virtual void ClearLog()
        {

        }
    }

    [ProtoContract]
    public class Variable<T> : Variable
    {
        #region ValueList
        [ProtoMember(1)]
        public List<T> memoryValue;

        [ProtoMember(2)]
        public Dictionary<string, T> keyValue;

        [ProtoIgnore]
        private Variable<T> parentVariable = null;
        private LinkedList<ValueLog<T>> ValueLogs = null;
        public Variable<T> ParentVariable { get { return parentVariable; } set { parentVariable = value; } }

        #endregion

        #region ValueIndex

        [ProtoIgnore]
        public IReadOnlyList<T> MemoryValue { get { return memoryValue; } }
        [ProtoIgnore]
        public IReadOnlyDictionary<string, T> KeyValue { get { return keyValue; } }
        public T this[int index]
        {
            get
            {
                return TryGetValue(index, out T result) ? result : default(T);
            }
            set
            {
                SetValue(index, value);
            }
        }

        public T this[string key]
        {
            get
            {
                // Unlike TryGetValue(string), this reads only this table's own entries and skips
                // both the parent chain and the name check.
                return keyValue.TryGetValue(key, out T result) ? result : default(T);
            }
            set
            {
                SetValue(key, value, false);
            }
        }

        [ProtoIgnore]
        public override int Count
        {
            get { return memoryValue.Count; }
        }
        public IReadOnlyList<T> ReadRange(int index, int count)
        {
            // Reads only slots already in the list; List.GetRange throws if index plus count
            // passes Count, even when it is within Capacity.
            return memoryValue.GetRange(index, count);
        }
        public bool WriteRange(int index, IReadOnlyList<T> src, int limit = 0)
        {
            // Example: Capacity 1024, index 1020 and ten source items give a count of 4, so slots
            // 1020 to 1023 are written and the rest are dropped; a positive limit caps the count
            // further.
            int count = Math.Min(src.Count, Capacity - index);
            if (limit > 0) { count = Math.Min(count, limit); }
            if (count <= 0) { return false; }
            limit = index + count;
            if (memoryValue.Count < limit) { SetRange(limit); }
            foreach (T value in src)
            {
                SetValue(index++, value);
                if (--count <= 0) { break; }
            }
            return true;
        }
        #endregion

        #region Method
        public Variable(int capacity = DefaultCapacity)
        {
            Capacity = capacity;
            memoryValue = new List<T>(Capacity);
            keyValue = new Dictionary<string, T>();
        }
        public void CopyValue(Variable<T> src)
        {
            Capacity = src.Capacity;
            // Shares src's list and dictionary rather than copying them, so writes through either
            // table show in both; the parent and the log stay as they were.
            memoryValue = src.memoryValue;
            keyValue = src.keyValue;
        }
        protected override void NewRange(int size)
        {
            memoryValue = new List<T>(size);
            Capacity = size;
        }

        protected override void SetRange(int size)
        {
            // Only grows the list, so a size at or below Count changes nothing. Example: Count 3
            // and size 6 append three default(T) values.
            int count = size - memoryValue.Count;
            if (count > 0)
            {
                memoryValue.AddRange(Enumerable.Repeat(default(T), count));
            }
        }

        public bool TryGetValue(int index, out T value)
        {
            // Indexes outside Capacity, including negative ones, are handed to the parent, whose
            // own Capacity decides; with no parent the read fails with default(T).
            if (index < 0 || index >= Capacity)
            {
                if (parentVariable == null) { value = default(T); return false; }
                else { return parentVariable.TryGetValue(index, out value); };
            }
            // A read inside Capacity always succeeds: reading slot 5 of an empty list pads it to
            // six default(T) values and returns default(T).
            if (index >= memoryValue.Count) { SetRange(index + 1); }
            value = memoryValue[index];
            return true;
        }
        public bool TryGetValue(string key, out T value)
        {
            if (!IsValidName(key)) { value = default(T); return false; }
            return _TryGetValue(key, out value);
        }
        protected bool _TryGetValue(string key, out T value)
        {
            if (keyValue.TryGetValue(key, out value)) { return true; }
            else if (parentVariable != null) { return parentVariable._TryGetValue(key, out value); }
            return false;
        }
        public bool SetValue(int index, T value)
        {
            if (index < 0 || index >= Capacity) { return false; }
            if (index >= memoryValue.Count) { SetRange(index + 1); }
            if (ValueLogs != null) { ValueLogs.AddLast(new ValueLog<T>(index, memoryValue[index], value)); }
            memoryValue[index] = value;
            return true;
        }
        public bool SetValue(string key, T value, bool isLocalCreate = false)
        {
            if (!IsValidName(key)) { return false; }
            T value1;
            // isLocalCreate skips the search for an existing entry, so the key is set here even
            // when an ancestor already holds it, which hides that entry for reads through this
            // table.
            if (!isLocalCreate)
            {
                if (ValueLogs != null)
                {
                    // With logging on, the write lands in whichever table holds the key and is
                    // logged here as ParentValue, together with the old value found there.
                    if (SetParentValueForLog(key, value, out T oldValue))
                    {
                        ValueLogs.AddLast(new ValueLog<T>(key, oldValue, value, true));
                        return true;
                    }
                }
                else { if (SetParentValue(key, value)) { return true; } }
            }
            if (ValueLogs != null)
            {
                // A key that already existed here logs its old value for restoring; a new key logs
                // DisableOldValue so that undo removes it.
                if (keyValue.TryGetValue(key, out value1)) { ValueLogs.AddLast(new ValueLog<T>(key, value1, value)); }
                else { ValueLogs.AddLast(new ValueLog<T>(key, value)); }
            }
            keyValue[key] = value;
            return true;
        }
        protected bool SetParentValue(string key, T value)
        {
            // Example: if both the root and this table hold "x", the root's entry changes and this
            // one stays, so reads here still see the local value.
            if (parentVariable != null) { if (parentVariable.SetParentValue(key, value)) { return true; } }
            if (KeyValue.ContainsKey(key)) { SetValue(key, value, true); return true; }
            return false;
        }

        protected bool SetParentValueForLog(string key, T value, out T oldValue)
        {
            if (parentVariable != null) { if (parentVariable.SetParentValueForLog(key, value, out oldValue)) { return true; } }
            if (KeyValue.TryGetValue(key, out oldValue)) { keyValue[key] = value; return true; }
            return false;
        }

        protected bool SetParentValueWithoutLog(string key, T value)
        {
            // Writes straight to the dictionary so that replay and undo add no entries to the log
            // being walked.
            if (parentVariable != null) { if (parentVariable.SetParentValueWithoutLog(key, value)) { return true; } }
            if (KeyValue.ContainsKey(key)) { keyValue[key] = value; return true; }
            return false;
        }

        public bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name)) { return false; }
            // Example: "a_1" and "_x" pass, while "1a" fails on its leading digit and "a-b" fails
            // on the hyphen.
            foreach (char c in name) { if (c != '_' && c != '\\' && !char.IsLetterOrDigit(c)) { return false; } }
            if (char.IsDigit(name[0])) { return false; }
            return true;
        }

        public void EnableLog()
        {
            ValueLogs = new LinkedList<ValueLog<T>>();
        }
        public void DisableLog()
        {
            ValueLogs = null;
        }
        public override void ClearLog()
        {
            if (ValueLogs != null) { ValueLogs.Clear(); }
        }
        public void SetAfterLogValue()
        {
            if (ValueLogs == null) { return; }
            // Replays forward using each NewValue; the log is kept afterwards, so ClearLog is
            // needed to drop it.
            for (var nodes = ValueLogs.First; nodes != null; nodes = nodes.Next)
            {
                var log = nodes.Value;
                if (log.Key == null) { memoryValue[log.Index] = log.NewValue; continue; }
                switch (log.SetType)
                {
                    case ValueLog<T>.KeyValueSetType.ParentValue: SetParentValueWithoutLog(log.Key, log.NewValue); break;
                    default: keyValue[log.Key] = log.NewValue; break;
                }
            }
        }
        public void SetBeforeLogValue()
        {
            if (ValueLogs == null) { return; }
            // Walks backward so that repeated writes to one slot end at the earliest old value:
            // slot 3 set from 1 to 5 to 7 is undone from 7 to 5, then from 5 to 1.
            for (LinkedListNode<ValueLog<T>> nodes = ValueLogs.Last; nodes != null; nodes = nodes.Previous)
            {
                var log = nodes.Value;
                if (log.Key == null) { memoryValue[log.Index] = log.OldValue; continue; }
                switch (log.SetType)
                {
                    case ValueLog<T>.KeyValueSetType.ParentValue: SetParentValueWithoutLog(log.Key, log.OldValue); break;
                    case ValueLog<T>.KeyValueSetType.EnableOldValue: keyValue[log.Key] = log.OldValue; break;
                    case ValueLog<T>.KeyValueSetType.DisableOldValue: keyValue.Remove(log.Key); break;
                }
            }
        }
        #endregion
    }
}
