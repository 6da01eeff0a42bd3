/*
 * Drives the game's top-level script flow as a Unity component. Update waits for the DalraDor
 * modules, runs a one-time initialization that hooks scene, label, language and debug scene-select
 * events, then boots either the scripts listed in CONFIG BootScript.json or the default FES "flow"
 * script, and the first task loaded becomes MainTask. Each frame it quits when MainTask finishes,
 * runs a quit-confirmation FES dialog requested through Application.wantsToQuit, and on a
 * return-to-title request ends MainTask so the next frame boots again. All of this is skipped
 * while DalraDor pauses scripts.
 */
#region Using Directives

using UnityEngine;
using DalraDor;
using DalraDor.File;
using DalraDor.Config;
using DalraDor.Develop;
using DalraDor.Script;
using DalraDor.Utility;
using DalraDor.Value;
using static DalraDor.Module.ModuleDalraDor2;
using DalraDor.Module.FeScript;
using DalraDor.Module.DalraDor2;

#endregion

public class ScriptFlow : MonoBehaviour
{
    /// <summary>uniqueなインスタンス</summary>
    public static ScriptFlow Instance { get; private set; }

    bool isStart;
    /// <summary>
    /// isInit stays true across returns to title, so InitGame's event subscriptions are added only
    /// once while isStart is reset to reboot.
    /// </summary>
    bool isInit;

    /// <summary>メインのタスク</summary>
    public IScriptTask MainTask{ get; private set; }
    /// <summary>終了直前の確認タスク</summary>
    IScriptTask ApplicationQuitTask;
    /// <summary>終了時ダイアログ処理実行判定</summary>
    bool isBootQuitDialog = false;
    /// <summary>DalraDor のポインタ</summary>
    DalraDor.DalraDor dalraDor;

    void Awake()
    {
        // Set in Awake so other components can reach it from their Start; a second ScriptFlow
        // would overwrite it.
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Update uses this without a null check, so DalraDor.Instance must already exist when
        // Start runs.
        dalraDor = DalraDor.DalraDor.Instance;

        // 終了時コールバック追加
        Application.wantsToQuit += WantsToQuit;
    }

    // Update is called once per frame
    void Update()
    {
        // While scripts are paused, quit handling, the quit dialog and return-to-title all wait
        // too.
        if (dalraDor.IsPauseScript) return;

        if (!isStart)
        {
            // DalraDorの初期化が終わるのを待つ
            if (DalraDor.DalraDor.Instance.isModuleInitialized)
            {
                if(!isInit){
                    InitGame();     // ゲームの初期化
                    isInit = true;
                }
                BootGame();     // ゲームの起動
                isStart = true;
            }
        }
        else
        {
            // スクリプトの実行が終了したかチェック
            if (MainTask != null && MainTask.ExitCode != -1)
            {
                MainTask.EndTask();
                MainTask = null;

                Quit();
            }
        }

        // 画面終了処理中
        if (ApplicationQuitTask != null)
        {
            var exitCode = ApplicationQuitTask.ExitCode;
            if (exitCode != -1)
            {
                DalraDor.DalraDor.Log($"exitCode = {exitCode}");
                // Exit code 1 from the dialog confirms closing; any other finished code just
                // discards the dialog and the game keeps running. Quit sets IsQuit, so the
                // resulting WantsToQuit call lets the close through instead of reopening the
                // dialog.
                if(exitCode == 1){
                    // 画面終了
                    MainTask.EndTask();
                    MainTask = null;
                    
                    Quit();
                }
                ApplicationQuitTask.EndTask();
                ApplicationQuitTask = null;
            }
        }

        // 終了判定ダイアログの実行判定
        if (isBootQuitDialog)
        {
            var script = ConfigData.Instance.SystemSetting.WindowCloseDialog;
            if (!BootQuitDialog(script)){
                SystemData.Instance.IsQuit = true;
                Quit();
            }
            isBootQuitDialog = false;
        }
        
        // Return to title ends MainTask, removes a Lua main task from LuaManager under the "Flow"
        // tag, and clears isStart so the next frame runs BootGame again but not InitGame.
        if(DalraDor.DalraDor.Instance.returnTitle){
            DalraDor.DalraDor.Instance.returnTitle = false;
            
            MainTask.EndTask();
            if (MainTask is LuaTask lua) LuaManager.Instance.RemoveScript("Flow", lua.FileName);
            MainTask = null;
            isStart = false;
            
            // タイトルに戻る際にIntValue513(再起動時読み込み)を1にしておく
            GlobalData.Instance.globalVariableSet.intVariable[513] = 1;
        }
    }

