/*
 * Provides the save-data file layer: callers get an instance from Create, then read or write byte
 * or UTF-8 text files, and check, time, delete, move or copy them by name relative to a save
 * directory. The base class supplies the text helpers and default results (null, false or
 * DateTime.MinValue) that platform subclasses override. SaveIOSwitch inherits those defaults, and
 * SaveIOPS4 returns the same values from its overrides. All instances share the static SavePath.
 * Each SaveIOWindows or SaveIOAndroid constructor overwrites it, so the most recently constructed
 * one decides where every instance reads and writes.
 */
using System;
using System.IO;
using System.Text;
using DalraDor;
using UnityEngine;
using UnityEngine.SceneManagement;
using DalraDor.Config;

namespace DalraDor.Save
{
    /// <summary>
    /// Input/Output for Save/Load.
    /// </summary>
    public class SaveIO : IDisposable
    {
        /// <summary>
        /// Access kinds a caller can request from Create; SaveTime passes Read when loading its
        /// list and Write when saving it.
        /// </summary>
        public enum AccessMode
        {
            Read = 0,
            Write = 1,
            ReadWrite = 2,
            NoMount = 3
        }

        /// <summary>
        /// Directory that every file name is combined with. It is static and so shared by all
        /// SaveIO objects; constructing a SaveIOWindows or SaveIOAndroid replaces it for everyone.
        /// </summary>
        protected static string SavePath;

        /// <summary>
        /// Title, subtitle, detail text and icon path describing a save, handed to
        /// WriteSaveInformation; with the overrides shown here that call returns false on every
        /// platform class.
        /// </summary>
        public struct SaveInfo
        {
            public string Title;
            public string SubTitle;
            public string Detail;
            public string IconPath;
        }

        /// <summary>
        /// Name passed as the dir argument for system-wide data such as SaveTime's slot-time list.
        /// </summary>
        public static string GetSystemSettingName()
        {
            return "SystemSetting";
        }

        /// <summary>
        /// Builds the file name of save slot dataNo, zero-padded to at least four digits: 7 gives
        /// savedata0007, while 12345 gives savedata12345 because D4 sets only a minimum width.
        /// </summary>
        public static string GetSaveDataName(int dataNo)
        {
            return string.Format("savedata{0:D4}", dataNo);
        }

        /// <summary>
        /// Same padding as GetSaveDataName for a slot's preview file: 3 gives previewdata0003.
        /// </summary>
        public static string GetPreviewDataName(int dataNo)
        {
            return string.Format("previewdata{0:D4}", dataNo);
        }

        /// <summary>
        /// Factory used instead of a constructor; it returns a SaveIOWindows in every case, whose
        /// constructor sets SavePath from the config.
        /// </summary>
        public static SaveIO Create(string dir = null, AccessMode accessMode = AccessMode.ReadWrite)
        {
            return new SaveIOWindows(dir, accessMode);
        }

        /// <summary>
        /// Application-shutdown hook with an empty body.
        /// </summary>
        public static void DestroyApplication()
        {
        }

        /// <summary>
        /// Base constructor does no work; subclasses set SavePath themselves.
        /// </summary>
        public SaveIO(string dir, AccessMode accessMode)
        {
        }

        /// <summary>
        /// Subclasses override this and chain to it; the base holds nothing to release.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Load bytes from file.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="withHash">if use hash then check it</param>
        /// <returns>Returns the read bytes if successful, otherwise null</returns>
        public virtual byte[] ReadBytes(string filename, bool withHash = true)
        {
            // Default result for a class without file access: null means the read failed, and
            // ReadString passes that on.
            return null;
        }

        /// <summary>
        /// Save bytes to file.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="writeData">if success write bytes from this parameter</param>
        /// <param name="withHash">write for hash if it is true</param>
        /// <returns>Returns false if it failed otherwise return true</returns>
        public virtual bool WriteBytes(string filename, byte[] writeData, bool withHash = true)
        {
            // Default reports failure, so WriteString returns false too.
            return false;
        }

