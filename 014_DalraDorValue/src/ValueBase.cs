/*
 * Defines the operator priority and value-kind enums and the base class for values on the shared
 * stack. ValueBase sets Type to Error and marks itself as a value. Subclasses set Type and the Is*
 * flags in their constructors and override only the getters and setters they support. Every
 * default here returns false, so callers must check the result before using an out value.
 */
using System;

namespace DalraDor.Value
{
    /// <summary>
    /// Members count up from Variable = 0 to Assignment = 16 in declaration order, with Unknown =
    /// -1, so any numeric comparison of priorities depends on this order.
    /// </summary>
    public enum Priority
    {
        Unknown = -1, Variable, Bracket, Postfix, Prefix,
        Cast, Multiplicative, Addition, Shift, LnequalitySign, EqualitySign,
        BinaryAnd, BinaryXor, BinarySum, LogicalAnd, LogicalSum, Conditional,
        Assignment
    };

    public enum ValueType { Bool, Int, Float, String, VariableInt, VariableString, Error };

    public class ValueBase : StackBase
    {
        public ValueType Type { get; protected set; }
        public bool IsBool { get; protected set; }
        public bool IsInt { get; protected set; }
        public bool IsFloat { get; protected set; }
        public bool IsString { get; protected set; }
        public bool IsVariable { get; protected set; }
        public bool IsNumber
        {
            get { return IsInt || IsFloat; }
        }

        public ValueBase() : base()
        {
            Type = ValueType.Error;
            IsValue = true;
        }
        public virtual bool SetBool(bool value) { return false; }
        public virtual bool SetInt(int value) { return false; }
        public virtual bool SetFloat(float value) { return false; }
        public virtual bool SetString(string value) { return false; }
        public virtual bool GetBool(out bool value) { value = false; return false; }
        public virtual bool GetInt(out int value) { value = 0; return false; }
        public virtual bool GetFloat(out float value) { value = 0; return false; }
        public virtual bool GetString(out string value) { value = ""; return false; }
        public virtual bool SetVariableIndex(int index) { return false; }
        public virtual bool SetVariableKey(string key) { return false; }
    }
}
