/*
 * Keeps a map from item index to title in index order, raises a flag whenever an index not seen
 * before appears, and turns the map to and from tab-separated text for saving. Callers read the
 * flag with IsApend and reset it with ClearApend. Import throws away the current entries before it
 * parses.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalraDor
{
    /// <summary>
    /// CS2 の辞書 (dic_reg で出てきた項目の番号と見出し)。グローバルセーブに文字列で残す
    /// </summary>
    public class Cs2Dictionary
    {
        /// <summary>SystemSetting.Dictionary の名前</summary>
        public string Name { get; private set; }

        /// <summary>
        /// The sorted map keeps Export in index order whatever order Appear ran in: indices 5 then
        /// 2 export with the 2 line first.
        /// </summary>
        private SortedDictionary<int, string> entries = new SortedDictionary<int, string>();

        /// <summary>前回の ClearApend から新しい項目が出てきたか</summary>
        private bool apend;

        public Cs2Dictionary(string name)
        {
            Name = name;
        }

        /// <summary>
        /// 項目 index (0 から) が見出し title で出てきた。初めての番号なら追加扱い
        /// </summary>
        public void Appear(string title, int index)
        {
            // A repeated index only replaces its title and leaves the flag as it was.
            if (!entries.ContainsKey(index))
            {
                apend = true;
            }
            entries[index] = title;
        }

        public bool IsApend()
        {
            return apend;
        }

        public void ClearApend()
        {
            apend = false;
        }

        /// <summary>
        /// 1 行に「番号 TAB 見出し」、番号順
        /// </summary>
        public string Export()
        {
            return string.Join("\n", entries.Select(pair => pair.Key + "\t" + pair.Value));
        }

        /// <summary>
        /// Export した文字列で置き換える。読めない行は飛ばす
        /// </summary>
        public void Import(string text)
        {
            entries.Clear();
            foreach (var line in text.Split('\n'))
            {
                var tab = line.IndexOf('\t');
                // tab > 0 rejects a line with no tab (-1) and one with nothing before its first
                // tab. Only the first tab splits, so a title may itself hold tabs.
                if (tab > 0 && int.TryParse(line.Substring(0, tab), out var index))
                {
                    entries[index] = line.Substring(tab + 1);
                }
            }
        }
    }
}