    /// <summary>
    /// ゲームの初期化
    /// </summary>
    void InitGame()
    {
        // ChangeScene and ChangeLabel are registered as DalraDor2 extension callbacks; all four
        // hooks point back into this instance.
        DevelopBase.EventSelectScene += new DevelopBase.DevelopEventHandler(EventSelectScene);
        ConfigData.Instance.Language.ChangeLanguageEvent += OnChangeLanguage;
        DalraDor.Module.ModuleDalraDor2.DalraDor2.AddExtendChangeScene(ChangeScene);
        DalraDor.Module.ModuleDalraDor2.DalraDor2.AddExtendChangeLabel(ChangeLabel);

        // Only the access matters; the returned instances are discarded.
        _ = FileManager.Instance;
        _ = PackageManager.Instance;

        _ = GlobalData.Instance;
    }
    
    /// <summary>
    /// ゲームの起動
    /// </summary>
    void BootGame()
    {
        // Used only in the log message; the reads below use literal names.
        const string infoFilename = "BootScript.json";

        var folder = new FileTag("CONFIG", "");
        var text = folder.ReadFile("BootScript.json");
        // The .jsonc name is tried only when BootScript.json could not be read.
        if (text == null) text = folder.ReadFile("BootScript.jsonc");

        // With neither file present the default FES flow boots; a file that fails to parse is only
        // logged and leaves MainTask unset.
        if (text != null)
        {
            var rm = ParserJson.ParseJson(text);
            if(rm != null)
            {
                // BootScript.json からタスクの登録
                BootFromJson(rm);
            }
            else
            {
                DalraDor.DalraDor.Log($"{infoFilename} に書式エラーがあります");
            }
        }
        else
        {
            // 起動フローのロード
            BootDefaultFes();
        }
    }
    
    /// <summary>
    /// 画面フロー(FES)からの起動 まともな起動にはならない
    /// ConfigにBootScript.json が存在しない場合に用いられる
    /// </summary>
    void BootDefaultFes()
    {
        string script = "flow";

        // Kept as MainTask even when it is not a TaskFeScript; that case is only logged and never
        // started.
        MainTask = DalraDor.Module.ModuleFeScript.FeScript.LoadScript(script, null);
        if (MainTask is TaskFeScript task)
        {
            task.fesPlayer.Initialize(SystemData.ReferenceVram.Game, 1000);
            task.fesPlayer.Start();
        }
        else
        {
            DalraDor.DalraDor.Log($"画面スクリプト {script} をロード出来ませんでした");
        }
    }

    /// <summary>
    /// Json設定から起動
    /// </summary>
    /// <param name="rootNode"></param>
    void BootFromJson(NodeObject rootNode)
    {
        // Each key is the task tag and each string value the script file, loaded in the
        // collection's iteration order. The first string entry becomes MainTask even if LoadScript
        // returns null; for {"Flow":"a","Sub":"b"}, a is MainTask and b is loaded alongside.
        // Non-string entries are skipped and don't use up the main slot.
        bool isSetMainTask = true;
        foreach (var pair in rootNode.Collection)
        {
            var tag = pair.Key;
            var value = pair.Value as NodeStringValue;
            if(value == null)
            {
                DalraDor.DalraDor.Log("BootProcess.json 内の {filename}が文字列ではありません");
                continue;
            }

            var filename = value.StringValue;

            var task = ScriptManager.Instance.LoadScript(filename, tag);
            if (isSetMainTask)
            {
                MainTask = task;
                isSetMainTask = false; // 2つ目以降のスクリプトはメインタスクにできない
            }
        }
    }

    void Quit()
    {
        // Marks the quit as deliberate so WantsToQuit lets it through.
        SystemData.Instance.IsQuit = true;
        Application.Quit();
    }

    /// <summary>
    /// ファイル情報のロード
    /// </summary>
    void InitFileManager()
    {
        FileManager.Instance.ReadInfoTable("config/folder.json");
    }

    /// <summary>
    /// シーン指定イベント
    /// </summary>
    void EventSelectScene(DevelopEventArgs e)
    {
        var labelInfo = e.LabelInfo;
        // Debug scene-select event; StartScene's result is discarded.
        StartScene(labelInfo.SceneName);
    }

    /// <summary>
    /// システム2.0拡張呼び出し　シーンチェンジ
    /// </summary>
    bool ChangeScene(string scene)
    {
        return StartScene(scene);
    }
    
    /// <summary>
    /// システム2.0拡張呼び出し　ラベル名からシーンを検索しジャンプ
    /// </summary>
    bool ChangeLabel(string label)
    {
        return JumpLabel(label);
    }

