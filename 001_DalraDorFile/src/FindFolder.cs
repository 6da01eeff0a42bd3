/*
 * Lists the files in one directory that match a name pattern. Find splits the path into folder and
 * file name, uses a wildcard when no file name is given, appends Extension to extensionless names,
 * and stores the direct matches in Paths.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using DalraDor;

namespace DalraDor.File
{
    public class FindFolder
    {
        public IReadOnlyList<string> Paths { get { return paths; } }

        List<string> paths;

        public string FolderPath { get; private set; }
        public string FilePath { get; private set; }
        public string Extension { get; private set; }
        public FindFolder() { }

        public int Find(string path)
        {
            // A new list is made on each call, so a Paths list held from an earlier call keeps its
            // contents. An empty path returns 0 but leaves FolderPath and FilePath from the
            // previous call.
            paths = new List<string>();
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }
            
            FolderPath = Path.GetDirectoryName(path);
            FilePath = Path.GetFileName(path);

            // ファイル名，拡張子が無い場合はパスは末尾 "/" の可能性も視野に入れてみよう。
            if (!string.IsNullOrEmpty(FilePath))
            {
                var extension = Path.GetExtension(FilePath);
                if (string.IsNullOrEmpty(extension))
                {
                    FilePath = AddExtension(FilePath);
                    path = Path.Combine(FolderPath, FilePath);
                }
            }
            else
            {
                // A path ending in a separator, such as "data/img/", has an empty file name and so
                // gets the "*" pattern, which matches every file when Extension is empty.
                FilePath = AddExtension(@"*");
                path = Path.Combine(FolderPath, FilePath);
            }

            // A bare name such as "foo" has an empty FolderPath, which Directory.Exists rejects,
            // so the count is 0. Only direct children of the folder are enumerated.
            if (Directory.Exists(FolderPath))
            {
                paths.AddRange(Directory.EnumerateFiles(FolderPath, FilePath));
            }            
            return paths.Count;
        }

        private string AddExtension(string fileName)
        {
            if (string.IsNullOrEmpty(Extension))
            {
                return fileName;
            }
            else
            {
                return fileName + "." + Extension;
            }
        }
    }
}
