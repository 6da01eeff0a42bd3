/*
 * Keeps a record of local files with their size and MD5 hash, persisted as download.json through
 * Unity's JsonUtility. instSet is the working dictionary keyed by file name, and installList is
 * the serializable list form; Load fills the dictionary from the list, and Save rebuilds the list
 * from the dictionary. Add must come before SetSize or SetHash, which silently ignore names that
 * have not been added.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace DalraDor.AddOn
{
    public class InstallInfo
    {
        [Serializable]
        public class InstallNode {
            [SerializeField]
            public String filename;
            public Byte[] hash;
            public int size;
        }

        [Serializable]
        public class InstallList {
            [SerializeField]
            public List<InstallNode>    install;
        }

        private InstallList             installList = new InstallList();

        public Dictionary<String, InstallNode>  instSet = new Dictionary<string, InstallNode>();


        public void Clear()
        {
            // install is not created at construction, so it can still be null here.
            if (installList.install != null)
                installList.install.Clear();
            instSet.Clear();
        }

        public void Add(String file)
        {
            // Adding a name that is already present keeps the existing node with its size and
            // hash.
            if (!instSet.ContainsKey(file)) {
                InstallNode node = new InstallNode();
                node.filename = file;
                node.hash = null;
                node.size = 0;
                instSet.Add(file, node);
            }
        }

        public void SetHash(String file, Byte[] hash)
        {
            if (instSet.ContainsKey(file)) {
                InstallNode node = instSet[file];
                // The node keeps its own copy of the bytes, so later changes to the caller's array
                // do not alter the record.
                node.hash = new byte[hash.Length];
                for (int i = 0; i < hash.Length; i++)
                    node.hash[i] = hash[i];
            }
        }

        public void SetSize(String file, int size)
        {
            if (instSet.ContainsKey(file)) {
                InstallNode node = instSet[file];
                node.size = size;
            }
        }

        public bool Load()
        {
            // Returns false when the file cannot be read or parsed; then instSet is left as it
            // was, which for a fresh instance means empty.
            string text = FileAcc.Read("download.json");
            if (text == null)
                return false;

            try {
                installList = JsonUtility.FromJson<InstallInfo.InstallList>(text);
                ToInstSet();
                return true;
            }
            catch {
                return false;
            }
        }

        private void ToInstSet()
        {
            instSet.Clear();
            foreach (var node in installList.install) {
                // A repeated file name makes Dictionary.Add throw, which Load reports as false.
                instSet.Add(node.filename, node);
            }
        }

        public bool Save()
        {
            ToInstList();
            var text = JsonUtility.ToJson(installList);
            return FileAcc.Write("download.json", text);
        }

        private void ToInstList()
        {
            // Both levels are created if absent so Save works even when Load never succeeded.
            if (installList == null)
                installList = new InstallList();
            if (installList.install == null)
                installList.install = new List<InstallNode>();
            installList.install.Clear();
            // The saved order is whatever order the dictionary enumerates.
            foreach (var node in instSet.Values) {
                installList.install.Add(node);
            }
        }
    }
}
