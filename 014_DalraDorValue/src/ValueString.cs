/*
 * Holds a fixed string. GetInt and GetFloat parse it with TryParse, so "12" reads as 12 from both,
 * while "abc" fails with 0. No setters are overridden, and a null value prints as "null".
 */
using System;

namespace DalraDor.Value
{
    public class ValueString : ValueBase
    {
        private string Value;

        public ValueString(string value)
        {
            Type = ValueType.String;
            Value = value; IsString = true;
        }
        public override bool GetString(out string value)
        {
            value = Value;
            return true;
        }
        public override bool GetInt(out int value)
        {
            return int.TryParse(Value, out value);
        }
        public override bool GetFloat(out float value)
        {
            return float.TryParse(Value, out value);
        }
        public override string ToString()
        {
            return Value ?? "null";
        }
    }
}
