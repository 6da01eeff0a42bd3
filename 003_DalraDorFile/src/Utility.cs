/*
 * Path string helpers that treat '/' and '\' alike, plus wrappers around directory creation and
 * listing that turn exceptions into false or null.
 */
using System;
using System.IO;

namespace DalraDor.File
{
    public class Utility
    {
        public static string NormalizePath(string srcPath)
        {
            return srcPath.Replace('\\', '/');
        }
        
        public static bool IsDirectoryPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            path = NormalizePath(path);
            return path[path.Length -1] == '/';
        }
        public static bool EqualsPath(string srcPath, string dstPath)
        {
            // The comparison ignores case and separator style, so "Data\A.xml" equals
            // "data/a.xml".
            srcPath = NormalizePath(srcPath).ToLower();
            dstPath = NormalizePath(dstPath).ToLower();
            return srcPath == dstPath;
        }

        public static bool CreateDir(string path, bool isDirPathOnly = false)
        {
            if (string.IsNullOrEmpty(path)) return false;
            path = NormalizePath(path);
            if (isDirPathOnly)
            {
                if (path[path.Length -1] != '/')
                    path += "/";
            }
            // Only prefixes that end in '/' are created, and the part after the last '/' is taken
            // as a file name; for example, "out/data/save.xml" creates "out/" and "out/data/".
            var len = path.Length;
            var start = 0;
            while (start < len)
            {
                var indexOf = path.IndexOf('/', start);
                if (indexOf < 0) return true;
                var pathParts = path.Substring(0, indexOf + 1);
                if (! Directory.Exists(pathParts))
                {
                    try {
                        Directory.CreateDirectory(pathParts);
                    }
                    catch {
                        return false;
                    }
                }
                start = indexOf + 1;
            }
            return true;
        }
        
        public static string GetRelativePath(string baseDir, string path)
        {
            if (string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(path) || baseDir.Length > path.Length)
                return null;
            var src = NormalizePath(baseDir).ToLower();
            var dst = NormalizePath(path).ToLower();
            
            var len = src.Length;
            // The match ignores case, but the result is cut from the original path and keeps its
            // case and separators; for example, base "C:/Game" and "c:\game\save\a.dat" give
            // "save\a.dat".
            if (src != dst.Substring(0,len)) return null;
            // The result is also null when nothing follows the base or its separator.
            if (len >= dst.Length) return null;
            if (dst[len] == '/')
            {
                if (++len >= dst.Length) return null;
            }
            return path.Substring(len);
        }
        
        public static string GetParentDir(string dir)
        {
            var seek = dir.LastIndexOf('/');
            // A trailing '/' is skipped, so the parent of "a/b/c/" is "a/b/", the same as for
            // "a/b/c"; backslashes are not recognised here.
            if (dir.Length - 1 == seek) 
                seek = dir.LastIndexOf('/',seek-1);
            if (seek < 0) return null;
            return dir.Substring(0, seek + 1);
        }

        public static string[] EnumerateFiles(string dir, string wildcard = "*",
            SearchOption? option = null)
        {
            try
            {
                // Without an option, the two-argument overload is used, which searches only the
                // top directory.
                return option != null ?  Directory.GetFiles(dir, wildcard, (SearchOption)option) : Directory.GetFiles(dir, wildcard);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
