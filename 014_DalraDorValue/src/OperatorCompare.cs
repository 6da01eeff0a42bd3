/*
 * Evaluates the comparisons < <= > >= == != on two stack operands and pushes a ValueBool. The
 * constructor puts the four ordering comparisons in one priority group and == and != in another.
 * The value overload parses string operands into numbers and requires both to be numbers. It
 * compares them as floats when either is a float and as ints otherwise, through one of two private
 * overloads chosen by the type field. Any failure pushes no result and makes Operate return false.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    /// <summary>
    /// 比較演算。
    /// </summary>
    public class OperatorCompare : OperatorBase
    {
        /// <summary>
        /// 演算タイプ。
        /// </summary>
        private Type type;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="_type">演算タイプ</param>
        public OperatorCompare(Type _type)
        {
            type = _type;

            // Every enum member is listed, so each instance gets one of the two priorities.
            switch (type)
            {
                case Type.Less:
                case Type.LessEqual:
                case Type.Greater:
                case Type.GreaterEqual:
                    Priority = Priority.LnequalitySign;
                    break;

                case Type.Equal:
                case Type.NotEqual:
                    Priority = Priority.EqualitySign;
                    break;
            }
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            // Kept on the instance for the error reporting below.
            ValueData = valueData;

            // Right is on top of the stack and comes off first; a null left is reported as too few
            // operands.
            var right = enumerator.Pop();
            var left = enumerator.Pop();

            if (left == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            var newValue = Operate(left, right);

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

            var right = enumerator.Pop();
            var left = enumerator.Count > 0 ? enumerator.Pop() : null;

            if (left == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            var newValue = Operate(left, right);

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
        /// <param name="left">左項の値</param>
        /// <param name="right">右項の値</param>
        /// <returns>成功時は計算結果、失敗時はnull</returns>
        public ValueBase Operate(ValueBase left, ValueBase right)
        {
            // Parse yields a ValueInt or a ValueFloat, so a string operand holding 3 compares as
            // the int 3.
            if (left.IsString)
            {
                left = Parse(left);

                if (left == null)
                {
                    AddError("左項を数値に変換できません");
                    return null;
                }
            }

            if (right.IsString)
            {
                right = Parse(right);

                if (right == null)
                {
                    AddError("右項を数値に変換できません");
                    return null;
                }
            }

            if (!left.IsNumber)
            {
                AddError("左項を数値として扱えません");
                return null;
            }

            if (!right.IsNumber)
            {
                AddError("右項を数値として扱えません");
                return null;
            }

            try
            {
                // Mixed operands are promoted: comparing the int 1 with the float 1.5 takes the
                // float path, converts 1 to 1.0 and gives true for <.
                var isFloat = left.IsFloat || right.IsFloat;

                if (isFloat)
                {
                    // If either conversion fails, no error is reported and null is returned below.
                    if (left.GetFloat(out float a) && right.GetFloat(out float b))
                    {
                        return new ValueBool(Operate(a, b));
                    }
                }

                else
                {
                    if (left.GetInt(out int a) && right.GetInt(out int b))
                    {
                        return new ValueBool(Operate(a, b));
                    }
                }
            }

            catch
            {
                AddError("演算エラーが発生しました");
            }

            return null;
        }

        /// <summary>
        /// 演算を行う。
        /// </summary>
        /// <param name="a">左項の値</param>
        /// <param name="b">右項の値</param>
        /// <returns>計算結果</returns>
        private bool Operate(int a, int b)
        {
            switch (type)
            {
                case Type.Less: return a < b;
                case Type.LessEqual: return a <= b;
                case Type.Greater: return a > b;
                case Type.GreaterEqual: return a >= b;
                case Type.Equal: return a == b;
                case Type.NotEqual: return a != b;
            }

            return false;
        }

        /// <summary>
        /// 演算を行う。
        /// </summary>
        /// <param name="a">左項の値</param>
        /// <param name="b">右項の値</param>
        /// <returns>計算結果</returns>
        private bool Operate(float a, float b)
        {
            switch (type)
            {
                case Type.Less: return a < b;
                case Type.LessEqual: return a <= b;
                case Type.Greater: return a > b;
                case Type.GreaterEqual: return a >= b;
                // float.Equals treats NaN as equal to NaN, unlike ==, and still treats 0 and -0 as
                // equal; so a NaN compared with NaN gives true for == and false for != here.
                case Type.Equal: return a.Equals(b);
                case Type.NotEqual: return !a.Equals(b);
            }

            return false;
        }

        public override string ToString()
        {
            switch (type)
            {
                case Type.Less: return "<";
                case Type.LessEqual: return "<=";
                case Type.Greater: return ">";
                case Type.GreaterEqual: return ">=";
                case Type.Equal: return "==";
                case Type.NotEqual: return "!=";
            }

            return base.ToString();
        }

        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// ＜。
            /// </summary>
            Less,

            /// <summary>
            /// ＜＝。
            /// </summary>
            LessEqual,

            /// <summary>
            /// ＞。
            /// </summary>
            Greater,

            /// <summary>
            /// ＞＝。
            /// </summary>
            GreaterEqual,

            /// <summary>
            /// ＝＝。
            /// </summary>
            Equal,

            /// <summary>
            /// ！＝。
            /// </summary>
            NotEqual
        }
    }
}
