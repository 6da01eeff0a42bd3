/*
 * Performs +, -, *, / and % on values popped from an evaluation stack and pushes the result back.
 * Both stack overloads pop the right operand, then the left. A missing left operand is treated as
 * a unary sign, and + with a string on the left becomes concatenation. Otherwise the value-level
 * Operate parses strings, checks that both operands are numbers and picks float or int arithmetic.
 * Failures add an error message and return false or null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalraDor.Value
{
    /// <summary>
    /// 加減乗除を行うクラス(値演算)
    /// </summary>
    public class OperatorValue : OperatorBase
    {
        public enum Type
        {
            Add,
            Sub,
            Mul,
            Div,
            Mod,
            Error,
        }
        /// <summary>
        /// Indexed by (int)type, so the entries must follow the enum order: Add and Sub get
        /// additive priority, while Mul, Div and Mod get multiplicative priority. Only these five
        /// types have an entry.
        /// </summary>
        private static Priority[] priorities = new Priority[]
        {
            Priority.Addition,
            Priority.Addition,
            Priority.Multiplicative,
            Priority.Multiplicative,
            Priority.Multiplicative
        };
        public Type type
        {
            get;
            private set;
        }
        public OperatorValue(Type _type)
        {
            type = _type;
            Priority = priorities[(int)type];
        }
        /// <summary>
        /// 入力した左右の値を演算する
        /// </summary>
        /// <param name="enumerator">演算結果はスタックに戻す</param>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            // AddError reports through ValueData, so it is set before any check.
            ValueData = valueData;
            // The right operand was pushed last, so it comes off first.
            ValueBase right = enumerator.Pop();
            ValueBase left = enumerator.Pop();
            // With no left operand this is a unary sign: +x pushes x unchanged, and -x negates the
            // ValueNumber in place before pushing it. Other operators, or a non-number, fail
            // without pushing the popped operand back.
            if (left == null)
            {
                ValueNumber vn = right as ValueNumber;
                if (vn != null)
                {
                    switch (type)
                    {
                        case Type.Add:
                            enumerator.Push(right);
                            return true;
                        case Type.Sub:
                            vn.Negative();
                            enumerator.Push(right);
                            return true;
                    }
                }
                AddError("演算する値が足りません");
                return false;
            }

            ValueBase resultValue = null;
            // Only a string on the left triggers concatenation; a string on the right with a
            // number on the left goes to the numeric path, where it is parsed.
            if (type == Type.Add && left.IsString)
            {
                resultValue = AddString(left, right);
                if (resultValue == null)
                {
                    return false;
                }
                enumerator.Push(resultValue);
                return true;
            }
            resultValue = Operate(left, right);
            if (resultValue == null)
            {
                return false;
            }

            enumerator.Push(resultValue);
            return true;

        }
        /// <summary>
        /// 入力した左右の値を演算する
        /// </summary>
        /// <param name="enumerator">演算結果はスタックに戻す</param>
        public override bool Operate(ValueData valueData, System.Collections.Generic.Stack<ValueBase> enumerator)
        {
            ValueData = valueData;
            ValueBase right = enumerator.Pop();
            // Stack<T>.Pop throws when the stack is empty, so Count is checked before taking the
            // left operand.
            ValueBase left = enumerator.Count > 0 ? enumerator.Pop() : null;
            if (left == null)
            {
                ValueNumber vn = right as ValueNumber;
                if (vn != null)
                {
                    switch (type)
                    {
                        case Type.Add:
                            enumerator.Push(right);
                            return true;
                        case Type.Sub:
                            vn.Negative();
                            enumerator.Push(right);
                            return true;
                    }
                }
                AddError("演算する値が足りません");
                return false;
            }

            ValueBase resultValue = null;
            if (type == Type.Add && left.IsString)
            {
                resultValue = AddString(left, right);
                if (resultValue == null)
                {
                    return false;
                }
                enumerator.Push(resultValue);
                return true;
            }

            resultValue = Operate(left, right);
            if (resultValue == null)
            {
                return false;
            }

            enumerator.Push(resultValue);
            return true;
        }
        /// <summary>
        /// 左右の値を演算して結果を返す
        /// </summary>
        public ValueBase Operate(ValueBase left, ValueBase right)
        {
            // Strings go through Parse first; a null result is reported as an operand that cannot
            // be converted.
            if (left.IsString)
            {
                left= Parse(left);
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
                // One float operand makes the whole operation float, e.g. 7 / 2 gives int 3 but 7
                // / 2.0 gives 3.5.
                bool isFloat = left.IsFloat || right.IsFloat;
                if (isFloat)
                {
                    float leftValue, rightValue;
                    if (left.GetFloat(out leftValue) && right.GetFloat(out rightValue))
                    {
                        return new ValueFloat(Operate(leftValue, rightValue));
                    }
                }
                else
                {
                    int leftValue, rightValue;
                    // If GetInt or GetFloat fails, control falls through to return null without
                    // adding an error.
                    if (left.GetInt(out leftValue) && right.GetInt(out rightValue))
                    {
                        return new ValueInt(Operate(leftValue, rightValue));
                    }
                }
            }
            catch
            {
                // Integer division or modulo by zero throws DivideByZeroException and lands here;
                // float division by zero does not throw and gives infinity or NaN.
                AddError("演算エラーが発生しました");
            }
            return null;
        }
        /// <summary>
        /// Float % keeps the sign of the dividend, e.g. 5.5 % 2 is 1.5; the final return 0 is
        /// reached only for Type.Error.
        /// </summary>
        protected float Operate(float a, float b)
        {
            switch (type)
            {
                case Type.Add:
                    return a + b;
                case Type.Sub:
                    return a - b;
                case Type.Mul:
                    return a * b;
                case Type.Div:
                    return a / b;
                case Type.Mod:
                    return a % b;
            }
            return 0;
        }
        /// <summary>
        /// Integer / truncates toward zero and % follows the dividend's sign, e.g. -7 / 2 is -3 and
        /// -7 % 3 is -1. Overflow wraps unless checked arithmetic is enabled.
        /// </summary>
        protected int Operate(int a, int b)
        {
            switch (type)
            {
                case Type.Add:
                    return a + b;
                case Type.Sub:
                    return a - b;
                case Type.Mul:
                    return a * b;
                case Type.Div:
                    return a / b;
                case Type.Mod:
                    return a % b;
            }
            return 0;
        }

        /// <summary>
        /// The right operand is converted first and its failure is reported; a left operand that
        /// fails GetString returns null with no message.
        /// </summary>
        private ValueBase AddString(ValueBase left, ValueBase right)
        {
            string rightStr;
            if (!right.GetString(out rightStr))
            {
                AddError("右項を文字列にできません");
                return null;
            }
            string leftStr;
            if (!left.GetString(out leftStr))
            {
                return null;
            }
            return new ValueString(leftStr + rightStr);
        }

        /// <summary>
        /// Prints the operator symbol, falling back to the base text for Error.
        /// </summary>
        public override string ToString()
        {
            switch (type)
            {
                case Type.Add:
                    return "+";
                case Type.Sub:
                    return "-";
                case Type.Mul:
                    return "*";
                case Type.Div:
                    return "/";
                case Type.Mod:
                    return "%";
                default:
                    return base.ToString();
            }
        }
    }
}
