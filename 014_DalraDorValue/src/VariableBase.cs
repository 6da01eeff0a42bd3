/*
 * References one slot of a variable table, either by number or by name. SetVariableIndex and
 * SetVariableKey each clear the other, so after either call only one addressing mode is set.
 */
using System;

namespace DalraDor.Value
{
    public enum VariableType { Int, String }

    public class VariableBase : ValueBase
    {
        public bool IsIndex
        {
            get { return VariableIndex != -1; }
        }
        public bool IsKey
        {
            get { return VariableKey != null; }
        }
        protected int VariableIndex = -1;
        protected string VariableKey = null;

        public VariableBase() : base()
        {
            IsVariable = true;
        }
        public override bool SetVariableIndex(int index)
        {
            VariableIndex = index; VariableKey = null;
            return true;
        }
        public override bool SetVariableKey(string key)
        {
            VariableKey = key; VariableIndex = -1;
            return true;
        }
    }
}
