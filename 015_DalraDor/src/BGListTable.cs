/*
 * Loads a comma-separated table through FileManager's "TABLE" source and exposes it as a grid
 * indexed by place (row) and time (column). Only lines whose first field is "○" and that have at
 * least two fields become rows. The first two fields are dropped, so column 0 holds the third
 * field. GetFile returns null for a place or time past the end of the grid.
 */
using System.Collections.Generic;
using System.IO;
using DalraDor.File;

namespace DalraDor
{

    public class BGListTable
    {
        private List<List<string>> BgTable = new List<List<string>>();

        public void LoadTable(string tableFile)
        {
            // あったら読み込み
            System.String table = FileManager.Instance.ReadString("TABLE", tableFile);
            // A missing table leaves the grid empty, so GetMax returns 0.
            if (table == null)
            {
                return;
            }

            StringReader reader = new StringReader(table);
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                string[] item = line.Split(',');
                if (item.Length < 2 || item[0] != "○")
                {
                    continue;
                }

                List<string> data = new List<string>();
                for (int i = 2; i < item.Length; ++i)
                {
                    data.Add(item[i]);
                }

                this.BgTable.Add(data);
            }
        }

        public int GetMax()
        {
            return this.BgTable.Count;
        }

        public string GetFile(int place, int time)
        {
            if (this.BgTable.Count <= place)
            {
                return null;
            }

            if (this.BgTable[place].Count <= time)
            {
                return null;
            }
            
            return this.BgTable[place][time];
        }
    }

}
