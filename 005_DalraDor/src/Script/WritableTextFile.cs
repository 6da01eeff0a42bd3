using System;

namespace DalraDor.Script
{
    /**
        書き込み可能なテキストクラス.
        一つのファイルをテキストデータとして扱い書き込みを可能とするクラス。
    */
    public class WritableTextFile : TextFile
    {
        /// <summary>
        /// The setter ignores indexes outside the existing lines, so it can replace lines but never
        /// adds them.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if (index < 0 || index >= textData.Count)
                    return null;
                return textData[index];
            }
            set
            {
                if (index >= 0 && index < textData.Count)
                    textData[index] = value;
            }
        }


        /// <summary>
        /// The lines are copied from the given file, so writes here leave that file unchanged.
        /// </summary>
        public WritableTextFile(TextFile textFile)
        {
            Clone(textFile);
        }
    }
}
