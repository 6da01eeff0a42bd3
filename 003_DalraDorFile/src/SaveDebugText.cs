/*
 * Collects lines of debug text, each prefixed with one tab per nesting level. IncrementIndent and
 * DecrementIndent bracket nested output, and Add applies the current prefix.
 */
using System.Collections.Generic;

namespace DalraDor.File
{
    /// <summary>
    /// セーブデータのデバッグ文字列を作る
    /// </summary>
    public class SaveDebugText
    {
        public List<string> Text {get; private set; } = new List<string>();
        private int indentLevel;
        private string indentString = "";

        public void Clear()
        {
            Text.Clear();
            indentLevel = 0;
        }

        public void IncrementIndent()
        {
            indentLevel++;
            indentString = new string('\t', indentLevel);
        }

        public void DecrementIndent()
        {
            // Never drops below zero: an extra decrement resets to an empty prefix instead of
            // failing.
            if (--indentLevel > 0)
            {
                indentString = new string('\t', indentLevel);
            }
            else
            {
                indentLevel = 0;
                indentString = "";
            }
        }

        public void Add(string text)
        {
            Text.Add(indentString + text);
        }
    }
}
