/*
 * Walks a whole string with an index cursor. Peeks return '\0' instead of throwing, and getters
 * return a substring and move the cursor past it. Out-of-range positions read as '\0' through the
 * indexer, so CurrentChar, OffsetChar and IsSpace return '\0' or false at the end. Unlike
 * LineReadHelper, bracket reads return the brackets along with their content, and a failed bracket
 * read restores the index. TextFileReader wraps each of its lines in one of these.
 */
using System;
using System.Linq;

namespace DalraDor.Utility
{
    public class StringUtility
    {
        public string Text { get; private set; }
        public int CurrentIndex { get; private set; }
        public int Length { get; private set; }
        public bool IsEnd => CurrentIndex >= Length;
        /// <summary>
        /// Out-of-range indexes, negative or at or past Length, return '\0' instead of throwing.
        /// </summary>
        public char this[int index]
        {
            get
            {
                if (index < 0 || index >= Length)
                {
                    return '\0';
                }
                return Text[index];
            }
        }
        public char CurrentChar
        {
            get
            {
                return IsEnd ? '\0' : this[CurrentIndex];
            }
        }
        public bool IsSpace
        {
            get
            {
                if (!IsEnd)
                {
                    var ch = this.CurrentChar;
                    return ch == ' ' || ch == '\t';
                }
                return false;
            }
        }
        /// <summary>
        /// Substring at CurrentIndex == Length gives "", so Remain is empty rather than failing at
        /// the end.
        /// </summary>
        public string Remain => Text.Substring(CurrentIndex);
        public StringUtility(string text, int index = 0)
        {
            this.Text = text;
            this.Length = text.Length;
            // The start index is clamped to the range 0 to Length, so new StringUtility("ab", 9)
            // starts at the end.
            this.CurrentIndex = index < 0 ? 0 : Math.Min(index, this.Length);
        }
        public void Seek(int index)
        {
            // An out-of-range target, including exactly Length, rewinds to 0 instead of moving to
            // the end; End() is the way to reach the end.
            if (index < 0 || index >= Length)
            {
                index = 0;
            }
            CurrentIndex = index;
        }
        public void Skip(int count = 1)
            => CurrentIndex = Math.Min(Length, CurrentIndex + count);

        public void End() => CurrentIndex = Length;

        public void SkipSpace()
        {
            // IsSpace is false at the end, so this loop cannot run past Length.
            while (IsSpace)
            {
                CurrentIndex++;
            }
        }

        /// <summary>
        /// A relative peek, so OffsetChar(-1) looks one character back and gives '\0' before the
        /// start.
        /// </summary>
        public char OffsetChar(int index)
            => this[CurrentIndex + index];

        public string GetString(int length = 0)
        {
            // A length of 0 or less means "the rest". With "abcdef" at index 2, GetString(3) gives
            // "cde" and index 5; GetString(10) clamps to 4 and gives "cdef".
            length = Math.Min(length, Length - CurrentIndex);
            if (length <= 0) length = Length - CurrentIndex;
            var ret = Text.Substring(CurrentIndex, length);
            CurrentIndex += length;
            return ret;
        }
        public bool CompareString(string str)
        {
            // A string longer than what remains can never match, and the index is not moved either
            // way.
            var len = str.Length;
            if (len > Length - CurrentIndex) return false;
            return str == Text.Substring(CurrentIndex, len);
        }
        public int FindChar(char ch)
        {
            // Returns an absolute index into Text, or -1 if the character does not occur from the
            // cursor on.
            return Text.IndexOf(ch, CurrentIndex);
        }

        /// <summary>
        /// Returns the text before the next ch and leaves the cursor on ch itself. For example,
        /// "key=val" gives "key" with the index on '='.
        /// </summary>
        public string FindCharAndGet(char ch)
        {
            if (IsEnd) return null;
            var index = Text.IndexOf(ch, CurrentIndex);
            if (index < 0) return null;
            var ret = Text.Substring(CurrentIndex, index - CurrentIndex);
            CurrentIndex = index;
            return ret;
        }

        /// <summary>
        /// 文字列から文字列を取得
        /// </summary>
        /// <returns></returns>
        public string GetLetter()
        {
            // Null comes back only at the end; a non-letter at the cursor gives "" and no
            // movement.
            if (IsEnd) return null;
            int start = CurrentIndex;
            while (!IsEnd)
            {
                var ch = CurrentChar;
                if (!char.IsLetter(ch))
                {
                    break;
                }
                ++CurrentIndex;
            }
            var ret = Text.Substring(start, CurrentIndex - start);
            return ret;
        }

