/*
 * Pairs an int table and a string table so they are linked to parents, logged, replayed and undone
 * together. It saves and loads both through a VariableSave wrapper, tagged with the signature from
 * GetSignature. Each log and parent method fans out to the two tables, int first and then string.
 */
using ProtoBuf;
using System.IO;
using DalraDor.File;

namespace DalraDor.Value
{
    [ProtoContract]
    public class VariableSet : ISaveCustom, ISaveSignature
    {
        #region IntVariable
        [ProtoIgnore]
        public Variable<int> IntVariable { get { return intVariable; } set { intVariable = value; } }
        [ProtoMember(1)]
        public Variable<int> intVariable = null;
        #endregion

        #region StrVariable
        [ProtoIgnore]
        public Variable<string> StrVariable { get { return strVariable; } set { strVariable = value; } }
        [ProtoMember(2)]
        public Variable<string> strVariable = null;
        #endregion
        public VariableSet()
        {
            // Both tables start with Variable.DefaultCapacity, which is 1024 slots.
            intVariable = new Variable<int>(Variable.DefaultCapacity);
            strVariable = new Variable<string>(Variable.DefaultCapacity);
        }
        public VariableSet(int intCapacity, int strCapacity)
        {
            intVariable = new Variable<int>(intCapacity);
            strVariable = new Variable<string>(strCapacity);
        }
        public VariableSet(Variable<int> intVar, Variable<string> strVar)
        {
            intVariable = intVar;
            strVariable = strVar;
        }
        public void CopyValue(VariableSet src)
        {
            // Shares src's lists and dictionaries rather than copying them, so later writes
            // through either set change both.
            intVariable.CopyValue(src.intVariable);
            StrVariable.CopyValue(src.strVariable);
        }
        public void SetParent(VariableSet parentVariableSet)
        {
            if (parentVariableSet != null)
            {
                intVariable.ParentVariable = parentVariableSet.intVariable;
                strVariable.ParentVariable = parentVariableSet.strVariable;
            }
            else
            {
                intVariable.ParentVariable = null;
                strVariable.ParentVariable = null;
            }
        }

        /// <summary>
        /// Starts empty logs on both tables and discards any earlier entries.
        /// </summary>
        public void EnableLog()
        {
            intVariable.EnableLog();
            strVariable.EnableLog();
        }
        public void DisableLog()
        {
            intVariable.DisableLog();
            strVariable.DisableLog();
        }
        public void ClearLog()
        {
            intVariable.ClearLog();
            strVariable.ClearLog();
        }
        public void SetAfterLogValue()
        {
            intVariable.SetAfterLogValue();
            strVariable.SetAfterLogValue();
        }
        public void SetBeforeLogValue()
        {
            intVariable.SetBeforeLogValue();
            strVariable.SetBeforeLogValue();
        }

        public string GetSignature()
        {
            return "scst";
        }

        public bool Deserialize(MemoryStream stream)
        {
            try
            {
                // This set's tables are replaced only after the whole stream has deserialized, and
                // missing collections become empty; any exception returns false.
                var wrapper = Serializer.Deserialize<VariableSave>(stream);
                wrapper.CopyToVariableSet(this);
            }
            catch { return false; }
            return true;
        }

        public bool Serialize(MemoryStream stream)
        {
            try
            {
                // VariableSave copies the string list with null slots as empty strings, so unset
                // string slots load back as "" rather than null.
                var wrapper = new VariableSave();
                wrapper.CopyFromVariableSet(this);
                Serializer.Serialize(stream, wrapper);
            }
            catch { return false; }
            return true;
        }
    }
}
