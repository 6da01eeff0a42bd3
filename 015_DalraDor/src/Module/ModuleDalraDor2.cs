/*
 * Sets up and drives the scene-script game module. Initialize builds the VRAM areas from vram.xml,
 * creates the scene script model, subscribes to scene-change and label-jump events, builds a
 * hidden top mask plane and loads global save data, in that order. Scene loads and label jumps
 * arrive as events and end up on the main TaskCs2Scene, unless extension callbacks are registered,
 * which then take over completely. SaveInformation numbers the quick, auto and favorite-voice save
 * slots as wrapping rings and reaches the save manager through the static DalraDor2 instance, so
 * its searches need Initialize to have run first.
 */
using System;
using System.Collections.Generic;
using DalraDor.Script;
using DalraDor.Config;
using DalraDor.Module.DalraDor2;
using DalraDor.Module.Setting;

namespace DalraDor.Module
{
    public class ModuleDalraDor2 : ModuleBase
    {

        // ======================================================================
        //	プロパティ
        // ======================================================================
        public SaveManagerCS2 SaveManager { get; private set; }
        /// <summary>
        /// Extension callbacks return a bool that is ANDed into the event's result.
        /// </summary>
        public delegate bool ChangeSceneCallback(string scene);
        public delegate bool ChangeLabelCallback(string label);
        /// <summary>
        /// When either list is non-empty, its callbacks replace the default handling in
        /// LoadSceneEvent or JumpLabelEvent.
        /// </summary>
        private List<ChangeSceneCallback> ExtendChangeScene = new List<ChangeSceneCallback>();
        private List<ChangeLabelCallback> ExtendChangeLabel = new List<ChangeLabelCallback>();
        public ScriptModelCs2Scene ScriptModelScene { get; private set; }
        public VramInfo vramInfo { get; private set; }
        public Cs2Player cs2Player { get; set; }
        public static ModuleDalraDor2 DalraDor2 { get; private set; }

        // メインで動作しているTaskCs2Scene
        private TaskCs2Scene mainCs2Task;
        /// <summary>
        /// The main task is set here, or by the first LoadSceneEvent or JumpLabel that runs while
        /// none is set; once set, later scene changes go through its player instead of loading a
        /// new task.
        /// </summary>
        public void SetMainCs2Task(TaskCs2Scene task)
        {
            mainCs2Task = task;
        }
        

        /// <summary>
        /// セーブ用管理クラス
        /// </summary>
        public SaveInformation saveInformation
            = new SaveInformation();
        

