/*
 * Holds a list of text lines and a cursor over them. Every out-of-range read returns null instead
 * of throwing, and any seek outside the lines parks the cursor at the line count.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Script
{
    public class TextData : ITextData
    {
        protected List<string> textData;

        public string this[int index]
        {
            get
            {
                if (index < 0 || index >= textData.Count)
                    return null;
                return textData[index];
            }
        }


        public TextData()
        {
            textData = new List<string>();
        }


        public int TextCount
        {
            get { return textData.Count; }
        }


        public int CurrentLine { get; protected set; }


        public bool IsEnd
        {
            get { return (CurrentLine < 0 || CurrentLine >= textData.Count); }
        }


        public string GetLine()
        {
            return this[CurrentLine];
        }


        public string GetLine(int index)
        {
            return this[index];
        }

        public bool GetLine(out string text)
        {
            text = GetLine();
            return (text != null);
        }


        /// <summary>
        /// A count of 0 takes the rest of the text, and a larger count is clipped. With 10 lines,
        /// GetLines(7, 5) returns 3 lines.
        /// </summary>
        public List<string> GetLines(int line, int count = 0)
        {
            if (line < 0 || line >= textData.Count)
                return null;

            if (count == 0)
                count = textData.Count - line;
            else
                count = Math.Min(count, textData.Count - line);

            List<string> Result = new List<string>();
            Result.AddRange(textData.GetRange(line, count));

            return Result;
        }



        public bool StepLine(int stepLine = 1)
        {
            return Seek(CurrentLine + stepLine);
        }

        /// <summary>
        /// Negative lines are treated like lines past the end: the cursor goes to the line count
        /// and the result is false.
        /// </summary>
        public bool Seek(int line)
        {
            CurrentLine = line;
            if (IsEnd)
            {
                CurrentLine = textData.Count;
                return false;
            }

            return true;
        }
    }
}
