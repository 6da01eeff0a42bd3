/*
 * Evaluates postfix ++ and -- on a single int variable from the stack. Operate pops one value.
 * OperateVariable stores the incremented or decremented value back into the variable and returns a
 * new ValueInt holding the old value, which Operate pushes.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    /// <summary>
    /// 演算子。
    /// </summary>
    public class OperatorPostfix : OperatorBase
    {
        /// <summary>
        /// 演算タイプ。
        /// </summary>
        private Type type;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="_type">演算タイプ</param>
        public OperatorPostfix(Type _type)
        {
            type = _type;
            Priority = Priority.Postfix;
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            ValueData = valueData;

            // Only one operand is popped; a null value is reported as too few operands.
            var left = enumerator.Pop();

            if (left == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            var newValue = OperateVariable(left);

            if (newValue == null)
            {
                return false;
            }

            enumerator.Push(newValue);
            return true;
        }

        public override bool Operate(ValueData valueData, Stack<ValueBase> enumerator)
        {
            ValueData = valueData;

            var left = enumerator.Count > 0 ? enumerator.Pop() : null;

            if (left == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            var newValue = OperateVariable(left);

            if (newValue == null)
            {
                return false;
            }

            enumerator.Push(newValue);
            return true;
        }

        /// <summary>
        /// 演算を行う。
        /// </summary>
        /// <param name="value">左項の値</param>
        /// <returns>成功時は計算結果、失敗時はnull</returns>
        public ValueBase OperateVariable(ValueBase value)
        {
            // Only a value whose Type is exactly ValueType.VariableInt is accepted; a plain int or
            // a string variable is rejected.
            if (value.Type != ValueType.VariableInt)
            {
                AddError("左項をint値として扱えません");
                return null;
            }

            if (!value.GetInt(out int a))
            {
                return null;
            }

            // Example: with the variable at 5, ++ stores 6 but the pushed result is 5; the result
            // of SetInt is not checked.
            switch (type)
            {
                case Type.Increment:
                    value.SetInt(a + 1);
                    break;

                case Type.Decrement:
                    value.SetInt(a - 1);
                    break;
            }

            return new ValueInt(a);
        }

        public override string ToString()
        {
            switch (type)
            {
                case Type.Increment: return "++)";
                case Type.Decrement: return "--)";
            }

            return base.ToString();
        }

        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// ++)。
            /// </summary>
            Increment,

            /// <summary>
            /// --)。
            /// </summary>
            Decrement,
        }
    }
}