        /// <summary>
        /// 文字から文字列かすうじを取る
        /// </summary>
        /// <returns></returns>
        public string GetLetterOrDigit()
        {
            if (IsEnd) return null;
            int start = CurrentIndex;
            while (!IsEnd)
            {
                var ch = CurrentChar;
                if (!char.IsLetterOrDigit(ch))
                {
                    break;
                }
                ++CurrentIndex;
            }
            var ret = Text.Substring(start, CurrentIndex - start);
            return ret;
        }
        public string GetNumberString()
        {
            if (IsEnd) return null;
            int start = CurrentIndex;
            // Accepts one leading sign, then digits with at most one '.'. For example, "-12.5.3"
            // gives "-12.5" and stops at the second dot, while a lone "+" gives "+".
            if (CurrentChar == '+' || CurrentChar == '-')
            {
                ++CurrentIndex;
            }
            var isFloat = false;
            while (!IsEnd)
            {
                var ch = CurrentChar;
                if (!char.IsDigit(ch))
                {
                    if (!isFloat && ch == '.')
                    {
                        ++CurrentIndex;
                        isFloat = true;
                        continue;
                    }
                    break;
                }
                ++CurrentIndex;
            }
            var ret = Text.Substring(start, CurrentIndex - start);
            return ret;
        }

        /// <summary>
        /// 指定した開始位置からで終了位置取得
        /// </summary>
        /// <returns></returns>
        public string GetBracketString(bool canEscape = true)
        {
            if (IsEnd) return null;
            // The character under the cursor serves as both opener and closer, which suits quotes.
            var ch = CurrentChar;
            return GetBracketString(ch, ch, canEscape);
        }

        public string GetBracketString(char bracketChar, bool canEscape = true)
        {
            return GetBracketString(bracketChar, bracketChar, canEscape);
        }

        /// <summary>
        /// 囲み文字列を取る
        /// </summary>
        /// <param name="bracketStartChar">開始文字</param>
        /// <param name="bracketEndChar">終了文字</param>
        /// <param name="canEsccape">エスケープ文字である\を許可するか</param>
        /// <returns></returns>
        public string GetBracketString(char bracketStartChar, char bracketEndChar, bool canEsccape = true)
        {
            // The result keeps both brackets and any backslashes. For example, "ab"x at index 0
            // gives "ab" with its quotes and index 4.
            if (IsEnd) return null;
            int start = CurrentIndex;
            bool isSpecial = false;
            if (CurrentChar != bracketStartChar)
            {
                return null;
            }
            ++CurrentIndex;
            while (!IsEnd)
            {
                var ch = CurrentChar;
                if (ch == bracketEndChar)
                {
                    if (!isSpecial) break;
                    isSpecial = false;
                }
                else
                {
                    if (ch == '\\' && canEsccape)
                    {
                        // A backslash toggles the flag, so an end character preceded by an odd
                        // number of backslashes does not close.
                        isSpecial = !isSpecial;
                    }
                    else isSpecial = false;
                }
                ++CurrentIndex;
            }
            // Reaching the end makes CurrentChar '\0'. This check then fails, so an unterminated
            // string restores the start index and returns null.
            if (CurrentChar != bracketEndChar)
            {
                CurrentIndex = start;
                return null;
            }
            ++CurrentIndex;
            var ret = Text.Substring(start, CurrentIndex - start);
            return ret;
        }

        /// <summary>
        /// 囲み文字列を取る
        /// </summary>
        /// <param name="bracketStartChar">開始文字</param>
        /// <param name="bracketEndChar">終了文字</param>
        /// <param name="canEsccape">エスケープ文字である\を許可するか</param>
        /// <returns></returns>
        public string GetBracketStringWithString(char bracketStartChar, char bracketEndChar, bool canEsccape = true)
        {
            // Works like GetBracketString, but double-quoted sections inside are skipped whole, so
            // an end character inside quotes does not close. For example, (a ")" b) is returned in
            // full.
            if (IsEnd) return null;
            int start = CurrentIndex;
            bool isSpecial = false;
            if (CurrentChar != bracketStartChar)
            {
                return null;
            }
            ++CurrentIndex;
            while (!IsEnd)
            {
                var ch = CurrentChar;
                if (ch == bracketEndChar)
                {
                    if (!isSpecial) break;
                    isSpecial = false;
                }
                else
                {
                    if (ch == '"')
                    {
                        // The nested read already moves the index past the closing quote, so
                        // continue skips the increment below. If the quote is unterminated, the
                        // nested call restores the index and the quote is treated as an ordinary
                        // character.
                        if (this.GetBracketString(true) != null) continue;
                    }
                    if (ch == '\\' && canEsccape)
                    {
                        isSpecial = !isSpecial;
                    }
                    else isSpecial = false;
                }
                ++CurrentIndex;
            }
            if (CurrentChar != bracketEndChar)
            {
                CurrentIndex = start;
                return null;
            }
            ++CurrentIndex;
            var ret = Text.Substring(start, CurrentIndex - start);
            return ret;
        }

    }
}
