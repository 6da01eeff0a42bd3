/*
 * Describes which character marks a variable in an expression, what type that variable holds and
 * whether it is global. It also offers two ready-made tables keyed by that character. Each table
 * call builds a new dictionary, so a caller may change entries, or their settable Type and
 * UseGlobal, without touching any other table.
 */
using System;
using System.Collections.Generic;
using DalraDor.Value;

namespace Value
{
    /// <summary>
    /// 変数を表す文字の定義。
    /// </summary>
    public class VariableFormatChar
    {
        /// <summary>
        /// 演算が可能な変数文字
        /// </summary>
        public char Char { get; private set; }

        /// <summary>
        /// 変数の型
        /// </summary>
        public VariableType Type { get; set; }

        /// <summary>
        /// グローバル変数として扱う
        /// </summary>
        public bool UseGlobal { get; set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="ch">変数文字</param>
        /// <param name="type">型</param>
        /// <param name="useGlobal">グローバル変数として扱うならtrue</param>
        public VariableFormatChar(char ch, VariableType type, bool useGlobal = false)
        {
            Char = ch;
            Type = type;
            UseGlobal = useGlobal;
        }

        /// <summary>
        /// 通常のフォーマット。
        /// </summary>
        /// <returns>リスト</returns>
        public static Dictionary<char, VariableFormatChar> GetDefaultList()
        {
            // Both entries are local: # holds ints and $ holds strings.
            return new Dictionary<char, VariableFormatChar>
            {
                { '#', new VariableFormatChar('#', VariableType.Int) },
                { '$', new VariableFormatChar('$', VariableType.String) }
            };
        }

        /// <summary>
        /// グローバル変数を含む変数フォーマット。
        /// </summary>
        /// <returns>リスト</returns>
        public static Dictionary<char, VariableFormatChar> GetFesList()
        {
            // Here # ints are global, $ strings stay local, and a backslash adds a second, local
            // int variable kind.
            return new Dictionary<char, VariableFormatChar>
            {
                { '#', new VariableFormatChar('#', VariableType.Int, true) },
                { '$', new VariableFormatChar('$', VariableType.String) },
                { '\\', new VariableFormatChar('\\', VariableType.Int) }
            };
        }
    }
}
