/*
 * Holds a mutable float that can be negated in place and set from an int or a float; SetString and
 * GetBool are not overridden, so they fail.
 */
using System;

namespace DalraDor.Value
{
    public class ValueFloat : ValueNumber
    {
        private float Value;

        public ValueFloat(float value)
        {
            Type = ValueType.Float;
            Value = value; IsFloat = true;
        }
        public override void Negative()
        {
            Value = -Value;
        }
        public override bool SetInt(int value)
        {
            // Large ints round when stored, e.g. 16777217 becomes 16777216.
            Value = value;
            return true;
        }
        public override bool SetFloat(float value)
        {
            Value = value;
            return true;
        }
        public override bool GetInt(out int value)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            value = (int)Value;
            return true;
        }
        public override bool GetFloat(out float value)
        {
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
