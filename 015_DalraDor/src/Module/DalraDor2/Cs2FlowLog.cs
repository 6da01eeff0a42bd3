/*
 * Shows the backlog by running a separate script task and waiting for it to end. The constructor
 * picks the script name and image variables from the current window set. Initialize hides the
 * message window and disables scene buttons, BootLog starts the script, and Wait polls its exit
 * code. A normal exit restores the prior screen and pops this flow. Exit code -2 instead records a
 * return position from the selected log node, clears the controllers, and replaces this flow (and
 * a Select beneath it) with LogRet.
 */
using DalraDor.Script;
using static DalraDor.Module.ModuleFeScript;
using DalraDor.Module.FeScript;
using DalraDor.Controller;
using static DalraDor.Module.Setting.WndInfo;
using DalraDor.Config;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowLog : Cs2FlowBase
    {
        enum LocalFlow
        {
            Initialize,
            BootLog,
            Wait,
            Exit,
            ExitRet,
        }

        private LocalFlow localFlow;
        /// <summary>
        /// The backlog script; ExitCode -1 means still running, and any other value ends the wait.
        /// </summary>
        private ScriptTask childScriptTask;
        /// <summary>
        /// Fallback name, kept when the current window set is null.
        /// </summary>
        private string scriptName = "hist_b";
        /// <summary>
        /// Whether the message window was visible on entry, so Exit only re-shows it if it had been
        /// shown.
        /// </summary>
        private bool showMessageWindow;

        public Cs2FlowLog(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
            : base(manager, flow, task)
        {
            this.localFlow = LocalFlow.Initialize;

            // 変数を本来のものに直す
            StringVariable var = GlobalData.Instance.stringVariable;
            WndSet wnd = this.cs2Data.wndInfo.GetCurrentSet();
            if (wnd != null)
            {
                WndSet.Info info = wnd.Log;
                scriptName = info.script;
                // Image names go into string variables counting up from 910, e.g. img[0] to 910
                // and img[2] to 912.
                for (int i = 0; i < info.img.Count; i++)
                {
                    var.SetVariable(910 + i, info.img[i]);
                }
            }
        }

        public override void Dispose()
        {
            // PopFlow calls Dispose on the top flow, so this also runs after Exit or ExitRet;
            // those null the task first, so EndTask is not repeated.
            if (childScriptTask != null)
            {
                this.childScriptTask.EndTask();
            }
            this.childScriptTask = null;
        }

        public override void Exec(float deltaTime)
        {
            switch(this.localFlow)
            {
                case LocalFlow.Initialize:
                    this.Initialize();
                    this.localFlow = LocalFlow.BootLog;
                    break;

                case LocalFlow.BootLog:
                    this.BootLog();
                    this.localFlow = LocalFlow.Wait;
                    break;

                case LocalFlow.Wait:
                    // A null task means LoadScript returned nothing, so the flow exits on the next
                    // frame.
                    if (this.childScriptTask == null)
                    {
                        this.localFlow = LocalFlow.Exit;
                    }
                    else
                    {
                        if (this.childScriptTask.ExitCode != -1)
                        {
                            if (this.childScriptTask.ExitCode == -2)
                            {
                                // Returnが選択されているので位置情報を展開しておく
                                int varIndex = ConfigData.Instance.SystemSetting.LogReturnVarIndex;
                                int value = GlobalData.Instance.globalVariableSet.intVariable[varIndex];
                                // The stored value counts back from the newest entry: with 10 log
                                // entries, 0 selects index 9 and 3 selects index 6.
                                varIndex = this.cs2Data.logInfo.Log.Count - value - 1;
                                Cs2LogInfo.LogNode node = this.cs2Data.logInfo.GetNode( varIndex );

                                // 目的のステップ状態に辿る
                                var init = this.cs2Data.routePathInfo.SearchInitNode(node.routeIndex, node.step);
                                var route = this.cs2Data.routePathInfo.GetRoute(node.routeIndex);
                                this.cs2Data.logReturnCurrentIndex = this.cs2Data.routePathInfo.GetInitNodeIndex(node.routeIndex, node.step);
                                this.cs2Data.logReturnTargetIndex = node.routeIndex;
                                this.cs2Data.logReturnInitializeNode = init;
                                this.cs2Data.logReturnRouteFile = route.SceneName;
                                this.cs2Data.logReturnStep = node.step;
                                this.cs2Data.globalMotionManager.Terminate();

                                // 終了部へ移動
                                this.localFlow = LocalFlow.ExitRet;
                            }
                            else
                            {
                                this.localFlow = LocalFlow.Exit;
                            }
                            // Ended here in both branches, so the later Exit or ExitRet finds the
                            // task already null.
                            this.childScriptTask.EndTask();
                            this.childScriptTask = null;
                        }
                    }
                    break;

                case LocalFlow.Exit:
                    // Exit runs before PopFlow so the window and input are restored before the
                    // flow below resumes.
                    this.Exit();
                    this.flowManager.PopFlow();
                    break;

                case LocalFlow.ExitRet:
                    this.ExitRet();
                    // A Select under this flow is popped as well; LogRet, which MakeFlow builds as
                    // a Cs2FlowJump with true, is then pushed onto the remaining stack.
                    this.flowManager.PopFlow();
                    if (this.flowManager.GetCurrentFlow() == Cs2FlowManager.Flow.Select)
                    {
                        this.flowManager.PopFlow();
                    }
                    this.flowManager.PushFlow(Cs2FlowManager.Flow.LogRet);
                    break;
            }
        }

        private void Initialize()
        {
            // メッセージウインドウを閉じておく
            this.showMessageWindow = this.cs2Data.messageWindow.isDisplay;
            if (this.cs2Data.messageWindow.isDisplay)
            {
                this.cs2Data.messageWindow.Show(false);
            }

            // Broadcast to every flow in the stack, including this one.
            this.flowManager.Message(Cs2FlowManager.FlowMessage.OpenLog);
            this.cs2Data.messageWindow.EnterLog();

            // Scene buttons stay disabled until Exit; ExitRet does not re-enable them.
            Cs2InputManager.Instance.EnableSceneButton( false );

            this.CheckSoundInit();
        }

        private void BootLog()
        {
            // The message window stays paused while the log script runs and is unpaused in Exit or
            // ExitRet.
            this.cs2Data.messageWindow.Pause(true);
            // バックログ情報セットアップ
            if (cs2Data.logInfo == null)
            {
                // Created on demand, so a log object exists even if none was set up before.
                this.cs2Data.logInfo = new Cs2LogInfo( this.cs2Player, ConfigData.Instance.SystemSetting.LogLineLimit );
            }
            this.childScriptTask = ModuleFeScript.FeScript.LoadScript(this.scriptName, null);
            
            TaskFeScript task = this.childScriptTask as TaskFeScript;
            // Only a TaskFeScript is parented, initialized and started here; any other task type
            // is left as returned.
            if (task != null)
            {
                task.SetParent(this.cs2Player.GetTask());
                // Drawn at 100 above parentBgButtonPriority.
                task.fesPlayer.Initialize(SystemData.ReferenceVram.System, cs2Data.parentBgButtonPriority + 100);
                
                task.fesPlayer.Start();
            }
        }

        private void Exit()
        {        
            if (this.childScriptTask != null)
            {
                this.childScriptTask.EndTask();
            }
            this.childScriptTask = null;
            this.cs2Data.messageWindow.Pause( false );
            if ( this.showMessageWindow )
            {
                this.cs2Data.messageWindow.Show( true );
            }
            this.flowManager.Message(Cs2FlowManager.FlowMessage.CloseLog);
            this.cs2Player.CloseLogVoice();

            Cs2InputManager.Instance.EnableSceneButton(true);
            Cs2InputManager.Instance.ResetVirtualCursorPosition();

            this.CheckSoundExit();
        }

        /// <summary>
        /// Leaves the message window hidden, sends no CloseLog message and keeps scene buttons
        /// disabled. It clears the graphic, sound, emote and relative-status controllers and resets
        /// planes before LogRet is pushed.
        /// </summary>
        private void ExitRet()
        {
            if (this.childScriptTask != null)
            {
                this.childScriptTask.EndTask();
            }
            this.childScriptTask = null;
            this.cs2Data.messageWindow.Pause( false );
            this.cs2Player.CloseLogVoice();

            // 各コントローラをクリアしておく
            global::DalraDor.Controller.RelativeStatusController.Instance.CommandClearAll();
            global::DalraDor.Controller.GraphicController.Instance.CommandClearAll(GraphicType.Bg);
            global::DalraDor.Controller.GraphicController.Instance.CommandClearAll(GraphicType.Cg);
            global::DalraDor.Controller.GraphicController.Instance.CommandClearAll(GraphicType.Eg);
            global::DalraDor.Controller.GraphicController.Instance.CommandClearAll(GraphicType.Fg);
            global::DalraDor.Controller.GraphicController.Instance.CommandClearAll(GraphicType.Fw);
            this.cs2Data.ResetPlane();
            global::DalraDor.Controller.SoundController.Instance.CommandClearAll(SoundType.Bgm);
            global::DalraDor.Controller.SoundController.Instance.CommandClearAll(SoundType.Se);
            global::DalraDor.Controller.SoundController.Instance.CommandClearAll(SoundType.Pcm);
            global::DalraDor.Controller.EmotePlaneController.Instance.CommandClearAll();
            global::DalraDor.Controller.EplPlaneController.Instance.CommandClearAll();

            Cs2InputManager.Instance.ResetVirtualCursorPosition();
        }

        public override void OnChangeLanguage()
        {
            // Forwards to the running log script, if any.
            childScriptTask?.ChangeLanguage();
        }
    }
}
