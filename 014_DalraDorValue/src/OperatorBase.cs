/*
 * Defines the common shape of operators on the evaluation stack: a Priority used to order
 * operators, an optional bracket character, and virtual Operate and Convert hooks. The default
 * Operate overloads report an undefined operation and fail, and Convert returns false, so a
 * subclass only works on the paths it overrides. Parse, SingleOperate and DoubleOperate are
 * helpers for subclasses; the binary helper pops the right operand before the left, matching
 * reverse Polish order.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    /// <summary>
    /// 演算スタック用演算子。
    /// </summary>
    public class OperatorBase : StackBase
    {
        /// <summary>
        /// 演算子の式における順位。
        /// </summary>
        public Priority Priority { get; protected set; }

        /// <summary>
        /// かっこ演算子か。
        /// </summary>
        public override bool IsBracket => BracketChar != '\0';

        /// <summary>
        /// 左側のかっこか。
        /// </summary>
        public bool IsBracketLeft => BracketChar == '(' || BracketChar == '[';

        /// <summary>
        /// 右側のかっこか。
        /// </summary>
        public bool IsBracketRight => BracketChar == ')' || BracketChar == ']';

        /// <summary>
        /// かっこか。
        /// </summary>
        public char BracketChar { get; protected set; } = '\0';

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public OperatorBase()
        {
            // Set for every instance, so any StackBase entry built from this class or a subclass
            // reports IsOperator.
            IsOperator = true;
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public virtual bool Operate(ValueData valueData, ValueStack<ValueBase> enumerator)
        {
            // Reports at Colmn through the valueData argument directly, because this default does
            // not store it on the instance.
            valueData.AddError(Colmn, "未定義の演算です");
            return false;
        }

        /// <summary>
        /// 値の演算を行う。
        /// </summary>
        /// <param name="enumerator">演算スタック</param>
        /// <returns>成功時はtrue</returns>
        public virtual bool Operate(ValueData valueData, Stack<ValueBase> enumerator)
        {
            valueData.AddError(Colmn, "未定義の演算です");
            return false;
        }

        /// <summary>
        /// 逆ポーランド記法へ演算子を置く。
        /// </summary>
        /// <param name="enumerator">スタック</param>
        /// <returns>成功時true</returns>
        public virtual bool Convert(ValueStack<StackBase> enumerator)
        {
            return false;
        }

        /// <summary>
        /// 文字列からint値を取り出そうとする。
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>成功時は新しい値、失敗時null</returns>
        protected ValueBase Parse(ValueBase value)
        {
            // Int is tried before float, so a value that converts to both becomes a ValueInt; null
            // means neither conversion succeeded.
            if (value.GetInt(out int i))
            {
                return new ValueInt(i);
            }

            if (value.GetFloat(out float f))
            {
                return new ValueFloat(f);
            }

            return null;
        }

        /// <summary>
        /// 単項演算。
        /// </summary>
        /// <param name="enumerator">スタック</param>
        /// <param name="func">演算する関数</param>
        /// <returns>成功時はtrue</returns>
        protected bool SingleOperate(ValueStack<ValueBase> enumerator, Func<ValueBase, bool> func)
        {
            var value = enumerator.Pop();

            if (value == null)
            {
                return false;
            }

            return func(value);
        }

        /// <summary>
        /// 二項演算。
        /// </summary>
        /// <param name="enumerator">スタック</param>
        /// <param name="func">演算する関数</param>
        /// <returns>成功時はtrue</returns>
        protected bool DoubleOperate(ValueStack<ValueBase> enumerator, Func<ValueBase, ValueBase, bool> func)
        {
            // Right is popped first; a null left ends the call with false and no error message,
            // and func decides everything else.
            var right = enumerator.Pop();
            var left = enumerator.Pop();

            if (left == null)
            {
                return false;
            }

            return func(left, right);
        }

        public override string ToString()
        {
            return "??operator";
        }
    }
}
