/*
 * Extends the single-line cursor of LineReadHelper to multi-line text. SetupString or SetupFile
 * loads the text into a StringReader, and ReadNextLine copies each next line into the base state
 * so the inherited read methods work on it. IsEnd tracks the whole text, while IsLineEnd tracks
 * the current line. After setup no line is loaded yet and IsLineEnd is true, so callers call
 * ReadNextLine or TryReadLine before reading characters.
 */
using System;
using System.IO;

namespace DalraDor.Utility
{
    public class TextReadHelper : LineReadHelper
    {
        private StringReader TextReader;
        /// <summary>
        /// すべての文章を読み終えたか
        /// </summary>
        public bool IsEnd {  get; internal set; }
        /// <summary>
        /// 現在の行数
        /// </summary>
        public int CurrentLineNumber { get; internal set; }

        public TextReadHelper() { InitializeText(); }
        public TextReadHelper(string text) 
        {
            InitializeText();
            SetupString(text);
        }
        public TextReadHelper(ReadOnlySpan<char> text) 
        {
            InitializeText();
            SetupString(text.ToString());
        }

        /// <summary>
        /// テキストファイルの初期化
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool SetupFile(string path)
        {
            try
            {
                var loader = new EncodingTextLoader();
                // LoadText returns null on failure, and StringReader rejects null by throwing. The
                // catch turns that into false, with IsEnd left true by InitializeText.
                var text = loader.LoadText(path);
                return SetupString(text);
            }
            catch(Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Both overloads are overridden so the base's one-line setup never runs here. Either call
        /// ends in InitializeReader with the full text.
        /// </summary>
        public override bool SetupString(ReadOnlySpan<char> lineText) => SetupString(lineText.ToString());
        /// <summary>
        /// テキストの初期化
        /// </summary>
        /// <param name="text"></param>
        public override bool SetupString(string text)
        {
            InitializeReader(text);
            return !IsEnd;
        }

        /// <summary>
        /// テキストの初期化
        /// </summary>
        private void InitializeText()
        {
            IsEnd = true;
            CurrentLineNumber = 0;
            InitializeLine();
        }

        /// <summary>
        /// リーダーの初期化
        /// </summary>
        /// <param name="text"></param>
        private void InitializeReader(string text)
        {
            InitializeText();
            TextReader = new StringReader(text);
            // Null or empty text counts as already finished, so ReadNextLine returns false
            // immediately.
            this.IsEnd = string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// 次の行を読む
        /// </summary>
        /// <returns>次があったらtrue</returns>
        public bool ReadNextLine()
        {
            if (IsEnd) { return false; }
            // The line number is 1-based after the first successful read and still advances on the
            // read that finds no more lines.
            ++CurrentLineNumber;
            CurrentLineText = TextReader.ReadLine();
            IsEnd = CurrentLineText == null;
            CurrentColumn = 0;
            // At the end of the text the line is also marked ended, so the inherited reads return
            // null or false.
            IsLineEnd = IsEnd;
            return !IsEnd;
        }
        /// <summary>
        /// 行の終わりに達していたら次の行を読み込む
        /// </summary>
        public bool TryReadLine()
        {
            // A partly consumed line is kept; only a finished one triggers loading the next.
            if (IsLineEnd)
            {
                return ReadNextLine();
            }
            return true;
        }
    }
}
