/*
 * String helpers: case-insensitive equality by lowercasing, single-character class tests that
 * delegate to CharExtension, a lookup of the first non-blank character, and line splitting based
 * on the first line break found. The class tests require a length of exactly one, so "" and "ab"
 * return false even when every character would qualify.
 */
using System.Collections.Generic;

namespace DalraDor
{
    public static class StringExtension
    {
        // 文字列の比較を小文字に統一して比較
        public static bool EqualsLower(this string self, string str)
        {
            // Both sides are lowercased with the current culture. Two nulls compare equal, and
            // null never equals any string, not even "".
            return self?.ToLower() == str?.ToLower();
        }

        // アルファベットか
        public static bool IsAsciiLetter(this string str)
        {
            // The length check runs first, so str[0] is never read on an empty string.
            return (str.Length == 1) && str[0].IsAsciiLetter();
        }

        // 数字か
        public static bool IsAsciiDigit(this string str)
        {
            return (str.Length == 1) && str[0].IsAsciiDigit();
        }

        // アルファベットか数字か
        public static bool IsAsciiLetterOrDigit(this string str)
        {
            return (str.Length == 1) && str[0].IsAsciiLetterOrDigit();
        }

        // 半角文字(ASCII)かどうか
        public static bool IsAscii(this string str)
        {
            return (str.Length == 1) && str[0].IsAscii();
        }

        // 半角文字(ASCII、半角カタ)かどうか
        public static bool IsHalfWidth(this string str)
        {
            return (str.Length == 1) && str[0].IsHalfWidth();
        }

        // 半角カタカナかどうか
        public static bool IsHalfWidthKana(this string str)
        {
            return (str.Length == 1) && str[0].IsHalfWidthKana();
        }

        public static char GetFirstCharWithoutSpace(this string str)
        {
            if (str == null)
            {
                return '\0';
            }

            var length = str.Length;
            for (int i = 0; i < length; i++)
            {
                char ch = str[i];

                // Returns the first character whose code is above space, which skips tabs, line
                // breaks and other control codes as well as spaces; empty or all-blank input gives
                // '\0'.
                if (ch > ' ' || ch < 0)
                {
                    return ch;
                }
            }

            return '\0';
        }

        public static List<string> SplitToLine(this string str)
        {
            var list = new List<string>();
            var separate = "";

            // The first line break decides the separator for the whole string: "\r\n" or "\n\r"
            // when two different break characters are adjacent, otherwise the single character.
            var index = str.IndexOfAny(new[] { '\r', '\n' });
            if (index >= 0)
            {
                separate += str[index];
                if (str.Length - index > 1)
                {
                    char ch = str[index + 1];
                    if (ch == '\r' || ch == '\n')
                    {
                        // An equal pair such as "\n\n" keeps a one-character separator, so
                        // "a\n\nb" splits into "a", "" and "b".
                        if (str[index] != ch)
                        {
                            separate += ch;
                        }
                    }
                }
            }

            // The split uses one fixed separator and keeps empty entries, so "a\r\nb\nc" gives "a"
            // and "b\nc", a trailing break adds a final "", and text with no break gives one
            // entry.
            var strList = separate.Length > 0 ? str.Split(new[] { separate }, System.StringSplitOptions.None) : new[] { str };
            list.AddRange(strList);

            return list;
        }
    }
}