        /// <summary>
        /// Each slot kind is a block of save numbers from start to start+count-1. The current index
        /// is -1 until the first save, and the next-number properties wrap back to the start after
        /// the last slot.
        /// </summary>
        public class SaveInformation
        {
            public int startQuick { get; private set; } = 5000;
            public int startAuto { get; private set; } = 6000;
            public int startCommonNo { get; private set; }
            public int startFavoriteVoice { get; private set; } = 8000;
            public int countQuick { get; private set; } = 10;
            public int countAuto { get; private set; } = 10;
            public int countFavoriteVoice { get; private set; } = 100;
            /// <summary>
            /// -1 means no slot of this kind has been used yet.
            /// </summary>
            public int currentQuickIndex { get; private set; } = -1;
            public int currentAutoIndex { get; private set; } = -1;
            public int currentFavoriteVoiceIndex { get; private set; } = -1;
            public int currentQuickNo { get { return startQuick + currentQuickIndex; } }
            public int currentAutoNo { get { return startAuto + currentAutoIndex; } }
            public int currentFavoriteVoiceNo { get { return startFavoriteVoice + currentFavoriteVoiceIndex; } }
            /// <summary>
            /// Example with start 5000 and count 10: index -1 gives 5000, index 3 gives 5004, and
            /// index 9 wraps to 5000.
            /// </summary>
            public int nextQuickNo
            {
                get
                {
                    if (currentQuickIndex < 0)
                        return startQuick;
                    if (currentQuickIndex + 1 >= countQuick)
                        return startQuick;
                    return startQuick + currentQuickIndex + 1;
                }
            }
            public int nextAutoNo
            {
                get
                {
                    if (currentAutoIndex < 0)
                        return startAuto;
                    if (currentAutoIndex + 1 >= countAuto)
                        return startAuto;
                    return startAuto + currentAutoIndex + 1;
                }
            }
            public int nextFavoriteVoiceNo
            {
                get
                {
                    if (currentFavoriteVoiceIndex < 0)
                        return startFavoriteVoice;
                    if (currentFavoriteVoiceIndex + 1 >= countFavoriteVoice)
                        return startFavoriteVoice;
                    return startFavoriteVoice + currentFavoriteVoiceIndex + 1;
                }
            }
            public bool AvailableFavoriteVoice { get; private set; }
            /// <summary>
            /// Config values, when present, replace all six defaults. This runs as a field
            /// initializer while the module is constructed, so ConfigData.Instance must already
            /// exist then.
            /// </summary>
            public SaveInformation()
            {
                SaveConfig info = ConfigData.Instance.SaveInfo;
                if (info != null)
                {
                    startQuick = info.QuickSaveNo;
                    countQuick = info.QuickSaveCount;
                    startAuto = info.AutoSaveNo;
                    countAuto = info.AutoSaveCount;
                    startFavoriteVoice = info.FavoriteVoiceSaveNo;
                    countFavoriteVoice = info.FavoriteVoiceSaveCount;
                }
            }
            /// <summary>
            /// Advances to the slot just written and wraps to 0 after count-1. From -1 the first
            /// call lands on 0, which matches what nextQuickNo returned.
            /// </summary>
            public void IncrementQuickNo()
            {
                ++currentQuickIndex;
                if (currentQuickIndex >= countQuick)
                    currentQuickIndex = 0;
            }
            public void IncrementAutoNo()
            {
                ++currentAutoIndex;
                if (currentAutoIndex >= countAuto)
                    currentAutoIndex = 0;
            }
            public void IncrementFavoriteVoice()
            {
                ++currentFavoriteVoiceIndex;
                if (currentFavoriteVoiceIndex >= countFavoriteVoice)
                    currentFavoriteVoiceIndex = 0;
            }
            /// <summary>
            /// Restores saved indices. Values at or above the count reset to 0, but negative values
            /// are kept, so -1 restores the state where nothing has been saved yet.
            /// </summary>
            public void SetCurrentIndex(int quick, int auto, int favoriteVoice)
            {
                currentQuickIndex = quick;
                if (currentQuickIndex >= countQuick)
                    currentQuickIndex = 0;

                currentAutoIndex = auto;
                if (currentAutoIndex >= countAuto)
                    currentAutoIndex = 0;

                currentFavoriteVoiceIndex = favoriteVoice;
                if (currentFavoriteVoiceIndex >= countFavoriteVoice)
                    currentFavoriteVoiceIndex = 0;
            }
            public int SearchEmptyFavoriteVoiceNo()
            {
                // Searches the inclusive favorite-voice range, e.g. 8000 to 8099 with the
                // defaults. SaveManager is null until Initialize creates it, and -1 is read as no
                // free slot.
                return ModuleDalraDor2.DalraDor2.SaveManager.SearchEmpty(startFavoriteVoice, startFavoriteVoice + countFavoriteVoice - 1);
            }
            /// <summary>
            /// お気に入りボイスの空きがあるかどうかチェックして結果をAvailableFavoriteVoiceに保持します。
            /// </summary>
            public void CheckFavoriteVoiceSpace()
            {
                AvailableFavoriteVoice = SearchEmptyFavoriteVoiceNo() == -1 ? false : true;
            }
            /// <summary>
            /// Returns the first number of SortTimeStump's result over the quick-save range. It
            /// returns -1 when that result is null or empty, or when that save file does not exist.
            /// </summary>
            public int NewestQuickSaveNo()
            {
                SaveManagerCS2 manager = ModuleDalraDor2.DalraDor2.SaveManager;
                int[] ary = manager.SortTimeStump(startQuick, startQuick + countQuick - 1);
                if (ary == null)
                    return -1;
                if (ary.Length == 0)
                    return -1;
                if (!manager.IsExistSaveFile(ary[0]))
                    return -1;
                return ary[0];
            }
        }


        /// <summary>
        /// Publishes this instance statically for SaveInformation and other callers; if several are
        /// constructed, the last one wins.
        /// </summary>
        public ModuleDalraDor2()
        {
            DalraDor2 = this;
        }


