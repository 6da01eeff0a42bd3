/*
 * Evaluates the bitwise and shift operators & | ^ << >> on two stack operands. Operate pops right
 * then left, and the value overload turns string operands into numbers through Parse, requires
 * both to be ints, and hands them to the private int overload chosen by the type field. The result
 * is pushed as a new ValueInt. Any failure returns false so nothing is pushed, and every failure
 * except a failed GetInt also reports an error.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    /// <summary>
    /// ビット演算。
    /// </summary>
    public class OperatorBinary : OperatorBase
    {
        /// <summary>
        /// 演算タイプ。
        /// </summary>
        private Type type;

        /// <summary>
        /// 優先度リスト。
        /// </summary>
        private static Priority[] priorities =
        {
            Priority.BinaryAnd,
            Priority.BinarySum,
            Priority.BinaryXor,
            Priority.Shift,
            Priority.Shift
        };

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="_type">演算タイプ</param>
        public OperatorBinary(Type _type)
        {
            type = _type;

            // The table is indexed by the enum value, so its entries must follow the order And,
            // Or, Xor, LeftShift, RightShift; both shifts share one priority, and only these five
            // kinds have an entry.
            Priority = priorities[(int)type];
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            ValueData = valueData;

            // The top of the stack is the right operand; a null left is reported as too few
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

            // Count is checked before each Pop because Stack<T>.Pop throws on an empty stack.
            var right = enumerator.Count > 0 ? enumerator.Pop() : null;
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
            // A string operand is parsed first; a string holding 1.5 becomes a ValueFloat and is
            // then rejected by the IsInt test below.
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

            if (!left.IsInt)
            {
                AddError("左項をint値として扱えません");
                return null;
            }

            if (!right.IsInt)
            {
                AddError("右項をint値として扱えません");
                return null;
            }

            try
            {
                // If either GetInt fails, the method falls through to return null with no error
                // message.
                if (left.GetInt(out var a) && right.GetInt(out int b))
                {
                    return new ValueInt(Operate(a, b));
                }
            }

            catch
            {
                AddError("演算エラーが発生しました");
            }

            return null;
        }

        private int Operate(int a, int b)
        {
            // C# masks the shift count to its low five bits and >> keeps the sign: 1 << 32 is 1,
            // and -8 >> 1 is -4.
            switch (type)
            {
                case Type.And: return a & b;
                case Type.Or: return a | b;
                case Type.Xor: return a ^ b;
                case Type.LeftShift: return a << b;
                case Type.RightShift: return a >> b;
            }

            // Only Error reaches this line, giving 0.
            return 0;
        }

        public override string ToString()
        {
            switch (type)
            {
                case Type.And: return "&";
                case Type.Or: return "|";
                case Type.Xor: return "^";
                case Type.LeftShift: return "<<";
                case Type.RightShift: return ">>";
            }

            return base.ToString();
        }

        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// &。
            /// </summary>
            And,

            /// <summary>
            /// |。
            /// </summary>
            Or,

            /// <summary>
            /// ^。
            /// </summary>
            Xor,

            /// <summary>
            /// <<。
            /// </summary>
            LeftShift,

            /// <summary>
            /// >>。
            /// </summary>
            RightShift,

            /// <summary>
            /// エラー。
            /// </summary>
            Error
        }
    }
}
