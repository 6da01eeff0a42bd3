/*
 * Runs a visual-novel scene as a script task. Initialize creates a Cs2Player bound to this task
 * and points its message and menu windows here, and OnUpdate drives the player on each frame.
 * Steps advance through LabelBlocks, and after a label change OnLabelChanged stores the step-type
 * buffer from SaveLoadManager on the scene model, which is where SaveManagerCS2.Load later reads
 * it. After a load, OnAfterLoad re-parents the task's variables to the global set, reloads the
 * player and records this task as the loaded scene.
 */
using DalraDor.Script;
using UnityEngine;

namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// ビジュアルノベルのシーンタスク
    /// </summary>
    public class TaskCs2Scene : ScriptTask
    {
        /// <summary> CSプレーヤ </summary>
        private Cs2Player cs2Player;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TaskCs2Scene()
        {
        }

        /// <summary>
        /// タスクを作成する
        /// </summary>
        public override ScriptTask CreateTask() => new TaskCs2Scene();

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The player must exist before the window resets below, which reach the windows
            // through its data. StartScript, JumpLabel, OnLoadScene and OnChangeLanguage all use
            // the player without a null check, so they rely on Initialize having run.
            this.cs2Player = new Cs2Player(this);
            this.cs2Player.Initialize();
            this.cs2Player.GetCs2Data().messageWindow.ResetParentTask(this);
            this.cs2Player.GetCs2Data().menuWindow.ResetParentTask(this);
        }

        /// <summary>
        /// 終了
        /// </summary>
        public override void EndTask()
        {
            // Clears the look-ahead cache entries for this task's label blocks before the base end
            // logic runs.
            SingletonClass<FileCacheManager>.Instance.ClearLookAhead(this.LabelBlocks);
            base.EndTask();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public override void OnUpdate(float deltaTime)
        {
            if (this.cs2Player != null)
            {
                this.cs2Player.Play(deltaTime);
            }
        }

        /// <summary>
        /// スクリプトを開始する
        /// </summary>
        public void StartScript()
        {
            this.cs2Player.StartScript(null);
        }

        /// <summary>
        /// プレーヤを取得する
        /// </summary>
        public Cs2Player GetPlayer()
        {
            return this.cs2Player;
        }

        /// <summary>
        /// 次へ進む
        /// </summary>
        protected override bool PlayNextBlock()
        {
            return this.LabelBlocks.StepLabel(1);
        }

        /// <summary>
        /// 次へ進む
        /// </summary>
        public bool PlayNext()
        {
            // Unlike PlayNextJump, a successful step here also calls OnLabelChanged, refreshing
            // the step buffer and backups. A failed step leaves them unchanged.
            var result = this.PlayNextBlock();

            if (result)
            {
                this.OnLabelChanged();
            }

            return result;
        }

        /// <summary>
        /// 次へ進む
        /// </summary>
        public bool PlayNextJump()
        {
            // Takes the same one-block step but without OnLabelChanged, so the stored step buffer
            // and the backups are not refreshed.
            return this.PlayNextBlock();
        }

        /// <summary>
        /// ラベルへ飛ぶ
        /// </summary>
        public bool JumpLabel(string label)
        {
            // Only the part after the first dot is used, as a step number. Example: "scene.42"
            // jumps to step 42, while "scene" returns false. int.Parse throws on a non-numeric
            // part such as "scene.x".
            var buffer = label.Split('.');
            if (buffer.Length < 2)
            {
                return false;
            }

            var step = int.Parse(buffer[1]);
            return this.cs2Player.JumpStep(step);
        }

        /// <summary>
        /// ラベルが変わった時の通知
        /// </summary>
        public void OnLabelChanged()
        {
            // VM
            var buffer = SingletonClass<File.SaveLoadManager>.Instance.GetSaveData(File.SaveLoadManager.strSaveTypeStep);
            ((ScriptModelCs2Scene)this.ScriptModel).SetStepSaveData(buffer);

            // 変数
            var cs2Data = this.cs2Player.GetCs2Data();
            // Variable and particle backups are refreshed at every label change, after the step
            // buffer has been stored.
            cs2Data.BackupValiable();
            cs2Data.BackupParticle();
        }

        /// <summary>
        /// シーンがロードされたときの通知
        /// </summary>
        public void OnLoadScene(ScriptTask parentTask)
        {
            // When the parent is an FE script task, it is first told to switch to this scene task;
            // any other parent is only passed on to the player's Load.
            var feScript = parentTask as Module.FeScript.TaskFeScript;
            if (feScript != null)
            {
                feScript.ChangeSceneTask(this);
            }

            var cs2Data = this.cs2Player.GetCs2Data();
            this.cs2Player.Load(parentTask);
            // Window parents are reset after the player load so that both windows point at this
            // task again.
            cs2Data.messageWindow.ResetParentTask(this);
            cs2Data.menuWindow.ResetParentTask(this);
        }

        /// <summary>
        /// 言語を変える
        /// </summary>
        public override void OnChangeLanguage()
        {
            this.cs2Player.OnChangeLanguage();
        }

        /// <summary>
        /// ロード後の通知
        /// </summary>
        /// <returns>bool</returns>
        public override bool OnAfterLoad()
        {
            base.OnAfterLoad();

            // Re-parenting happens before OnLoadScene and the player reload run.
            this.Variable.SetParent(SingletonClass<GlobalData>.Instance.globalVariableSet);
            this.OnLoadScene(this.ParentScriptTask);
            SingletonClass<GlobalData>.Instance.loadedSceneTask = this;
            SingletonMonoBehaviour<DalraDor>.Instance.SetSceneName(this.LabelName, null);

            // Returns true in every case, whatever the base method returned.
            return true;
        }
    }
}
