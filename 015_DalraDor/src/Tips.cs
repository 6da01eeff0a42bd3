/*
 * Loads a comma-separated table keyed by an integer ID in the first column, keeps the remaining
 * columns as a list of strings, and lets callers copy one ID's strings out.
 */
using System.Collections.Generic;

namespace DalraDor
{
    /// <summary>
    /// TIPS を扱うクラス
    /// </summary>
    internal class Tips
    {
        /// <summary>
        /// TIPS テーブルをロード
        /// </summary>
        public void LoadTable(string tableFile)
        {
            // Cleared first, so a missing file leaves an empty table rather than stale entries.
            TipsTable.Clear();

            string csv_file = File.FileManager.Instance.ReadString("TABLE", tableFile);
            if (csv_file == null)
                return;

            var reader = new System.IO.StringReader(csv_file);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] data = line.Split(new char[] { ',' });
                // A line needs an ID plus at least one field; for example "5,a,b" stores ["a","b"]
                // under 5.
                if (2 > data.Length)
                    continue;

                if (string.IsNullOrEmpty(data[0]))
                    continue;

                int id;
                if (!int.TryParse(data[0], out id))
                    continue;

                // The first line for an ID wins, and later duplicates are skipped.
                if (TipsTable.ContainsKey(id))
                    continue;

                // ID以外
                List<string> str_list = new List<string>();
                for (int i = 1; i < data.Length; i++)
                    str_list.Add(data[i]);

                TipsTable.Add(id, str_list);
            }
        }

        public bool Get(int id, List<string> output)
        {
            if (!TipsTable.ContainsKey(id))
                return false;

            // Appends to output without clearing it; for an unknown ID it returns false and leaves
            // output untouched.
            output.AddRange(TipsTable[id]);
            return true;
        }

        private Dictionary<int, List<string>> TipsTable = new Dictionary<int, List<string>>();
    }
}
