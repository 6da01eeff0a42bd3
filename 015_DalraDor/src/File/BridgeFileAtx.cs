/*
 * Loads one ATX image for the file cache and turns it into an AtxImageForTask. Load either reads
 * the bytes directly or, for an Addressable package, queues a BridgeUnityLoad whose callback ic
 * delivers them later; in both cases State ends as FileLoaded or Error. Expand builds and locks
 * the image from those bytes and releases the raw data, MainThreadProcess applies the image, and
 * Dispose unlocks it.
 */
using System.IO;
using System;

namespace DalraDor.File
{
    public class BridgeFileAtx : BridgeFileTag
    {
        public AtxImageForTask  AtxImage;
        public byte []          FileData;

        public override string FileKey
        {
            get
            {
                // The key is worked out once and cached for every later read.
                if (_FileKey == null)
                    _FileKey = GetBaseFileName();

                return _FileKey;
            }
        }

        private string      _FileKey;
        private string      scriptLabelName;


        public BridgeFileAtx(string path, string labelName) : base(path)
        {
            // Both later stages are switched on: Expand for decoding and MainThreadProcess for
            // applying the image.
            IsNeedExpand = true;
            IsNeedMainThreadProcess = true;

            this.scriptLabelName = labelName;
        }


        public override void Dispose()
        {
            if (AtxImage != null)
            {
                // Releases the lock taken in Expand when the image loaded.
                AtxImage.Unlock();
                AtxImage = null;
            }
            FileData = null;
        }

        private string GetAtxBaseName(string name)
        {
            // A name with a comma drops the commas of its first two parts: "Img,01" gives "Img01";
            // text after a second comma is dropped. A name without one comes back unchanged.
            int eIndex = name.IndexOf(',');
            if (eIndex < 0)
                return name;

            string[] strs = name.Split(',');
            return strs[0] + strs[1];
        }

        private string GetBaseFileName()
        {
            // The key is lowercase, so "Img,01" becomes "img01".
            var baseName = GetAtxBaseName(FilePath);
            if (baseName != null)
                return baseName.ToLower();

            var names = SingletonClass<FileManager>.Instance.GetAtxBaseNames(FilePath);

            FileTag tag = new FileTag("IMAGE", names[0]);
            var atxName = tag.GetExistFile(names);
            if (atxName == null)
                return FilePath.ToLower();

            return Path.GetFileNameWithoutExtension(atxName);
        }

        public override bool Load()
        {
            var fManager = SingletonClass<FileManager>.Instance;
            var fileKey = FileKey;

            // Direct loading sets State at once; the Addressable branch leaves it for ic, so a
            // true result here only means the request was made.
            if (fManager.GetPackageType(TagName, fileKey) != Package.PackageType.Addressable)
            {
                FileData = fManager.ReadBytes(TagName, fileKey);
                State = FileData != null ? States.FileLoaded : States.Error;
            }
            else
            {
                BridgeUnityLoad bridge = new BridgeUnityLoad("IMAGE", fileKey, ic);
                SingletonClass<FileCacheManager>.Instance.AddBridgeObject(bridge);
            }

            return true;
        }

        public override bool Expand()
        {
            if (!base.Expand())
                return false;


            AtxImage = new AtxImageForTask();
            AtxImage.AddName(scriptLabelName);
            // A failed decode leaves AtxImage null, and the raw bytes are released either way once
            // decoding has run.
            if (AtxImage.Load(FileData))
                AtxImage.Lock();
            else
                AtxImage = null;
            FileData = null;

            return true;
        }

        public override bool MainThreadProcess()
        {
            if (!base.MainThreadProcess())
                return false;

            // Nothing is applied when Expand produced no image.
            if (AtxImage != null)
                AtxImage.Apply();

            return true;
        }


        private void Log(string str)
        {
            SingletonClass<FileCacheManager>.Instance.AddBridgeObject(new TaskUtility.BridgeText(str));
        }

        private void ic(byte[] data)
        {
            // Null data from the Addressable load marks the file as an error.
            FileData = data;
            State = FileData != null ? States.FileLoaded : States.Error;
        }
    }
}
