/*
 * Text data made from a file's text, split into lines and tagged with the file's name.
 */
using System.Collections.Generic;

namespace DalraDor.Script
{
    public class TextFile : TextData
    {
        public string FileName { get; protected set; }


        public TextFile(string fileName, string fileText)
        {
            FileName = fileName;

            textData = new List<string>();
            textData.AddRange(fileText.SplitToLine());

            CurrentLine = 0;
        }


        protected TextFile()
        {
        }

        /// <summary>
        /// The line list is copied into a new list, so edits to the copy do not change the source
        /// TextFile.
        /// </summary>
        protected void Clone(TextFile textFile)
        {
            FileName = textFile.FileName;
            CurrentLine = textFile.CurrentLine;
            textData = new List<string>(textFile.textData);
        }
    }
}
