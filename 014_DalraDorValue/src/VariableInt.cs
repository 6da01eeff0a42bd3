/*
 * Reads and writes an int slot of a Variable<int>, addressed by name or by number, with
 * conversions to and from float and string. A name takes precedence over a number. Named reads and
 * writes reach the parent chain, numbered reads reach it only for indexes outside this table's
 * capacity, and numbered writes never do.
 */
using System;

namespace DalraDor.Value
{
    public class VariableInt : VariableBase
    {
        #region IntVariable
        Variable<int> intVariable;
        #endregion

        public VariableInt(ValueData valueData, Variable<int> variable, int index) : base()
        {
            Type = ValueType.VariableInt;
            ValueData = valueData;
            intVariable = variable;
            VariableIndex = index;
            IsInt = true;
        }
        /// <summary>
        /// Named references report Type VariableInt, the same as numbered ones.
        /// </summary>
        public VariableInt(ValueData valueData, Variable<int> variable, string key) : base()
        {
            Type = ValueType.VariableInt;
            ValueData = valueData;
            intVariable = variable;
            VariableKey = key;
            IsInt = true;
        }
        public override bool GetInt(out int value)
        {
            // Fails with 0 when neither address is set or the lookup fails, e.g. for an invalid
            // name or an index beyond every capacity in the chain.
            value = 0;
            if (VariableKey != null)
            { if (intVariable.TryGetValue(VariableKey, out value)) { return true; } }
            else if (VariableIndex >= 0)
            { if (intVariable.TryGetValue(VariableIndex, out value)) { return true; } }
            return false;
        }
        public override bool GetFloat(out float value)
        {
            if (GetInt(out int temp)) { value = temp; return true; }
            value = 0;
            return false;
        }
        public override bool GetString(out string value)
        {
            if (GetInt(out int temp)) { value = temp.ToString(); return true; }
            value = null;
            return false;
        }
        public override bool SetInt(int value)
        {
            if (VariableKey != null)
            { if (intVariable.SetValue(VariableKey, value)) { return true; } }
            if (VariableIndex >= 0)
            { if (intVariable.SetValue(VariableIndex, value)) { return true; } }
            return false;
        }
        public override bool SetFloat(float value)
        {
            // Truncates toward zero, so 3.9 stores 3 and -3.9 stores -3.
            return SetInt((int)value);
        }
        public override bool SetString(string value)
        {
            // Parses as a float and then truncates, so "12.7" stores 12, while "abc" writes
            // nothing and returns false; the parse follows the current culture.
            if (float.TryParse(value, out float temp))
            {
                return SetInt((int)temp);
            }
            return false;
        }

        public override string ToString()
        {
            if (VariableKey != null) { return "#" + VariableKey; }
            else if (VariableIndex >= 0) { return string.Format("#{0}", VariableIndex); }
            return "#???";
        }
    }
}
