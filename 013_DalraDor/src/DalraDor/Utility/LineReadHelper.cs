/*
 * Provides a cursor over a single line of text for hand-written parsers. CurrentLineText holds the
 * line, CurrentColumn the read position, and IsLineEnd whether the position has passed the last
 * character. Read methods consume characters from the column and set IsLineEnd once the column
 * reaches the line length. Peeks such as CurrentChar and Compare leave the position alone and
 * yield '\0' or false at the end. Number, bracket and tag reads that fail partway put the column
 * back where they started, so the caller can try another form at the same spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Utility
{
    public class LineReadHelper
    {
        /// <summary>
        /// Only half-width space and tab count as blanks here, matching IsSpace; full-width spaces
        /// are not skipped.
        /// </summary>
        private static readonly char[] SpaceChars = new char[] { ' ', '\t' };
        /// <summary>
        /// Maps an opening bracket to its closing partner for ReadBracketString(char). Any
        /// character not listed closes with itself, so '|' reads "|x|".
        /// </summary>
        private static readonly Dictionary<char, char> bracketPairs = new()
        {
            { '(', ')' },
            { '[', ']' },
            { '{', '}' },
            { '<', '>' },
            { '「', '」' },
            { '『', '』' },
            { '（', '）' },
            { '［', '］' },
            { '【', '】' },
            { '｛', '｝' },
            { '＜', '＞' },
            { '〈', '〉' },
            { '《', '》' },
            { '“', '”' },
            { '‘', '’' }
        };
        /// <summary>
        /// 現在の行文字列
        /// </summary>
        public string CurrentLineText { get; internal set;  }
        /// <summary>
        /// 現在の行文字列
        /// </summary>
        public ReadOnlySpan<char> CurrentLineSpan => CurrentLineText;
        /// <summary>
        /// 行内の残り文字列
        /// </summary>
        public ReadOnlySpan<char> RemainLineText => IsLineEnd ? null : this.CurrentLineSpan.Slice(this.CurrentColumn);
        /// <summary>
        /// 行の終了
        /// </summary>
        public bool IsLineEnd { get; internal set; }
        /// <summary>
        /// 行内の現在位置
        /// </summary>
        public int CurrentColumn { get; internal set; }
        /// <summary>
        /// 残り長さ
        /// </summary>
        public int Length => IsLineEnd ? 0 : CurrentLineText.Length - CurrentColumn;
        /// <summary>
        /// 行の長さ
        /// </summary>
        public int LineLength => CurrentLineText?.Length ?? 0;
        /// <summary>
        /// Indexes without bounds checks, so it throws at or past the line end. It is used only
        /// after the caller has already confirmed the column is inside the line.
        /// </summary>
        protected char currentChar => CurrentLineText[CurrentColumn];
        /// <summary>
        /// 行内の現在文字
        /// </summary>
        public char CurrentChar
            => this.IsLineEnd ? '\0' : (CurrentColumn < CurrentLineText.Length ? this.currentChar : '\0');
        /// <summary>
        /// 現在位置のが半角空白文字か
        /// </summary>
        public bool IsSpace
        {
            // Reads through CurrentChar, so a finished line gives '\0' and reports false.
            get
            {
                var ch = this.CurrentChar;
                return ch== ' ' || ch == '\t';
            }
        }

        public LineReadHelper() { }
        public LineReadHelper(string lineText) => SetupString(lineText);
        public LineReadHelper(ReadOnlySpan<char> lineText) => SetupString(lineText);

        /// <summary>
        /// 行文字列の初期化
        /// </summary>
        /// <param name="lineText"></param>
        public virtual bool SetupString(string lineText) => SetupString(lineText.AsSpan());
        /// <summary>
        /// 行文字列の初期化
        /// </summary>
        /// <param name="lineText"></param>
        public virtual bool SetupString(ReadOnlySpan<char> lineText)
        {
            // The whole line is copied into a string and the cursor is reset to column 0. An empty
            // line still starts with IsLineEnd false; CurrentChar's length check then yields '\0',
            // and the return value is always true.
            CurrentLineText = lineText.ToString();
            CurrentColumn = 0;
            IsLineEnd = false;
            return !IsLineEnd;
        }

        /// <summary>
        /// 行内の半角空白文字列を可能なだけ飛ばす
        /// </summary>
        /// <returns>飛ばされた空白文字列があったらtrue</returns>
        public bool SkipSpace()
        {
            // Once the line has ended, RemainLineText is an empty span, so the column does not
            // move. For example, with "  ab" at column 0, 4 − 2 = 2 characters are trimmed and the
            // column becomes 2.
            var str = this.RemainLineText;
            int len = str.Length;
            str = str.TrimStart(SpaceChars);
            len -= str.Length;
            CurrentColumn += len;
            // The result reports whether characters remain after the skip, not whether any blank
            // was skipped.
            IsLineEnd = CurrentColumn >= LineLength;
            return !IsLineEnd;
        }
        /// <summary>
        /// 行内の文字を指定した数だけ飛ばす
        /// </summary>
        /// <param name="count">飛ばす数</param>
        /// <returns>飛ばせる文字があったらtrue</returns>
        public bool SkipChar(int count = 1)
        {
            // A finished line ignores further skips and returns false. A negative count moves the
            // column back but is clamped at 0.
            if (!IsLineEnd)
            {
                // With "abc" at column 2, SkipChar(1) makes the column 3, which ends the line and
                // returns false.
                CurrentColumn += count;
                if (this.CurrentColumn < 0)
                {
                    CurrentColumn = 0;
                    return true;
                }
                else if (this.CurrentColumn < this.CurrentLineText.Length)
                {
                    return true;
                }
                else { IsLineEnd = true; }
            }
            return false;
        }
        /// <summary>
        /// 行内から文字列を読み取る
        /// </summary>
        /// <param name="count">0ならすべて取得する</param>
        public string ReadLine(int count = 0)
        {
            // A count of 0 returns everything from the column to the end and finishes the line. A
            // negative count returns null without moving.
            if (IsLineEnd || count < 0) { return null; }
            else if (count == 0)
            {
                var ret = this.CurrentColumn == 0 ? this.CurrentLineText : this.CurrentLineText.Substring(CurrentColumn);
                CurrentColumn = CurrentLineText.Length;
                IsLineEnd = true;
                return ret;
            }
            else
            {
                // The count is clamped to the characters left. With "hello" at column 1,
                // ReadLine(3) gives "ell" and column 4; a following ReadLine(5) clamps to 1, gives
                // "o" and ends the line.
                count = Math.Min(count, this.Length);
                // This branch is reachable only on an empty line that has not yet been marked as
                // ended.
                if (count == 0) { return ""; }
                var ret = this.CurrentLineText.Substring(this.CurrentColumn, count);
                this.CurrentColumn += count;
                if (this.CurrentColumn >= this.CurrentLineText.Length)
                {
                    IsLineEnd = true;
                }
                return ret;
            }
        }
        /// <summary>
        /// 行内の文字列が与えた文字列と一致するか判定する
        /// </summary>
        /// <param name="str">判定したい文字列</param>
        public bool Compare(string str)
        {
            // This is a prefix test at the current column and never advances the cursor.
            if (this.IsLineEnd) { return false; }
            var len = this.Length;
            if (str.Length > len) return false;
            var lhs = str.AsSpan();
            var rhs = CurrentLineText.AsSpan(CurrentColumn, lhs.Length);
            return lhs.SequenceEqual(rhs);
        }

        /// <summary>
        /// 行内の文字列をintとして読み取る
        /// </summary>
        public bool TryReadInt(out int value)
        {
            // The column is saved so that digits that do not parse as an int, for example eleven
            // digits, leave the cursor untouched.
            var column = this.CurrentColumn;
            if (this.TryReadNumberString(out var number))
            {
                if (int.TryParse(number, out var ret))
                {
                    value = ret;
                    // TryReadNumberString does not update IsLineEnd, so it is recomputed here
                    // after the digits are consumed. For example, "123abc" gives 123 and column 3.
                    IsLineEnd = CurrentColumn >= CurrentLineText.Length;
                    return true;
                }
            }
            this.CurrentColumn = column;
            value = 0;
            return false;
        }
        public bool TryReadNumber(out object value, bool canFloatValue = false)
        {
            value = null;
            var column = this.CurrentColumn;
            if (TryReadNumberString(out var number))
            {
                // Int is tried before long, so "3000000000", which exceeds int, comes back boxed
                // as a long. If neither parse succeeds, value stays null and the column is
                // restored.
                if (int.TryParse(number, out var ret))
                {
                    value = ret;
                }
                else if(long.TryParse(number, out var ret2))
                {
                    value = ret2;
                }
                else if(canFloatValue) { }
                if(value != null)
                {
                    IsLineEnd = CurrentColumn >= CurrentLineText.Length;
                    return true;
                }
            }
            this.CurrentColumn= column;
            return false;
        }
        /// <summary>
        /// 行内の文字列を数値として読み取る
        /// </summary>
        public bool TryReadNumberString(out ReadOnlySpan<char> value)
        {
            // Only digits accepted by IsAsciiDigit are consumed, so a sign or decimal point stops
            // the read.
            var startColumn = CurrentColumn;
            var len = CurrentLineText?.Length ?? 0;
            while(!IsLineEnd)
            {
                // The pre-increment means a digit in the last position leaves the column equal to
                // the line length. For example, "42" ends at column 2 with the span "42", but
                // IsLineEnd is not set here.
                if (CurrentChar.IsAsciiDigit() && (++CurrentColumn < len)) continue;
                break;
            }
            len = CurrentColumn - startColumn;
            if(len > 0) {
                value = CurrentLineText.AsSpan(startColumn, len);
                return true;
            }
            else
            {
                this.CurrentColumn = startColumn;
                value = default;
                return false;
            }
        }

        /// <summary>
        /// 行内から文字列を読み取る
        /// </summary>
        public ReadOnlySpan<char> ReadLetterString() => ReadString((ch) => char.IsLetter(ch));
        /// <summary>
        /// 行内から文字列を読み取る
        /// </summary>
        public ReadOnlySpan<char> ReadLetterOrDigitString() => ReadString((ch) => char.IsLetterOrDigit(ch));
        /// <summary>
        /// 行内から文字列を読み取る
        /// </summary>
        public ReadOnlySpan<char> ReadString(Func<char, bool> func)
        {
            // Returns an empty span when the first character fails the predicate. It still
            // refreshes IsLineEnd, so a column already at the end is marked finished.
            if (IsLineEnd || !func(this.CurrentChar))
            {
                IsLineEnd = CurrentColumn >= LineLength;
                return null;
            }
            var start = CurrentColumn;
            var len = this.CurrentLineText.Length;
            // The loop stops at the first failing character or at the end of the line. For
            // example, letters from "abc1" give "abc" with the column on '1'.
            while(func(currentChar)) {
                if (++CurrentColumn >= len)
                {
                    IsLineEnd = true;
                    break;
                }
            }
            return CurrentLineText.AsSpan(start, CurrentColumn - start);
        }

        public ReadOnlySpan<char> ReadBracketString(bool canEscape = true)
        {
            // Without an explicit bracket, only a double or single quote can open, and the same
            // quote closes.
            var ch = CurrentChar;
            switch(ch)
            {
                case '"':
                case '\'':
                    break;
                default: return null;
            }
            return ReadBracketString(ch, ch, canEscape);
        }
        public ReadOnlySpan<char> ReadBracketString(char bracketChar, bool canEscape = true)
        {
            // Looks up the closing partner, so '「' reads up to '」'.
            if(bracketPairs.TryGetValue(bracketChar, out var end))
            {
                return ReadBracketString(bracketChar, end, canEscape);
            }
            return ReadBracketString(bracketChar, bracketChar, canEscape);
        }
        /// <summary>
        /// 行内から括弧でくくられた文字を読み取る
        /// </summary>
        /// <param name="bracketChar">括弧文字</param>
        /// <param name="canEscape">エスケープできる文字のは\だけ</param>
        public ReadOnlySpan<char> ReadBracketString(char bracketStartChar, char bracketEndChar, bool canEscape = true)
        {
            // The returned span excludes both brackets, and escape backslashes stay in it as
            // written. For example, "a\"b" followed by text returns a\"b with the column just past
            // the closing quote.
            if (IsLineEnd) { return null; }
            var start = CurrentColumn;
            var len = CurrentLineText.Length;
            var isEscape = false;
            if (CurrentChar != bracketStartChar)
            {
                return null;
            }
            ++CurrentColumn;
            while (CurrentColumn < len)
            {
                var ch = this.currentChar;
                if (ch == bracketEndChar)
                {
                    if (!isEscape) break;
                    isEscape = false;
                }
                else
                {
                    // A backslash toggles the escape flag, so "\\" cancels itself and only an odd
                    // run of backslashes protects the next end character.
                    if (ch == '\\' && canEscape)
                    {
                        isEscape = !isEscape;
                    }
                    else isEscape = false;
                }
                ++CurrentColumn;
            }
            IsLineEnd = CurrentColumn >= len;
            // If the loop ran to the end of the line, CurrentChar is '\0' and fails this test. The
            // read is then undone, including the IsLineEnd that was just set.
            if (CurrentChar != bracketEndChar)
            {
                CurrentColumn = start;
                IsLineEnd = false;
                return null;
            }
            var bracketStart = start + 1;
            len = CurrentColumn - bracketStart;
            // Steps past the closing bracket; SkipChar also ends the line if that bracket was the
            // last character.
            SkipChar(1);
            return CurrentLineText.AsSpan(bracketStart, len);
        }

        /// <summary>
        /// タグを読み取る
        /// </summary>
        public TagText ReadTagString()
        {
            // The tag reader starts at this helper's current column and consumes the tag from it.
            // On failure it restores the column, and null is returned.
            var tag = new TextReadHelperTag(this);
            return tag.Read() ? tag : null;
        }

        /// <summary>
        /// Marks the state as holding no line at all, which TextReadHelper relies on before its
        /// first ReadNextLine.
        /// </summary>
        protected void InitializeLine()
        {
            CurrentLineText = null;
            IsLineEnd = true;
            CurrentColumn= 0;
        }
    }
}
