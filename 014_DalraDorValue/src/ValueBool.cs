/*
 * Holds a fixed bool. Only GetBool and GetString succeed, giving bool.ToString's "True" or
 * "False"; the numeric getters and all setters fall to ValueBase and return false.
 */
using System;

namespace DalraDor.Value
{
    public class ValueBool : ValueBase
    {
        private bool Value;

        public ValueBool(bool value)
        {
            Type = ValueType.Bool;
            Value = value; IsBool = true;
        }
        public override bool GetBool(out bool value)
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
