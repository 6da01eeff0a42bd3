/*
 * Evaluates the prefix operators ++, --, unary + and -, logical ! and bitwise ~ on the single
 * value at the top of the stack. Operate pops it and dispatches on the type field: ++ and -- go to
 * OperateVariable, the signs to OperatorSign, ! to OperatorNot and ~ to OperatorReverse, each
 * returning a new value or null. A non-null result is pushed. Null makes Operate return false, and
 * Error matches no case, so it fails without an error message.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    /// <summary>
    /// 演算子。
    /// </summary>
    public class OperatorPrefix : OperatorBase
    {
        /// <summary>
        /// 演算タイプ。
        /// </summary>
        private Type type;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="_type">演算タイプ</param>
        public OperatorPrefix(Type _type)
        {
            type = _type;
            // All kinds share the Prefix priority.
            Priority = Priority.Prefix;
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            ValueData = valueData;

            // The single operand is the right one, since a prefix operator comes before it.
            var right = enumerator.Pop();

            if (right == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            ValueBase newValue = null;
            
            switch (type)
            {
                case Type.Increment:
                case Type.Decrement:
                    newValue = OperateVariable(right);
                    break;

                case Type.SignPlus:
                case Type.SignMinus:
                    newValue = OperatorSign(right);
                    break;

                case Type.Not:
                    newValue = OperatorNot(right);
                    break;

                case Type.Reverse:
                    newValue = OperatorReverse(right);
                    break;
            }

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

            // Count is checked because Stack<T>.Pop throws on an empty stack.
            var right = enumerator.Count > 0 ? enumerator.Pop() : null;

            if (right == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            ValueBase newValue = null;

            switch (type)
            {
                case Type.Increment:
                case Type.Decrement:
                    newValue = OperateVariable(right);
                    break;

                case Type.SignPlus:
                case Type.SignMinus:
                    newValue = OperatorSign(right);
                    break;

                case Type.Not:
                    newValue = OperatorNot(right);
                    break;

                case Type.Reverse:
                    newValue = OperatorReverse(right);
                    break;
            }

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
        /// <param name="value">右項の値</param>
        /// <returns>成功時は計算結果、失敗時はnull</returns>
        public ValueBase OperateVariable(ValueBase value)
        {
            // Only ++ and -- require a VariableInt; when the method is called directly with
            // another kind, any value whose GetInt succeeds is accepted.
            if (type == Type.Increment || type == Type.Decrement)
            {
                if (value.Type != ValueType.VariableInt)
                {
                    AddError("右項をint値として扱えません");
                    return null;
                }
            }

            if (!value.GetInt(out var a))
            {
                return null;
            }

            // ++ and -- store the changed value and also return it, so with the variable at 5, ++
            // stores and returns 6. In this method Not applies bitwise ~ to the int, and the sign
            // kinds work on ints only.
            switch (type)
            {
                case Type.Increment:
                    a++;
                    value.SetInt(a);
                    break;

                case Type.Decrement:
                    a--;
                    value.SetInt(a);
                    break;

                case Type.SignPlus:
                    break;

                case Type.SignMinus:
                    a = -a;
                    break;

                case Type.Not:
                    a = ~a;
                    break;
            }

            return new ValueInt(a);
        }

        private ValueBase OperatorSign(ValueBase value)
        {
            // String operands are parsed first, so a string holding 2.5 becomes a ValueFloat and
            // minus gives -2.5.
            if (value.IsString)
            {
                value = Parse(value);

                if (value == null)
                {
                    AddError("右項を数値に変換できません");
                    return null;
                }
            }

            if (!value.IsNumber)
            {
                AddError("右項を数値として扱えません");
                return null;
            }

            // The sign is applied by multiplying by 1 or -1, so a float stays a float and an int
            // stays an int.
            var sign = (type == Type.SignPlus) ? 1 : -1;

            if (value.IsFloat)
            {
                if (value.GetFloat(out var a))
                {
                    return new ValueFloat(a * sign);
                }
            }

            else
            {
                if (value.GetInt(out var a))
                {
                    return new ValueInt(a * sign);
                }
            }

            return null;
        }

        private ValueBase OperatorNot(ValueBase value)
        {
            // Logical not needs a bool value; unlike the sign path, strings are not parsed here.
            if (!value.IsBool)
            {
                AddError("右項をbool値として扱えません");
                return null;
            }

            if (value.GetBool(out var a))
            {
                return new ValueBool(!a);
            }

            return null;
        }

        private ValueBase OperatorReverse(ValueBase value)
        {
            if (!value.IsInt)
            {
                AddError("右項をint値として扱えません");
                return null;
            }

            // Bitwise complement of the int: ~5 gives -6.
            if (value.GetInt(out var a))
            {
                return new ValueInt(~a);
            }

            return null;
        }

        public override string ToString()
        {
            switch (type)
            {
                case Type.Increment: return "(++";
                case Type.Decrement: return "(--";
                case Type.SignPlus: return "(+";
                case Type.SignMinus: return "(-";
                case Type.Not: return "!";
                case Type.Reverse: return "~";
            }

            return base.ToString();
        }

        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// (++。
            /// </summary>
            Increment,

            /// <summary>
            /// (--。
            /// </summary>
            Decrement,

            /// <summary>
            /// (+。
            /// </summary>
            SignPlus,

            /// <summary>
            /// (-。
            /// </summary>
            SignMinus,

            /// <summary>
            /// !。
            /// </summary>
            Not,

            /// <summary>
            /// ~。
            /// </summary>
            Reverse,

            /// <summary>
            /// エラー。
            /// </summary>
            Error
        }
    }
}