        // ======================================================================
        //	プロパティ
        // ======================================================================
        public CsColorPlane planeTopMask;

        /// <summary>
        /// Pauses the player while the develop view is shown and resumes it when the view is
        /// hidden; before cs2Player is assigned this does nothing.
        /// </summary>
        public override void OnToggleDevelopView(bool isActive)
        {
            if (cs2Player != null)
            {
                if (isActive)
                    cs2Player.PauseEnter();
                else
                    cs2Player.PauseExit();
            }
        }

        // ======================================================================
        //	初期化
        // ======================================================================
        public override void Initialize()
        {
            // ReadVramInfo must run before InitializeVram, and InitializeScript creates the
            // ScriptModelScene that LoadScene relies on.
            ReadVramInfo();
            InitializeVram();
            InitializeScript();
            InitializeGame();
            CreateTopMaskPlane();
			SaveManager = new SaveManagerCS2();
			// The path must be set before LoadGlobal reads from it; a slash is appended to the
			// configured folder.
			SaveManager.SaveFolderPath = ConfigData.Instance.SaveFolder + "/";
			SaveManager.LoadGlobal();
		}
        private void ReadVramInfo()
        {
            vramInfo = new VramInfo("vram.xml");
        }
        private void InitializeVram()
        {
            VramManager manager = VramManager.Instance;
            // Creates one CsVram per area listed in vram.xml, registered under that area's name.
            foreach(KeyValuePair<string, UnityEngine.RectInt> info in vramInfo.vramArea)
            {
                CsVram vram = new CsVram();
                vram.SetVramPosition(new UnityEngine.Vector2Int(info.Value.x, info.Value.y));
                vram.SetVramSize(new UnityEngine.Vector2Int(info.Value.width, info.Value.height));
                vram.Initialize();
                manager.Add(info.Key, vram);
            }

            // Without a "game" area, a 3072x2560 area at the origin is created, and the "system"
            // fallback at y 2560 starts just below it. Either way, SystemData ends up pointing at
            // the "game" and "system" entries.
            if (manager.ContainsKey("game") == false)
            {
                CsVram vram = new CsVram();
                vram.SetVramPosition(new UnityEngine.Vector2Int(0, 0));
                vram.SetVramSize(new UnityEngine.Vector2Int(3072, 2560));
                vram.Initialize();
                manager.Add("game", vram);
                DalraDor.Instance.SystemData.CurrentVram = vram;
            }
            else
                DalraDor.Instance.SystemData.CurrentVram = manager["game"];

            if (manager.ContainsKey("system") == false)
            {
                CsVram vram = new CsVram();
                vram.SetVramPosition(new UnityEngine.Vector2Int(0, 2560));
                vram.SetVramSize(new UnityEngine.Vector2Int(2048, 2048));
                vram.Initialize();
                manager.Add("system", vram);
                DalraDor.Instance.SystemData.SystemVram = vram;
            }
            else
                DalraDor.Instance.SystemData.SystemVram = manager["system"];
        }
        private void InitializeScript()
        {
            ScriptModelScene = new ScriptModelCs2Scene();
            // The scene model gets a TaskCs2Scene as its model task and becomes the engine's
            // selected script model.
            ScriptModelScene.SetModelTask(new TaskCs2Scene());
            DalraDor.Instance.SetSelectScriptModel(ScriptModelScene);
        }
        private void InitializeGame()
        {
            RegistEventHandler();
        }
        private void InitializeInput()
        {
            Cs2InputManager input = Cs2InputManager.Instance;
        }

        public ScriptTask LoadScene(string sceneName)
        {
            // On failure the model's collected errors are logged one per line and shown on the
            // develop screen, and null is returned. On success the scene name is registered with
            // the engine and with the localization manager.
            ScriptTask task = ScriptModelScene.AddTaskFromLabel(sceneName, 0);
            if (task == null)
            {
                DalraDor.Log(string.Join("\n", ScriptModelScene.Errors.ToArray()));
                DevelopManager.Instance.SetDebugMessage(ScriptModelScene);
            }
            else
            {
                DalraDor.Instance.SetSceneName(sceneName, task);
                LocalizeSceneManager.Instance.SetScene(sceneName);
            }
            return task;
        }

