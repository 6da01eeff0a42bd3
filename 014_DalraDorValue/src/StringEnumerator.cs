/*
 * A cursor over a string for hand-written scanning. The position starts at -1, before the first
 * character, and MoveNext and Skip advance it. Current and Remain return '\0' or null outside the
 * string instead of throwing. MoveNext and Skip(int) clamp the position to the string length when
 * they leave the string, and IsEnd reports that state. OffsetChar, Compare and GetRepeatCount only
 * peek, while GetChars and both Skip overloads move the cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalraDor.Value
{
    public class StringEnumerator : IEnumerator
    {
        /// <summary>
        /// 対象の文字列
        /// </summary>
        string str;
        const string spaceString = " \t";
        /// <summary>
        /// 対象の文字列
        /// </summary>
        public string String
        {
            get => str;
        }
        /// <summary>
        /// Null both before the first MoveNext, at position -1, and at the end.
        /// </summary>
        public string Remain
        {
            get
            {
                if (CheckIndex(CurrentIndex))
                {
                    return str.Substring(CurrentIndex);
                }
                return null;
            }
        }

        public int CurrentIndex
        {
            get;
            protected set;
        }

        /// <summary>
        /// 現在チェックしている文字列位置の文字
        /// </summary>
        public char Current
        {
            get
            {
                if (CurrentIndex < 0 || CurrentIndex >= str.Length)
                {
                    return '\0';
                }
                return str[CurrentIndex];
            }
        }
        object IEnumerator.Current => Current;

        /// <summary>
        /// 現在位置が文字列の最後かどうかのチェック
        /// </summary>
        public bool IsEnd => CurrentIndex >= str.Length;

        /// <summary>
        /// Only space and tab count; outside the string Current is '\0', so this is false.
        /// </summary>
        public bool IsSpace
        {
            get => spaceString.Contains(Current);
        }

        /// <summary>
        /// index番目の文字列が正しいかどうかをチェックする
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool CheckIndex(int index)
        {
            return (index >= 0 && index < str.Length);
        }

        /// <summary>
        /// 現在位置から+index番目の文字列をチェックする
        /// </summary>
        public char OffsetChar(int index)
        {
            // The offset is relative to the current position: 0 reads the current character, 1 the
            // next and -1 the previous. A positive offset past the end, or a negative one reaching
            // before the start, gives '\0'.
            if (index >= 0)
            {
                index += CurrentIndex;
                return index < str.Length ? str[index] : '\0';
            }
            index += CurrentIndex;
            return index >= 0 ? str[index] : '\0';

        }
        /// <summary>
        /// 現在位置の文字列からの連続する文字数を返す
        /// </summary>
        public int GetRepeatCount(char c)
        {
            // Counts matching characters from the current position without moving, e.g. "++=" at
            // position 0 with '+' gives 2; before the first MoveNext it gives 0.
            int index = CurrentIndex;
            if (index < 0)
            {
                return 0;
            }
            int count = 0;
            while (index < str.Length)
            {
                if (str[index++] != c)
                {
                    break;
                }
                count++;
            }
            return count;
        }
        /// <summary>
        /// Consumes characters while they are in getCharas and returns them, leaving the cursor on
        /// the first other character. e.g. "&lt;&lt;=x" at 0 with '&lt;' and '=' returns
        /// "&lt;&lt;=" and stops at 3. With no match, GetRange returns null and the cursor stays
        /// put.
        /// </summary>
        public string GetChars(char[] getCharas)
        {
            if (CurrentIndex < 0 || CurrentIndex >= str.Length)
            {
                return null;
            }
            int startIndex = CurrentIndex;
            while (CurrentIndex < str.Length)
            {
                var c = str[CurrentIndex];
                if (Array.IndexOf(getCharas, c) < 0)
                {
                    break;
                }
                CurrentIndex++;
            }
            return GetRange(startIndex, CurrentIndex - startIndex);

        }
        public StringEnumerator(string s)
        {
            str = s;
            // Reset places the cursor before the first character, so callers must call MoveNext
            // before Current gives a real character.
            Reset();
        }

        /// <summary>
        /// 現在位置を1つ進める。
        /// </summary>
        /// <returns>文字列の終わりかどうか</returns>
        public bool MoveNext()
        {
            if (++CurrentIndex < str.Length)
            {
                return true;
            }
            CurrentIndex = str.Length;//切りがいいので現在位置を文字列最後にしておく
            return false;
        }

        /// <summary>
        /// 現在位置を0に戻す。
        /// </summary>
        public void Reset()
        {
            CurrentIndex = -1;
        }

        /// <summary>
        /// Null for a count of zero or less and for ranges outside the string, so a zero-length
        /// match comes back as null rather than an empty string.
        /// </summary>
        public string GetRange(int left, int count)
        {
            int right = left + count;
            if (left >= right || left < 0 || right > str.Length)
            {
                return null;
            }
            return str.Substring(left, right - left);
        }
        /// <summary>
        /// Text from left up to, but not including, the current position.
        /// </summary>
        public string GetRange(int left)
        {
            return GetRange(left, CurrentIndex - left);
        }
        /// <summary>
        /// 指定した位置に現在位置を移動する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool Seek(int index)
        {
            // Sets the position without a range check and always returns true; later reads depend
            // on their own bounds checks.
            CurrentIndex = index;
            return true;
        }
        /// <summary>
        /// count分だけ現在位置を移動する
        /// </summary>
        /// <returns>移動後の文字列があるかないか</returns>
        public bool Skip(int count)
        {
            // Moving outside the string in either direction clamps to the length, e.g. Skip(-1) at
            // position 0 lands at the end, not the start.
            CurrentIndex += count;
            if ((CurrentIndex >= 0) && (CurrentIndex < str.Length))
            {//範囲内
                return true;
            }
            CurrentIndex = str.Length;//切りがいいので現在位置を文字列最後にしておく
            return false;
        }
        /// <summary>
        /// skipCharに設定した文字が現在位置の文字列から続く限りスキップする
        /// </summary>
        /// <param name="skipChar">スキップさせる文字</param>
        /// <returns>文字列が終わったかどうか</returns>
        public bool Skip(string skipChar)
        {
            // A cursor at -1 first moves to 0. Returns true when it stops on a character not in
            // skipChar, and false when the text runs out.
            int length= str.Length;
            if (CurrentIndex < 0)
            {
                CurrentIndex = 0;
            }
            if (CurrentIndex >= length)
            {
                return false;
            }
            while (CurrentIndex < length)
            {
                if (0 <= skipChar.IndexOf(str[CurrentIndex]))
                {
                    CurrentIndex++;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        public bool SkipSpace()
        {
            return Skip(spaceString);
        }

        public bool Compare(int index, string compareString)
        {
            if (string.IsNullOrEmpty(compareString))
            {
                return false;
            }

            int size = compareString.Length;
            if (index < 0 || str.Length - index < size)
            {
                return false;
            }

            // This string.Compare overload compares using the current culture, not ordinally; the
            // range check above keeps it from reading past the end.
            return string.Compare(str, index, compareString, 0, size) == 0;
        }
        /// <summary>
        /// At position -1 the index check makes this false.
        /// </summary>
        public bool Compare(string compareString)
        {
            return Compare(CurrentIndex, compareString);
        }
    }
}
