/*
 * Expands a list of paths into file paths. Existing files are kept as given, directories are
 * searched recursively for files that match the wildcard, and any other path is skipped silently.
 * Within each directory its own files come first, then each subdirectory in turn, depth first;
 * duplicates are not removed.
 */
using System.Collections.Generic;
using System.IO;

namespace DalraDor.Utility
{
    /// <summary>
    /// ファイル用のユーティリティ
    /// </summary>
    public class FileHelper
    {
        public static string[] GetFiles(string[] paths, string wildcard = "*.*")
        {
            var files = new List<string>();
            foreach (var path in paths)
            {
                // The wildcard applies only to directory contents; a file path given directly is
                // added even when it does not match.
                if (File.Exists(path))
                {
                    files.Add(path);
                }
                else if (Directory.Exists(path))
                {
                    GetDirFiles(files, path, wildcard);
                }
            }

            return files.ToArray();
        }

        static void GetFiles(List<string> files, string path, string wildcard = "*.*")
        {
            foreach (var file in Directory.EnumerateFiles(path, wildcard))
            {
                files.Add(file);
            }
        }

        static void GetDirFiles(List<string> files, string path, string wildcard = "*.*")
        {
            GetFiles(files, path, wildcard);

            // Recursion goes one level per subdirectory, so a directory's files are added before
            // anything beneath it.
            foreach (var subdir in Directory.EnumerateDirectories(path))
            {
                GetDirFiles(files, subdir, wildcard);
            }
        }
    }
}
