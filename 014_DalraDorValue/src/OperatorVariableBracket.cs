/*
 * Turns an array-style variable access into a variable object. Operate pops one value, the
 * subscript, and pushes a VariableInt or VariableString bound to the stored target variable. A
 * string subscript must pass CheckVariableName and is used as a name, while any other value is
 * read with GetInt and used as an index. VariableType decides which class is built and must match
 * the generic type of targetVariable.
 */
using System;
using System.Text;

namespace DalraDor.Value
{
    /// <summary>
    /// 変数を配列にするためのOperator
    /// </summary>
    public class OperatorVariableBracket : OperatorBase
    {
        public VariableType VariableType
        {
            get;
            protected set;
        }
        public Variable targetVariable
        {
            get;
            private set;
        }
        public OperatorVariableBracket(VariableType variableType, Variable variable)
        {
            Priority = Priority.Variable;//優先度を元に戻す
            this.VariableType = variableType;
            targetVariable = variable;
            BracketChar = '[';///括弧の種類を配列と同じに

        }
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            ValueData = valueData;
            ValueBase pop = enumerator.Pop();
            if (pop == null)
            {
                AddError("演算する値が足りません");
                return false;
            }
            if (!pop.IsValue)
            {
                AddError("不正な変数です");
                return false;
            }
            VariableBase newVariableBase = null;
            if (pop.IsString)
            {
                string str;
                if (!pop.GetString(out str))
                {
                    return false;
                }
                if (!CheckVariableName(str))
                {
                    AddError("文字列が変数名として不正です");
                    return false;
                }

                // A VariableType other than Int or String builds nothing and ends in the
                // invalid-variable error below.
                switch (VariableType)
                {
                    case VariableType.Int:
                        // The cast through object throws InvalidCastException unless
                        // targetVariable really is a Variable<int>; the String case likewise needs
                        // a Variable<string>.
                        newVariableBase = new VariableInt(valueData, (Variable<int>)(object)targetVariable, str);
                        break;
                    case VariableType.String:
                        newVariableBase = new VariableString(valueData, (Variable<string>)(object)targetVariable, str);
                        break;
                }
            }
            else
            {
                // A non-string whose GetInt fails leaves newVariableBase null and is reported as
                // an invalid variable.
                int index;
                if (pop.GetInt(out index))
                {
                    switch (VariableType)
                    {
                        case VariableType.Int:
                            newVariableBase = new VariableInt(valueData, (Variable<int>)(object)targetVariable, index);
                            break;
                        case VariableType.String:
                            newVariableBase = new VariableString(valueData, (Variable<string>)(object)targetVariable, index);
                            break;
                    }
                }
            }
            if (newVariableBase == null)
            {
                AddError("不正な変数です");
                return false;
            }
            enumerator.Push(newVariableBase);
            return true;
        }

        /// <summary>
        /// Shows "#[" for int access and "$[" for string access.
        /// </summary>
        public override string ToString()
        {
            switch (VariableType)
            {
                case VariableType.Int:
                    return "#[";
                case VariableType.String:
                    return "$[";
            }
            return base.ToString();
        }

    }
}
