/*
 * Keeps an in-memory tree of named folders and StreamFile entries that mirrors a zip archive's
 * '/'-separated paths. WriteZip walks the tree depth first, folders before files, and writes each
 * file under its joined path. ExtractCreate does the reverse, creating folders on demand as it
 * descends one path segment at a time, and Deserialize follows a path the same way to a file and
 * decodes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ProtoBuf;

namespace DalraDor.File
{
    public class StreamFolder
    {
        public Dictionary<string, StreamFolder> Folders { get; private set; } = new Dictionary<string, StreamFolder>();
        public Dictionary<string, StreamFile> Files { get; private set; } = new Dictionary<string, StreamFile>();
        
        public StreamFolder()
        {
        }
        
        public void Clear()
        {
            ClearFolder();
            ClearFile();
        }
        
        public void ClearFolder()
        {
            Folders.Clear();
        }
        
        public void ClearFile()
        {
            Files.Clear();
        }
        
        /// <summary>
        /// Every Add method leaves an existing entry of the same name untouched and reports failure
        /// with null or false.
        /// </summary>
        public StreamFolder AddFolder(string name)
        {
		    if (Folders.ContainsKey(name))
		        return null;
			StreamFolder sub = new StreamFolder();
            Folders[name] = sub;
			return sub;
        }
        public StreamFolder AddFolder(string name, StreamFolder folder)
        {
		    if (Folders.ContainsKey(name))
		        return null;
            Folders[name] = folder;
			return folder;
        }
        
        /// <summary>
        /// The entry name also serves as the disk path the file is read from when zipping.
        /// </summary>
        public StreamFile AddFile(string name)
		{
			if (Files.ContainsKey(name)) return null;;
			StreamFile file = new StreamFile(name);
			Files[name] = file;
			return file;
		}
        /// <summary>
        /// Stored under name, but its contents come from the disk file at path.
        /// </summary>
        public StreamFile AddFile(string name, string path)
        {
			if (Files.ContainsKey(name)) return null;
			StreamFile file = new StreamFile(path);
			Files[name] = file;
			return file;
        }
        /// <summary>
        /// The object is encoded now; if encoding fails, nothing is added.
        /// </summary>
        public StreamFile AddFile<T>(string name, T obj)
        {
			if (Files.ContainsKey(name)) return null;
			StreamFile file = new StreamFile(name);
			if (!file.Serialize(obj)) return null;
			Files[name] = file;
			return file;
        }
        
        
        public bool AddFile(ZipInputStream zip, ZipEntry entry, string name)
        {
			if (Files.ContainsKey(name)) return false;;
			StreamFile file = new StreamFile(name);
            if (file.ExtractCreate(zip, entry, name))
            {
                Files[name] = file;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// path is this level's folder inside the archive, and subfolders get "path/key" (just "key"
        /// when path is empty). Always
        /// returns true; results from individual entries are not collected.
        /// </summary>
        public bool WriteZip(ZipOutputStream zip, string path)
        {
            var result = true;
            foreach (var d in Folders)
            {
                var folderPath = string.IsNullOrEmpty(path) ? d.Key : path + "/" + d.Key;
                d.Value.WriteZip(zip, folderPath?? "");
            }
            foreach (var d in Files)
            {
                d.Value.WriteZip(zip, d.Key, path);
            }
            return result;
        }
        
        public bool ExtractCreate(ZipInputStream zip, ZipEntry entry, string path)
        {
            // Example: "a/b/c.bin" makes sure folder "a" exists, then "a" handles "b/c.bin", and
            // so on down to the file.
            var (parentFolderPath, childPath) = SplitPath(path);
            // A path ending in '/' splits to no child, so directory entries return false; for
            // "a/b/", folder "a" is created but "b" is not.
            if (childPath == null) return false;
            if (parentFolderPath != null)
            {
                if (!Folders.TryGetValue(parentFolderPath, out var _))
                    AddFolder(parentFolderPath);
                var parent = Folders[parentFolderPath];
                return parent.ExtractCreate(zip, entry, childPath);
            }
            if (entry.IsFile)
            {
                return AddFile(zip, entry, childPath);
            }
            // An entry that is not a file and has no '/' adds nothing yet still succeeds.
            return true;
        }
	
        public T Deserialize<T>(string path)
            where T : class, new()
        {
            // GetSubFolder descends one level and rewrites path to the remainder; the recursion
            // handles deeper levels.
            var currentFolder = GetSubFolder(ref path);
            if (path == null) return null;
            if (currentFolder != null)
            {
                return currentFolder.Deserialize<T>(path);
            }
            if(!Files.TryGetValue(path, out var file))
            {
                return null;
            }
            return file.Deserialize<T>();
        }

        public StreamFolder GetSubFolder(ref string path)
        {
            // Example: "a/x" returns folder "a" and sets path to "x"; "x" returns null and leaves
            // path as it is, so the caller looks in its own Files; a missing folder or a trailing
            // '/' sets path to null.
            var (folder, file) = SplitPath(path);
            if (file == null) {
                path = null;
                return null;
            }
            if (folder == null) return null;
            if(!Folders.TryGetValue(folder, out var sub))
            {
                path = null;
                return null;
            }
            path = file;
            return sub;
        }

        private (string, string) SplitPath(string path)
        {
            // Splits at the first '/' only, so "a/b/c" gives ("a", "b/c") and a name with no slash
            // gives (null, name).
            var split = path.IndexOf('/');
            var passName = "";
            if (split < 0) return (null, path);
            if (split + 1 >= path.Length) return (null, null);
            var folder = path.Substring(0, split);
            passName = path.Substring(split + 1);
            return (folder, passName);
        }
    }
}
