/*
 * Loads a JSON table from a package file into DatabaseContent with Unity's JsonUtility. Each
 * column id from the Flag list is then mapped to its position. GetContent looks up a cell by
 * column id and row number and reads the int, float or string field, depending on the overload.
 * Each overload first sets the out value to 0 or "". It returns false when nothing was loaded, the
 * row is past the end or the id is unknown. A missing file or null text leaves the table unloaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.File;

namespace DalraDor
{

    /// <summary>
    /// Field names mirror the JSON keys, since JsonUtility matches by name. Flag lists the columns,
    /// Database lists the rows, and each row's db items are its cells.
    /// </summary>
    [Serializable]
    internal class DatabaseContent
    {
        [Serializable]
        public class FlagInfo
        {
            [SerializeField] public string id;
            public int type;
        }

        [Serializable]
        public class Item
        {
            [SerializeField] public int n;
            public float f;
            public string s;
        }

        [Serializable]
        public class Line
        {
            [SerializeField] public List<Item> db;
        }
        
        [SerializeField] public List<FlagInfo> Flag;
        [SerializeField] public List<Line> Database;
    }

    public class Database
    {
        private DatabaseContent database = null;
        private Dictionary<string, int> IDIndex = new Dictionary<string, int>();
        
        public Database(string databaseFilename)
        {
            // The file handle is disposed as soon as its text has been read.
            using (var file = PackageManager.Instance.SearchFile(databaseFilename, true))
            {
                if (file != null)
                {
                    var jsonData = file.ReadString();
                    if (jsonData != null)
                    {
                        this.database = JsonUtility.FromJson<DatabaseContent>(jsonData);
                    }
                }
            }

            if (this.database != null)
            {
                if (this.database.Flag != null)
                {
                    for (var n = 0; n < this.database.Flag.Count; ++n)
                    {
                        // A column's position in Flag is its index into each row's db list. For
                        // example, Flag [hp, name] gives name the index 1, so GetContent("name",
                        // 3, out string s) reads Database[3].db[1].s. A duplicate id makes Add
                        // throw.
                        IDIndex.Add(this.database.Flag[n].id, n);
                    }
                }
            }
        }

        ~Database()
        {
        }

        public bool GetContent(string id, int line, out int n)
        {
            n = 0;
            if (this.database?.Database == null || line >= this.database.Database.Count)
            {
                return false;
            }

            int index = SearchIDIndex(id);
            if (index < 0)
            {
                return false;
            }

            n = this.database.Database[line].db[index].n;
            return true;
        }
        public bool GetContent(string id, int line, out float f)
        {
            f = 0;
            if (this.database?.Database == null || line >= this.database.Database.Count)
            {
                return false;
            }

            int index = SearchIDIndex(id);
            if (index < 0)
            {
                return false;
            }

            f = this.database.Database[line].db[index].f;
            return true;
        }
        public bool GetContent(string id, int line, out string s)
        {
            s = "";
            if (this.database?.Database == null || line >= this.database.Database.Count)
            {
                return false;
            }
            
            int index = SearchIDIndex(id);
            if (index < 0)
            {
                return false;
            }

            s = this.database.Database[line].db[index].s;
            return true;
        }

        private int SearchIDIndex(string id)
        {
            if (!IDIndex.ContainsKey(id))
            {
                return -1;
            }

            return IDIndex[id];
        }
    }

}
