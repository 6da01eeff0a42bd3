/*
 * Parses a markup-style tag such as <name a="1">, </name> or <name/> from a LineReadHelper,
 * starting at its current column. It fills the name, open and close flags, attributes and raw text
 * of its TagText base. When parsing fails, Read returns false and puts the helper's column back
 * where the tag started. Some problems, such as a duplicate attribute, are only recorded with
 * AddError and still let the tag succeed.
 */
namespace DalraDor.Utility
{
    internal class TextReadHelperTag : TagText
    {
        private LineReadHelper text;
        private int startColmn;
        public TextReadHelperTag(LineReadHelper text)
        {
            this.text = text;
            // The starting column is captured once here and is both the restore point and the
            // start of the raw Text.
            this.startColmn = text.CurrentColumn;
            this.Clear();
        }
        /// <summary>
        /// 文字列からタグデータを読み取る
        /// </summary>
        public bool Read()
        {
            Clear();
            // A finished line fails without recording an error.
            if (this.text.IsLineEnd) { return false; }
            if (!ReadText())
            {
                // Parsing may have ended the line, so both the column and IsLineEnd are reset for
                // the caller's next attempt.
                this.text.CurrentColumn = this.startColmn;
                this.text.IsLineEnd = false;
                return false;
            }
            var text = this.text.CurrentLineText;
            var start= this.startColmn;
            var len = this.text.CurrentColumn - start;
            this.Text = text.Substring(start, len);
            return true;
        }
        private bool ReadText()
        {
            // <タグ名 属性1 = 値属性2="値"...>
            if (text.CurrentChar != '<')
            {
                this.AddError("タグの先頭が < で始まっていません");
                return false;
            }
            text.SkipChar();
            // A '/' right after '<' makes this a closing tag; otherwise it is an opening tag.
            if (text.CurrentChar == '/')
            {
                text.SkipChar();
                IsClose = true;
            }
            else
            {
                IsOpen = true;
            }
            // Tag names are letters only. For example, in <h1> the name is "h", and then '1' is
            // neither a space, '/' nor '>', so the tag fails as unclosed.
            var name = text.ReadLetterString();
            if (name == null)
            {
                AddError("タグ名が取得できません");
                return false;
            }
            while(!text.IsLineEnd)
            {
                // Attributes must be separated by blanks. Any other character after the name or a
                // value ends the attribute loop, and that character must then be '/' or '>'.
                if (!text.IsSpace) { break; } // 終端空白が来ないなら終了
                text.SkipSpace();
                var ch = text.CurrentChar;
                if (text.IsLineEnd || ch == '>' || ch == '/') { break; }
                // 属性名取得
                var attrName = text.ReadLetterString(); // 属性名取得
                if (attrName == null)
                {
                    AddError("タグ中に不正な文字があります");
                    return false;
                }
                if (text.CurrentChar != '=')
                {
                    AddError("属性の後に = がありません");
                    // The missing '=' is recorded but parsing continues. The blank check at the
                    // top of the loop then decides whether another attribute follows or the tag
                    // must end.
                    continue;
                }
                text.SkipChar();
                if (text.CurrentChar != '"')
                {
                    AddError("属性値が \" で括られていません ");
                    return false;
                }
                // 属性値読み取り
                var attrContent = text.ReadBracketString();

                if (attrContent == null)
                {
                    AddError("属性値が不正です");
                    return false;
                }
                var keyName = attrName.ToString();
                // The first value of a repeated attribute is kept and the repeat is only reported.
                if (this.attributes.ContainsKey(keyName))
                {
                    AddError($"属性 {keyName} が重複しています");
                }
                else this.attributes.Add(keyName, attrContent.ToString());
            }
            if (text.CurrentChar == '/') // 閉じタグ 
            {
                // A '/' before '>' on an opening tag marks it self-closing, leaving both IsOpen
                // and IsClose set. On a closing tag the same '/' is reported as an error but
                // skipped.
                if (IsClose)
                {
                    AddError("閉じタグが不正です");
                }
                else
                {
                    IsClose = true;
                }
                text.SkipChar();
            }

            if (text.CurrentChar != '>')
            {
                AddError("タグが閉じられていません");
                return false;
            }
            text.SkipChar();
            this.Name = name.ToString();
            IsOK = true;
            return true;
        }
        public override void AddError(string message)
        {
            base.AddError(message);
        }
    }

}
