/*
 * Singleton holding game-wide state: read progress, viewed images, string and numeric variables
 * with a backup set, the base image and an optional dictionary. Initialize does the startup work.
 * It points VariableData at the global variable set, creates the configured save folder, sets the
 * window title, and loads the dictionary when SystemSetting names one. Update forwards to the base
 * image's CheckDestroy.
 */
using System.IO;
using System.Collections.Generic;
using DalraDor;
using DalraDor.Config;
using DalraDor.Script;
using DalraDor.Emote;
using DalraDor.Value;

namespace DalraDor
{

    public class GlobalData : SingletonClass<GlobalData>
    {
        public AlreadyReadInformation alreadyReadInformation = new AlreadyReadInformation();
        public AlreadyViewedImageList alreadyViewedImageList = new AlreadyViewedImageList();
        public StringVariable stringVariable = new StringVariable();
        public VariableSet globalVariableSet = new VariableSet(1024, 2048);
        public VariableSet globalVariableSetBackup = new VariableSet(1024, 2048);
        public IntMap intMap { get; set; } = new IntMap();
        public string sceneSelectFile;
        public ScriptTask loadedSceneTask;
        public EmoteManager emoteManager;

        public BaseImage baseImage = new BaseImage();

        public Cs2Dictionary dictionary;

        // ゲーム全体を通したデータの初期化
        public void Initialize()
        {
            // The base singleton setup runs before any of the config-dependent steps below.
            _Initialize();

            SingletonClass<VariableData>.Instance.Data.SetVariable(this.globalVariableSet);
            this.MakeSaveFolder(ConfigData.Instance.SaveFolder);
            SingletonClass<WinAPI>.Instance.SetWindowTitle(ConfigData.Instance.GameInformation.Title);

            if (!string.IsNullOrEmpty(ConfigData.Instance.SystemSetting.Dictionary))
            {
                this.dictionary = new Cs2Dictionary(ConfigData.Instance.SystemSetting.Dictionary);
            }
        }

        public void Update()
        {
            if (this.baseImage != null)
            {
                this.baseImage.CheckDestroy();
            }
        }

        private void MakeSaveFolder(string path)
        {
            // Paths shorter than three characters, and paths without a separator, create nothing.
            if (path.Length < 3)
            {
                return;
            }
            
            char[] delimiterChars = {'/', '\\'};
            var strs = path.Split(delimiterChars);
            if (strs.Length <= 1)
            {
                return;
            }

            string basePath = "";
            if (path[0] == '\\')
            {
                basePath = @"\\" + strs[0];
            }

            // For example, "C:/Game/Save" splits into C:, Game and Save. The loop starts from "C:"
            // and creates C:\Game and then C:\Game\Save on a backslash platform. The first segment
            // itself is never checked or created.
            basePath += strs[0];
            for (int i = 1; i < strs.Length; ++i)
            {
                // Each level is created in turn, joined with the platform's separator whatever
                // separator the path used.
                basePath += Path.DirectorySeparatorChar + strs[i];
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }
            }
        }
    }

}
