using ProtoBuf;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Value
{
    /// <summary>
    /// Flat save layout; the field numbers are the file format, so renumbering breaks existing
    /// saves.
    /// </summary>
    [ProtoContract]
    public class VariableSave
    {
        [ProtoMember(1)]
        public int IntListCapacity;
        [ProtoMember(2)]
        public List<int> IntMemoryValue;
        [ProtoMember(3)]
        public Dictionary<string, int> IntKeyValue;
        [ProtoMember(4)]
        public int StrListCapacity;
        [ProtoMember(5)]
        public List<string> StrMemoryValue;
        [ProtoMember(6)]
        public Dictionary<string, string> StrKeyValue;

        /// <summary>
        /// Stores references, not copies, so the table must not change while it is being written.
        /// The string list is the exception: protobuf-net refuses null elements, and unset slots
        /// are null, so it is copied with null as "".
        /// </summary>
        public void CopyFromVariableSet(VariableSet variableSet)
        {
            IntListCapacity = variableSet.IntVariable.Capacity;
            IntMemoryValue = variableSet.IntVariable.memoryValue;
            IntKeyValue = variableSet.IntVariable.keyValue;
            StrListCapacity = variableSet.StrVariable.Capacity;
            StrMemoryValue = variableSet.StrVariable.memoryValue.Select(s => s ?? "").ToList();
            StrKeyValue = variableSet.StrVariable.keyValue;
        }

        /// <summary>
        /// Missing fields become empty collections, since protobuf gives null for an empty list or
        /// map. The capacity is taken as saved, without the SetCapacity range check.
        /// </summary>
        public void CopyToVariableSet(VariableSet variableSet)
        {
            if (IntMemoryValue == null) { IntMemoryValue = new List<int>(); }
            if (IntKeyValue == null) { IntKeyValue = new Dictionary<string, int>(); }
            if (StrMemoryValue == null) { StrMemoryValue = new List<string>(); }
            if (StrKeyValue == null) { StrKeyValue = new Dictionary<string, string>(); }
            variableSet.IntVariable.Capacity = IntListCapacity;
            variableSet.IntVariable.memoryValue = IntMemoryValue;
            variableSet.IntVariable.keyValue = IntKeyValue;
            variableSet.StrVariable.Capacity = StrListCapacity;
            variableSet.StrVariable.memoryValue = StrMemoryValue;
            variableSet.StrVariable.keyValue = StrKeyValue;
        }
    }
}
