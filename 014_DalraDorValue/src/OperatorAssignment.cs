/*
 * Carries out the assignment operators = += -= *= /= %= <<= >>= &= ^= |= on a value stack that
 * holds operands in reverse Polish order. Operate pops the right value and then the left one, and
 * requires the left to be a variable. A left that reports IsInt goes to OperatorInt; any other
 * variable goes to OperatorString. Each path computes the new value, writes it back through SetInt
 * or SetString, and returns a fresh value holding the result, which Operate pushes in place of the
 * two operands. A null from either path makes Operate return false with nothing pushed.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalraDor.Value
{
    /// <summary>
    /// 代入の演算。
    /// </summary>
    public class OperatorAssignment : OperatorBase
    {
        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public Type type { get; private set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="_type">演算タイプ</param>
        public OperatorAssignment(Type _type)
        {
            type = _type;

            // All eleven kinds share one priority, so only the type field decides what OperatorInt
            // and OperatorString do.
            Priority = Priority.Assignment;
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public override bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            // ValueData is stored on this instance before anything is popped, and the instance
            // keeps it after the call returns.
            ValueData = valueData;

            // The top of the stack is the right operand, because in reverse Polish order the left
            // one was pushed first; popping in the other order would assign the target to the
            // source.
            var right = enumerator.Pop();
            var left = enumerator.Pop();

            // A null left is reported as too few operands.
            if (left == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            else if (!left.IsVariable)
            {
                AddError("左項は変数ではありません");
                return false;
            }

            // Only IsInt selects integer arithmetic; every other variable, including a string one,
            // goes to OperatorString, which accepts just = and +=.
            var newValue = (left.IsInt) ? OperatorInt(left, right) : OperatorString(left, right);

            if (newValue == null)
            {
                return false;
            }

            // The result replaces both popped operands, so the stack shrinks by one on success; on
            // failure nothing is pushed back.
            enumerator.Push(newValue);
            return true;
        }

        public override bool Operate(ValueData valueData, Stack<ValueBase> enumerator)
        {
            ValueData = valueData;

            // Stack<T>.Pop throws on an empty stack, so this overload checks Count first and turns
            // a missing operand into null for the check below.
            var right = (enumerator.Count > 0) ? enumerator.Pop() : null;
            var left = (enumerator.Count > 0) ? enumerator.Pop() : null;

            if (left == null)
            {
                AddError("演算する値が足りません");
                return false;
            }

            else if (!left.IsVariable)
            {
                AddError("左項は変数ではありません");
                return false;
            }

            var newValue = (left.IsInt) ? OperatorInt(left, right) : OperatorString(left, right);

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
        public ValueBase OperatorInt(ValueBase left, ValueBase right)
        {
            // This test relies on enum order: the kinds after Mod (the shifts, the bitwise kinds
            // and Error) demand an int right value, while Equal through Mod only need GetInt to
            // succeed below. Reordering Type changes which kinds are checked.
            if (type > Type.Mod)
            {
                if (!right.IsInt)
                {
                    AddError("右項をint値として扱えません");
                    return null;
                }
            }

            if (!right.GetInt(out int itemp1))
            {
                return null;
            }

            // An unset left variable is accepted only for plain =, which starts from 0 and then
            // overwrites it; for example #a += 1 on an unset #a is an error, while #a = 1 stores
            // 1.
            if (!left.GetInt(out int itemp2))
            {
                if (type == Type.Equal)
                {
                    itemp2 = 0;
                }

                else
                {
                    AddError("左項の変数は未初期化です");
                    return null;
                }
            }

            // Integer /= and %= throw DivideByZeroException when the right value is 0, and the
            // catch turns that into an error. Shift counts use only their low five bits, so a left
            // of 1 shifted left by 33 gives 2.
            try
            {
                switch (type)
                {
                    case Type.Equal:
                        itemp2 = itemp1;
                        break;

                    case Type.Add:
                        itemp2 += itemp1;
                        break;

                    case Type.Sub:
                        itemp2 -= itemp1;
                        break;

                    case Type.Mul:
                        itemp2 *= itemp1;
                        break;

                    case Type.Div:
                        itemp2 /= itemp1;
                        break;

                    case Type.Mod:
                        itemp2 %= itemp1;
                        break;

                    case Type.LeftShift:
                        itemp2 <<= itemp1;
                        break;

                    case Type.RightShift:
                        itemp2 >>= itemp1;
                        break;

                    case Type.And:
                        itemp2 &= itemp1;
                        break;

                    case Type.Xor:
                        itemp2 ^= itemp1;
                        break;

                    case Type.Or:
                        itemp2 |= itemp1;
                        break;
                }
            }

            catch
            {
                AddError("演算エラーが発生しました");
                return null;
            }

            // The variable is written only after the computation succeeded, so a failed operation
            // leaves it unchanged.
            if (!left.SetInt(itemp2))
            {
                AddError("代入できません");
                return null;
            }

            // A new ValueInt is returned rather than the variable itself, so the pushed result is
            // a plain int holding the assigned value.
            return new ValueInt(itemp2);
        }

        /// <summary>
        /// 演算を行う。
        /// </summary>
        /// <param name="left">左項の値</param>
        /// <param name="right">右項の値</param>
        /// <returns>成功時は計算結果、失敗時はnull</returns>
        public ValueBase OperatorString(ValueBase left, ValueBase right)
        {
            // Only Equal and Add, the first two enum members, are allowed for string variables;
            // any other kind, such as -=, is rejected here.
            if (type > Type.Add)
            {
                AddError("文字変数は左項にできません");
                return null;
            }

            // An unset string variable counts as empty, so += with "ab" on an unset $s yields
            // "ab".
            if (!left.GetString(out string stemp1))
            {
                stemp1 = "";
            }

            // The right value must convert to a string; unlike the left it gets no default.
            if (!right.GetString(out string stemp2))
            {
                AddError("右項を文字列にできません");
                return null;
            }

            switch (type)
            {
                case Type.Equal:
                    stemp1 = stemp2;
                    break;

                case Type.Add:
                    stemp1 += stemp2;
                    break;
            }

            // As on the int path, the variable is written only after the new string has been
            // built.
            if (!left.SetString(stemp1))
            {
                AddError("代入できません");
                return null;
            }

            return new ValueString(stemp1);
        }

        public override string ToString()
        {
            switch (type)
            {
                case Type.Equal: return "=";
                case Type.Add: return "+=";
                case Type.Sub: return "-=";
                case Type.Mul: return "*=";
                case Type.Div: return "/=";
                case Type.Mod: return "%=";
                case Type.LeftShift: return "<<=";
                case Type.RightShift: return ">>=";
                case Type.And: return "&=";
                case Type.Xor: return "^=";
                case Type.Or: return "|=";
            }

            // Error has no symbol of its own and falls back to the base text.
            return base.ToString();
        }

        /// <summary>
        /// 演算タイプ。
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// =。
            /// </summary>
            Equal,

            /// <summary>
            /// +=。
            /// </summary>
            Add,

            /// <summary>
            /// -=。
            /// </summary>
            Sub,

            /// <summary>
            /// *=。
            /// </summary>
            Mul,

            /// <summary>
            /// /=。
            /// </summary>
            Div,

            /// <summary>
            /// %=。
            /// </summary>
            Mod,

            /// <summary>
            /// <<=。
            /// </summary>
            LeftShift,

            /// <summary>
            /// >>=。
            /// </summary>
            RightShift,

            /// <summary>
            /// &=。
            /// </summary>
            And,

            /// <summary>
            /// ^=。
            /// </summary>
            Xor,

            /// <summary>
            /// |=。
            /// </summary>
            Or,

            /// <summary>
            /// エラー。
            /// </summary>
            Error
        }
    }
}