        /// <summary>
        /// Load from the file in text format.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="withHath">if use hash then check it</param>
        /// <returns>Returns the read text if successful, otherwise null</returns>
        public string ReadString(string filename, bool withHath = true)
        {
            // A null or empty name yields null before storage is touched.
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }
            // The hash flag is forwarded unchanged; any null from ReadBytes, such as a failed read
            // or hash check per its contract, is returned as null.
            var readedBuffer = ReadBytes(filename, withHath);
            if (readedBuffer == null)
            {
                return null;
            }
            // Decodes the whole buffer as UTF-8; an empty file gives an empty string, not null.
            return System.Text.Encoding.UTF8.GetString(readedBuffer, 0, readedBuffer.Length);
        }

        /// <summary>
        /// Save text as file.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="writeText">text write for it</param>
        /// <param name="widthHash">use hash if it is TRUE, otherwise only text</param>
        public bool WriteString(string filename, string writeText, bool widthHash = true)
        {
            // An empty name or null text fails without writing, but an empty string is still
            // written, as zero bytes.
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }
            if (writeText == null)
            {
                return false;
            }
            // Text is stored as UTF-8 bytes, matching what ReadString decodes, and the hash flag
            // goes straight to WriteBytes.
            var write_buffer = Encoding.UTF8.GetBytes(writeText);
            return WriteBytes(filename, write_buffer, widthHash);
        }

        /// <summary>
        /// Default reports that no save description was written.
        /// </summary>
        public virtual bool WriteSaveInformation(SaveInfo saveInfo)
        {
            return false;
        }

        /// <summary>
        /// Check to exist file.
        /// </summary>
        public virtual bool IsExist(string filename)
        {
            // Default reports every file as missing.
            return false;
        }

        /// <summary>
        /// Get file write time.
        /// </summary>
        public virtual DateTime GetTime(string filename)
        {
            // DateTime.MinValue stands for no known time, the same value SaveTime.GetTime returns
            // for an unknown slot.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Delete the file with the specified filename.
        /// </summary>
        public virtual bool Delete(string filename)
        {
            // Default reports that nothing was deleted.
            return false;
        }

        /// <summary>
        /// Move to rename the file.
        /// </summary>
        public virtual bool Move(string from, string to)
        {
            // Default reports that nothing was moved.
            return false;
        }

        /// <summary>
        /// Copy a file.
        /// </summary>
        public virtual bool Copy(string from, string to)
        {
            // Default reports that nothing was copied.
            return false;
        }

        /// <summary>
        /// Default reports the storage as intact.
        /// </summary>
        public virtual bool IsBroken()
        {
            return false;
        }
    }

    /// <summary>
    /// For Windows.
    /// </summary>
    public class SaveIOWindows : SaveIO
    {
        /// <summary>
        /// The path comes from the config's SaveInfo.SavePath, falling back to %APP%/savedata when
        /// that is empty; ConfigData expands the macro before the result is stored in the shared
        /// SavePath.
        /// </summary>
        public SaveIOWindows(string dir, AccessMode accessMode) : base(dir, accessMode)
        {
            string path = SingletonClass<ConfigData>.Instance.SaveInfo.SavePath;
            if (string.IsNullOrEmpty(path))
            {
                path = "%APP%/savedata";
            }

            SavePath = SingletonClass<ConfigData>.Instance.ExpandPathMacro(path);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override byte[] ReadBytes(string filename, bool withHash = true)
        {
            // Utility.BinaryFile does the disk I/O; withHash picks LoadWithHash over plain Load,
            // mirroring the choice in WriteBytes.
            var file = new Utility.BinaryFile(Path.Combine(SavePath, filename));
            if (withHash)
            {
                return file.LoadWithHash();
            }
            return file.Load();
        }

        public override bool WriteBytes(string filename, byte[] writeData, bool withHash = true)
        {
            // Same path building as ReadBytes; the bool returned comes straight from BinaryFile.
            var file = new Utility.BinaryFile(Path.Combine(SavePath, filename));
            if (withHash)
            {
                return file.SaveWithHash(writeData);
            }
            return file.Save(writeData);
        }

        public override bool IsExist(string filename)
        {
            FileInfo fileinfo = new FileInfo(Path.Combine(SavePath, filename));
            // The loop runs at most once and acts as an if: an existing entry returns true unless
            // it is a directory, in which case break falls through to false.
            while (fileinfo.Exists)
            {
                FileAttributes attr = fileinfo.Attributes;
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    break;
                }

                return true;
            }
            return false;
        }

        public override DateTime GetTime(string filename)
        {
            // Checked first, so a missing file or a directory yields DateTime.MinValue; otherwise
            // the last write time is returned in local time.
            if(!IsExist(filename))
            {
                return DateTime.MinValue;
            }

            return System.IO.File.GetLastWriteTime(Path.Combine(SavePath, filename));
        }

        public override bool Delete(string filename)
        {
            // Only an existing non-directory file is deleted; anything else returns false without
            // calling File.Delete.
            if(IsExist(filename))
            {
                System.IO.File.Delete(Path.Combine(SavePath, filename));
                return true;
            }
            return false;
        }

        public override bool Move(string from, string to)
        {
            // Without a source file nothing is touched and false is returned.
            if (IsExist(from))
            {
                // 上書きの場合は退避して移動して戻す
                bool isOverwrite = false;
                var fromPath = Path.Combine(SavePath, from);
                var toPath = Path.Combine(SavePath, to);
                // Fixed parking name in the same directory; File.Move throws if a file with this
                // name is already there.
                var tempFileName = Path.Combine(SavePath, "__exchangetmp__.dat");
                // When the target exists, the three moves swap the two files: with from=a and
                // to=b, b is parked as the temp file, a becomes b, and the old b becomes a. With
                // no target, this is a plain rename.
                if (IsExist(to))
                {
                    System.IO.File.Move(toPath, tempFileName);
                    isOverwrite = true;
                }

                System.IO.File.Move(fromPath, toPath);

                if (isOverwrite)
                {
                    System.IO.File.Move(tempFileName, fromPath);
                }

                return true;
            }

            return false;
        }

        public override bool Copy(string from, string to)
        {
            if (IsExist(from))
            {
                // The true argument overwrites an existing target; the source stays in place.
                System.IO.File.Copy(Path.Combine(SavePath, from), Path.Combine(SavePath, to), true);
                return true;
            }

            return false;
        }

        public override bool IsBroken()
        {
            // Desktop storage is always reported as intact.
            return false;
        }
    }

    /// <summary>
    /// For Sony PS4.
    /// </summary>
    public class SaveIOPS4 : SaveIO
    {
        /// <summary>
        /// Every PS4 member returns the same values as the base class, so it reads nothing, writes
        /// nothing and reports no files.
        /// </summary>
        public SaveIOPS4(string dir, AccessMode accessMode) : base(dir, accessMode)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override byte[] ReadBytes(string filename, bool withHash = true)
        {
            return null;
        }

        public override bool WriteBytes(string filename, byte[] writeData, bool withHash = true)
        {
            return false;
        }

        public override bool WriteSaveInformation(SaveInfo saveInfo)
        {
            return false;
        }

        public override bool IsExist(string filename)
        {
            return false;
        }

        private bool IsExistFolder(string folder)
        {
            return false;
        }

        public override DateTime GetTime(string filename)
        {
            return DateTime.MinValue;
        }

        public override bool Delete(string filename)
        {
            return false;
        }

        public override bool Move(string from, string to)
        {
            return false;
        }

        public override bool Copy(string from, string to)
        {
            return false;
        }

        public override bool IsBroken()
        {
            return false;
        }

    }

    /// <summary>
    /// For Switch.
    /// </summary>
    class SaveIOSwitch : SaveIO
    {
        public static void _DestroyApplication()
        {
        }

        /// <summary>
        /// The Switch class adds a static shutdown hook with an empty body and inherits every base
        /// default, so its file calls return null, false or DateTime.MinValue.
        /// </summary>
        public SaveIOSwitch(string dir, AccessMode accmode) : base(dir, accmode) { }
    }

    /// <summary>
    /// For Android.
    /// </summary>
    public class SaveIOAndroid : SaveIO
    {
        /// <summary>
        /// Android keeps saves directly in Unity's persistentDataPath, replacing the shared
        /// SavePath, and logs the path.
        /// </summary>
        public SaveIOAndroid(string dir, AccessMode accessMode) : base(dir, accessMode)
        {
            SavePath = Application.persistentDataPath;

            Debug.Log("SavePath : " + SavePath);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override byte[] ReadBytes(string filename, bool withHash = true)
        {
            // GetFilePath reduces the name to SavePath plus its bare file name before BinaryFile
            // opens it.
            var file = new Utility.BinaryFile(GetFilePath(filename));
            if (withHash)
            {
                return file.LoadWithHash();
            }
            return file.Load();
        }

        public override bool WriteBytes(string filename, byte[] writeData, bool withHash = true)
        {
            var file = new Utility.BinaryFile(GetFilePath(filename));
            if (withHash)
            {
                return file.SaveWithHash(writeData);
            }
            return file.Save(writeData);
        }

        public override bool IsExist(string filename)
        {
            FileInfo fileinfo = new FileInfo(GetFilePath(filename));
            while (fileinfo.Exists)
            {
                FileAttributes attr = fileinfo.Attributes;
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    break;
                }

                return true;
            }
            return false;
        }

        public override DateTime GetTime(string filename)
        {
            string filePath = GetFilePath(filename);
            // filePath is already full; IsExist resolves it again through GetFilePath to the same
            // path, because Path.GetFileName strips the directory prefix.
            if (!IsExist(filePath))
            {
                return DateTime.MinValue;
            }

            return System.IO.File.GetLastWriteTime(filePath);
        }

        public override bool Delete(string filename)
        {
            string filePath = GetFilePath(filename);
            if (IsExist(filePath))
            {
                System.IO.File.Delete(filePath);
                return true;
            }
            return false;
        }

        public override bool Move(string from, string to)
        {
            // Both names are resolved up front, and the later IsExist calls re-resolve them to the
            // same paths; the swap-on-overwrite sequence matches the Windows version.
            from = GetFilePath(from);
            to = GetFilePath(to);
            if (IsExist(from))
            {
                // 上書きの場合は退避して移動して戻す
                bool isOverwrite = false;
                // The parking file sits beside the saves under a fixed name.
                var tempFileName = GetFilePath("__exchangetmp__.dat");
                if (IsExist(to))
                {
                    System.IO.File.Move(to, tempFileName);
                    isOverwrite = true;
                }

                System.IO.File.Move(from, to);

                if (isOverwrite)
                {
                    System.IO.File.Move(tempFileName, from);
                }

                return true;
            }

            return false;
        }

        public override bool Copy(string from, string to)
        {
            from = GetFilePath(from);
            to = GetFilePath(to);
            if (IsExist(from))
            {
                // Overwrites any existing target.
                System.IO.File.Copy(from, to, true);
                return true;
            }

            return false;
        }

        public override bool IsBroken()
        {
            return false;
        }

        /// <summary>
        /// Keeps only the last path segment and joins it with '/': sub/savedata0001 becomes
        /// SavePath/savedata0001, so folder parts in names are dropped.
        /// </summary>
        string GetFilePath(string filename)
        {
            var file = Path.GetFileName(filename);
            return string.Format("{0}/{1}", SavePath, file);
        }
    }
}
