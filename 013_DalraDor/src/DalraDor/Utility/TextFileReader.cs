using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalraDor.Utility
{
    public class TextFileReader
    {
        public List<string> Texts { get; private set; } = new List<string>();

        public StringUtility LineText { get; private set; }
        public int CurrentLine { get; private set; }
        public bool IsEnd { get; private set; }
        public TextFileReader(string path)
        {
            ReadFile(path);
        }
        public bool ReadNextLine()
        {
            if (!IsEnd)
            {
                // Once the lines are exhausted, CurrentLine is pinned to Texts.Count and LineText
                // keeps the last line read.
                if (++CurrentLine < Texts.Count)
                {
                    LineText = new StringUtility(Texts[CurrentLine]);
                    return true;
                }
                CurrentLine = Texts.Count;
                IsEnd = true;
            }
            return false;
        }

        private void Initialize()
        {
            Texts.Clear();
            IsEnd = false;
            CurrentLine = -1;
            // An empty StringUtility stands in before the first read, so LineText is never null.
            LineText = new StringUtility("");
        }
        private bool ReadFile(string path)
        {
            Initialize();
            try
            {
                using var sr = new StreamReader(path);
                while (sr.Peek() >= 0)
                {
                    Texts.Add(sr.ReadLine());
                }
            }
            catch(Exception)
            {
                // A read failure ends the reader straight away, so ReadNextLine returns false.
                // Lines added before the exception remain in Texts.
                IsEnd = true;
                return false;
            }
            return true;
        }
    }
}