        public bool JumpLabel(string label)
        {
            // Example: "scene01.label2" splits into "scene01" and "label2", and empty pieces such
            // as those from ".." are dropped.
            string[] labels = label.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            // Only when there is no main task is the scene part loaded; after that it is not
            // reloaded, even if it names a different scene.
            if (mainCs2Task == null)
                mainCs2Task = LoadScene(labels[0]) as TaskCs2Scene;

            if (mainCs2Task == null)
                return false;

            // A bare scene name still loads the scene but reports false, because there is no label
            // to jump to.
            if (labels.Length < 2)
                return false;

            // The whole dotted string, not just the label part, is handed to the task.
            mainCs2Task.JumpLabel(label);
            return true;
        }

        public ScriptTask CreateScene()
        {
            return ScriptModelScene.AddTask();
        }

        public void AddExtendChangeScene(ChangeSceneCallback callback)
        {
            ExtendChangeScene.Add(callback);
        }

        public void AddExtendChangeLabel(ChangeLabelCallback callback)
        {
            ExtendChangeLabel.Add(callback);
        }

        public void RegistEventHandler()
        {
            // Each call adds another subscription to both events.
            DalraDorEvent.Instance.ChangeSceneEvent += LoadSceneEvent;
            DalraDorEvent.Instance.JumpLabelEvent += JumpLabelEvent;
        }

        public void LoadSceneEvent(object sender, StringEventArgs e)
        {
            // Every extension callback runs, because &= does not short-circuit. The result is true
            // only if all of them returned true, and the default loading is skipped.
            if (ExtendChangeScene.Count > 0)
            {
                bool result = true;
                foreach(var callback in ExtendChangeScene)
                {
                    result &= callback(e.Str);
                }
                e.Result = result;
                return;
            }

            // With a main task, the change is forwarded to its player's novel command and e.Result
            // is left as it was. Otherwise the scene becomes the new main task and the result
            // reports whether loading worked.
            if (mainCs2Task != null)
            {
                if (mainCs2Task != null)
                    mainCs2Task.GetPlayer().novelCommand.LoadScene(e.Str);
            }
            else
            {
                mainCs2Task = LoadScene(e.Str) as TaskCs2Scene;
                e.Result = (mainCs2Task != null);
            }
        }

        public void JumpLabelEvent(object sender, StringEventArgs e)
        {
            // Same extension rule as LoadSceneEvent; without extensions the result is JumpLabel's.
            if (ExtendChangeLabel.Count > 0)
            {
                bool result = true;
                foreach (var callback in ExtendChangeLabel)
                {
                    result &= callback(e.Str);
                }
                e.Result = result;
                return;
            }
            e.Result = JumpLabel(e.Str);
        }

        // ======================================================================
        //	機能
        // ======================================================================
        public PreviewSaveDataCS2 PreviewLoad(int no)
        {
            // These save wrappers need Initialize to have created SaveManager.
            return SaveManager.PreviewLoad(no);
        }

        public bool LoadData(int no)
        {
            return SaveManager.Load(no);
        }

        public bool SaveData(int no, bool previewOnly, string title = null)
        {
            return SaveManager.Save(no, previewOnly, title);
        }
        public bool SaveGlobalData()
        {
            return SaveManager.SaveGlobal();
        }

        // ======================================================================
        //	アップデート
        // ======================================================================
        public override void Update(float deltaTime)
        {
        }

        // ======================================================================
        //	上半分のマスクのカラープレーン処理
        // ======================================================================
        public void CreateTopMaskPlane()
        {
            CsColorPlane Plane = null;

            // The plane is screen-sized, with the resolution truncated to whole pixels. It is
            // created with its display turned off at z 10 under the default 2D visual root layer,
            // and is only kept in planeTopMask.
            Plane = new CsColorPlane();
            UnityEngine.Vector2Int planeSize = new UnityEngine.Vector2Int();
            planeSize.x = (int)SystemData.Instance.ScreenResolution.x;
            planeSize.y = (int)SystemData.Instance.ScreenResolution.y;
            Plane.SetSize(planeSize);
            Plane.UpdateKeyName("TopMask (color)");
            Plane.SetStatusDisplay(false);
            Plane.SetStatusPosition(new UnityEngine.Vector3(0f, 0f, 10f));
            CsLayer layer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
            Plane.SetParentLayer(layer);

            planeTopMask = Plane;
        }
    }
}
