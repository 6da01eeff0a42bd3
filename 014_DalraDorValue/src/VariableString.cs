/*
 * Reads and writes a string slot of a Variable<string> by name or by number, converting ints and
 * floats to and from text. As with VariableInt, a name takes precedence over a number.
 */
using System;

namespace DalraDor.Value
{
    public class VariableString : VariableBase
    {
        #region StrVariable
        Variable<string> strVariable;
        #endregion

        public VariableString(ValueData valueData, Variable<string> variable, int index) : base()
        {

            Type = ValueType.VariableString;
            ValueData = valueData;
            strVariable = variable;
            VariableIndex = index;
            IsString = true;
        }
        /// <summary>
        /// As with VariableInt, named references report Type VariableString, the same as numbered ones.
        /// </summary>
        public VariableString(ValueData valueData, Variable<string> variable, string key) : base()
        {
            Type = ValueType.VariableString;
            ValueData = valueData;
            strVariable = variable;
            VariableKey = key;
            IsString = true;
        }
        public override bool GetString(out string value)
        {
            // Success does not mean a non-null value: an unset numbered slot within capacity reads
            // as null and returns true, and any failure also leaves null.
            value = null;
            if (VariableKey != null)
            { if (strVariable.TryGetValue(VariableKey, out value)) { return true; } else { return false; } }
            else if (VariableIndex >= 0)
            { if (strVariable.TryGetValue(VariableIndex, out value)) { return true; } else { return false; } }
            else { return false; }
        }
        public override bool GetInt(out int value)
        {
            // A null or non-numeric string fails with 0, because int.TryParse rejects both.
            if (GetString(out string temp)) { return int.TryParse(temp, out value); }
            value = 0;
            return false;
        }
        public override bool GetFloat(out float value)
        {
            if (GetString(out string temp)) { return float.TryParse(temp, out value); }
            value = 0;
            return false;
        }
        public override bool SetString(string value)
        {
            // Named writes update an existing entry in this table or its parents, or else create
            // one here; numbered writes fail outside this table's capacity.
            if (VariableKey != null)
            { if (strVariable.SetValue(VariableKey, value)) { return true; } else { return false; } }
            else if (VariableIndex >= 0)
            { if (strVariable.SetValue(VariableIndex, value)) { return true; } else { return false; } }
            else { return false; }
        }
        public override bool SetInt(int value)
        {
            return SetString(value.ToString());
        }
        public override bool SetFloat(float value)
        {
            // Stores the text from float.ToString, so the format follows the current culture.
            return SetString(value.ToString());
        }
        public override string ToString()
        {
            if (VariableKey != null) { return "$" + VariableKey; }
            else if (VariableIndex >= 0) { return string.Format("${0}", VariableIndex); }
            return "$???";
        }
    }
}
