/*
 * Evaluates logical && and || on two stack operands and pushes a ValueBool. The constructor picks
 * the priority from a table indexed by the type. The value overload parses string operands into
 * numbers, requires both to be bool values, and combines them through the private bool overload.
 * Both operands are already on the stack when this runs, so the right side has already been
 * evaluated and is never skipped.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    /// <summary>
    /// 条件演算。
    /// </summary>
    public class OperatorConditional : OperatorBase
    {
        /// <summary>
        /// 演算タイプ。
        /// </summary>
        private Type type;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="_type">演算タイプ</param>
        public OperatorConditional(Type _type)
        {
            type = _type;

            // The static priorities table below is initialised before any constructor runs; its
            // entries follow the enum order LogicalAnd, LogicalSum, and Error has no entry.
            Priority = priorities[(int)type];
        }

        /// <summary>
        /// 優先度リスト。
        /// </summary>
        private static Priority[] priorities =
        {
            Priority.LogicalAnd,
            Priority.LogicalSum
        };

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            ValueData = valueData;

            // Right is on top and comes off first; a null left is reported as too few operands.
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
            // A string is turned into an int or float before the IsBool test, so it passes only if
            // the parsed number reports IsBool.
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

            if (!left.IsBool)
            {
                AddError("左項をbool値として扱えません");
                return null;
            }

            if (!right.IsBool)
            {
                AddError("右項をbool値として扱えません");
                return null;
            }

            try
            {
                // A failed GetBool falls through to return null with no error message.
                if (left.GetBool(out var a) && right.GetBool(out bool b))
                {
                    return new ValueBool(Operate(a, b));
                }
            }

            catch
            {
                AddError("演算エラーが発生しました");
            }

            return null;
        }

        private bool Operate(bool a, bool b)
        {
            switch (type)
            {
                case Type.LogicalAnd: return a && b;
                case Type.LogicalSum: return a || b;
            }

            // Only Error reaches this line, giving false.
            return false;
        }

        public override string ToString()
        {
            switch (type)
            {
                case Type.LogicalAnd: return "&&";
                case Type.LogicalSum: return "||";
            }

            return base.ToString();
        }

        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// &&。
            /// </summary>
            LogicalAnd,

            /// <summary>
            /// ||。
            /// </summary>
            LogicalSum,

            /// <summary>
            /// エラー。
            /// </summary>
            Error
        }
    }
}
