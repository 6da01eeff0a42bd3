/*
 * Holds a mutable int that can be negated in place and set from an int; SetFloat and SetString are
 * not overridden, so they fail and leave the value unchanged.
 */
using System;

namespace DalraDor.Value
{
    public class ValueInt : ValueNumber
    {
        private int Value;

        public ValueInt(int value)
        {
            Type = ValueType.Int;
            Value = value; IsInt = true;
        }
        public override void Negative()
        {
            Value = -Value;
        }
        public override bool SetInt(int value)
        {
            Value = value;
            return true;
        }
        public override bool GetInt(out int value)
        {
            value = Value;
            return true;
        }
        public override bool GetFloat(out float value)
        {
            // Large values round on conversion, e.g. 16777217 reads back as 16777216.
            value = Value;
            return true;
        }
        public override bool GetString(out string value)
        {
            value = Value.ToString();
            return true;
        }
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