    /// <summary>
    /// ロードしたシーンの開始
    /// </summary>
    bool StartScene(string scene)
    {
        // Without a main task no resets happen and the request fails.
        if (MainTask == null) return false;
        GlobalData.Instance.baseImage.Show(false);
        GlobalData.Instance.sceneSelectFile = scene;

        var ints = VariableData.Instance.Data.IntVariable;
        // Index 730 is written to the parent integer set when there is one, otherwise to the
        // current set.
        var parentInts = ints.ParentVariable;
        if(parentInts == null) parentInts = ints;
        parentInts[730] = 0; // スクリーンポジション初期化
        GlobalData.Instance.stringVariable.SetVariable(801, "defalut"); // シーンスタートポイント初期化

        // エビ実装(FES対応) FESのシーンジャンプはラベルへのジャンプでOK
        switch (MainTask)
        {
            // The FES path ignores the scene argument; the name was stored in sceneSelectFile
            // above.
            case TaskFeScript fes: return StartSceneFromFes(fes);
            case LuaTask lua: return StartSceneFromLua(lua, scene);
        }
        // Other task types return false after the resets above have already been applied.
        return false;
    }

    bool StartSceneFromFes(TaskFeScript fes)
    {
        fes.fesPlayer.JumpCurrentTag("_SCENE_SELECT_");
        return true;
    }

    bool StartSceneFromLua(LuaTask luaTask, string sceneLabel)
    {
        // ロードしたシーンを開始
        var task = DalraDor2.LoadScene(sceneLabel);
        
        // CS2の場合は引数付きで起動
        if (task is TaskCs2Scene cs2Task)
        {
            // The CS2 scene is parented to MainTask as a ScriptTask (null if it isn't one) and
            // started with that parent; a non-CS2 result returns false.
            var parent = MainTask as ScriptTask;
            task.SetParent(parent);
            cs2Task.GetPlayer().StartLoadScript(parent);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// ラベル情報からシーンを検索しジャンプ
    /// </summary>
    bool JumpLabel(string label)
    {
        var isLabelJump = false;
        
        // Label jumps succeed only when MainTask is an FES task currently running a CS2 child
        // scene; every other case returns false.
        if (MainTask is TaskFeScript fes)
        {
            // エビ実装(FES対応) FESのラベルジャンプ処理
            if (fes.fesPlayer.ChildScriptTask is TaskCs2Scene cs2Task)
            {
                isLabelJump = cs2Task.JumpLabel(label);
            }
        }
        
        return isLabelJump;
    }

    /// <summary>
    /// シーンを終了させる
    /// </summary>
    void EndScene()
    {
        if (MainTask != null)
        {
            // A CS2 main task is stopped through its player, an FES task via EndTask; any other
            // type is simply dropped.
            if (MainTask is TaskCs2Scene lua2)
            {
                lua2.GetPlayer().Quit();
            }
            if(MainTask is TaskFeScript fes){
                fes.EndTask();
            }
            MainTask = null;
        }
    }

    /// <summary>
    /// 動的読み込みしたシーンの準備が出来た時の処理
    /// </summary>
    public void LoadedScene(TaskCs2Scene scene)
    {
        // 何かの処理が必要になるかもしれないので予約済み
        switch (MainTask)
        {
            // Only an FES main task is handed the loaded scene; Lua and other task types ignore
            // it.
            case TaskFeScript fes: fes.ChangeSceneTask(scene); break;
            case LuaTask lua: break;
        }
    }

    /// <summary>
    /// 言語切替イベント
    /// </summary>
    public void OnChangeLanguage()
    {
        if (MainTask != null)
        {
            MainTask.ChangeLanguage();
        }
    }

    /// <summary>
    /// 終了確認イベント
    /// </summary>
    bool WantsToQuit()
    {
        // 明示的な終了以外は終了判定が必要
        if (!SystemData.Instance.IsQuit)
        {
            // 終了判定の必要なスクリプトファイルが指定されている場合
            if (!string.IsNullOrEmpty(ConfigData.Instance.SystemSetting.WindowCloseDialog))
            {
                // Cancelling the close defers the dialog to the next Update; with no dialog script
                // configured, or IsQuit already set, the close goes ahead.
                isBootQuitDialog = true;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 終了判定の実行
    /// </summary>
    bool BootQuitDialog(string script)
    {
        // A dialog already in progress counts as success, so repeated close attempts neither stack
        // dialogs nor force a quit.
        if (ApplicationQuitTask != null) return true;

        ApplicationQuitTask = DalraDor.Module.ModuleFeScript.FeScript.LoadScript(script, null);
        if (ApplicationQuitTask is TaskFeScript task)
        {
            // Unlike the game flow, the dialog runs on the System VRAM.
            task.fesPlayer.Initialize(SystemData.ReferenceVram.System, 1000);
            task.fesPlayer.Start();
            return true;
        }
        // False makes Update quit immediately without a dialog.
        return false;
    }
}
