/*
 * Base class for the elements of the evaluation list. It holds the flags that tell operators from
 * values and the column sent with error messages. AddError forwards each message with that column
 * to ValueData, and drops it silently when no ValueData has been set.
 */
using System;

namespace DalraDor.Value
{
    /// <summary>
    /// 演算用リストで格納する構造体の基底クラス
    /// </summary>
    public class StackBase
    {
        protected ValueData ValueData;
        public int Colmn { get; set; }

        public bool IsOperator { get; protected set; } = false;
        public bool IsValue { get; protected set; } = false;
        public virtual bool IsBracket
        {
            get => false;
        }

        public void AddError(string msg)
        {
            if (ValueData != null)
                ValueData.AddError(Colmn, msg);
        }
        /// <summary>
        /// 文字が変数名として正しいかどうかを判定する
        /// </summary>
        /// <param name="str">変数名</param>
        /// <returns></returns>
        public bool CheckVariableName(string str)
        {
            // Accepts a letter followed by letters, digits or underscores, e.g. "abc_1" passes
            // while "1abc", "_a" and "a-b" fail. char.IsLetter accepts any Unicode letter, not
            // only ASCII.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            else
            {
                CharEnumerator ce = str.GetEnumerator();
                ce.MoveNext();
                if (!char.IsLetter(ce.Current))
                {//最初に数値=>変数としての判定をしない。
                    return false;
                }
                while (ce.MoveNext())
                {
                    char c = ce.Current;
                    if (!char.IsLetterOrDigit(c) && c != '_')
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
