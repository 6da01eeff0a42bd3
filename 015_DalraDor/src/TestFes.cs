/*
 * Debug harness that, once the DalraDor modules report initialized, loads the folder info table,
 * subscribes to the debug scene-select event and starts the fixed scene "0_02_06" as a CS2 task
 * with no argument. A scene chosen later through the event is only recorded; the next Update tears
 * down the current task, then loads and starts the chosen one. The app never quits on its own
 * here.
 */
#region Using Directives

using UnityEngine;
using DalraDor;
using DalraDor.File;
using DalraDor.Develop;
using DalraDor.Script;
using DalraDor.Utility;
using static DalraDor.Module.ModuleDalraDor2;
using static DalraDor.Module.ModuleFeScript;
using DalraDor.Module.FeScript;
using DalraDor.Module.DalraDor2;

#endregion

public class TestFes : MonoBehaviour
{

    bool isStart;

    ScriptTask task;   // debug用

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

        // Only EventSelectScene sets this, and it is subscribed in DebugTest, so no selection can
        // arrive before startup.
        if (selectScene)
        {
            //-- シーン選択時に前のシーンが残っていた場合破棄してから次のシーンを開始する
            if (task != null)
            {
                // CS2 tasks are stopped through their player, which is quit and then disposed; any
                // other task type gets EndTask.
                if (task is TaskCs2Scene cs2Task)
                {
                    var player = cs2Task.GetPlayer();
                    player.Quit();
                    player.Dispose();
                }
                else
                {
                    task.EndTask();
                }

                task = null;
            }

            // ロードしたシーンを開始
            task = DalraDor2.LoadScene(selectSceneName);

            // task からスクリプトを実行する
            if (task is TaskCs2Scene cs2)
            {
                cs2.GetPlayer().StartScript(null);
            }

            selectScene = false;
        }

        if (!isStart)
        {
            if (DalraDor.DalraDor.Instance.isModuleInitialized)
            {
                DebugTest();
                isStart = true;
            }
        }
    }

    /// <summary>
    /// ここにテストコードを記述する
    /// </summary>
    void DebugTest()
    {
        InitFileManager();

        _ = GlobalData.Instance;

        DevelopBase.EventSelectScene += new DevelopBase.DevelopEventHandler(EventSelectScene);

        string testSceneName = "0_02_06";

        task = DalraDor2.LoadScene(testSceneName);

        //-- デバッグシーン起動時も引数なしで起動シーンと同じようにする
        if (task is TaskCs2Scene cs2)
        {
            cs2.GetPlayer().StartScript(null);
        }
    }

    /// <summary>
    /// ファイル情報のロード
    /// </summary>
    void InitFileManager()
    {
        FileManager.Instance.ReadInfoTable("config/folder.json");
    }

    string selectSceneName;
    bool selectScene;

    /// <summary>
    /// シーン指定イベント
    /// </summary>
    void EventSelectScene(DevelopEventArgs e)
    {
        var labelInfo = e.LabelInfo;

        selectSceneName = labelInfo.SceneName;
        // Handled on the next Update; two selections before then keep only the last name.
        selectScene = true;
    }

    /// <summary>
    /// 簡易的なカレントパスの取得 情報の生成処理の簡略化の為
    /// </summary>
    /// <returns>現在のパス</returns>
    string GetCurrentDataPath()
    {
        string dataPath = Application.dataPath;
        // Takes the folder above the data path and appends DalraDor, e.g. "/proj/Assets" gives
        // "/proj/DalraDor".
        return dataPath.Substring(0, dataPath.LastIndexOf('/') + 1) + "DalraDor";
    }


}
