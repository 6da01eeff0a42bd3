/*
 * Test harness that waits, frame by frame, until the DalraDor modules report initialized, then
 * loads the folder info table, reads GlobalData.Instance and loads the FES script "minigame",
 * starting its player on the Game VRAM. After that, Update polls the task's ExitCode and quits the
 * application once it is anything other than -1.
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

/// <summary>
/// 殻割りゲームのテストクラス
/// </summary>
public class LP02MiniGameTest : MonoBehaviour
{
    bool isStart;
    TaskFeScript fesTask;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!isStart)
        {
            if (DalraDor.DalraDor.Instance.isModuleInitialized){
                DebugTest();
                isStart = true;
            }
        }else{
            // スクリプトの実行が終了したかチェック
            if (fesTask != null && fesTask.ExitCode != -1)
            {
                // Clearing the field after Quit keeps later frames from calling Quit again.
                Quit();
                fesTask = null;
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

        // エビ実装(FES)
        string script = "minigame";
        // This local hides the field until the assignment at the end, so a failed load leaves the
        // field null and Update then never quits.
        var fesTask = DalraDor.Module.ModuleFeScript.FeScript.LoadScript(script, null) as TaskFeScript;
        if (fesTask == null) {
            Debug.Log($"画面スクリプト {script} をロード出来ませんでした");
        } else {
            fesTask.fesPlayer.Initialize(SystemData.ReferenceVram.Game, 1000);
            fesTask.fesPlayer.Start();
        }
        this.fesTask = fesTask;
    }

    /// <summary>
    /// ファイル情報のロード
    /// </summary>
    void InitFileManager()
    {
        FileManager.Instance.ReadInfoTable("config/folder.json");
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    void Quit()
    {
        Application.Quit();
    }
}
