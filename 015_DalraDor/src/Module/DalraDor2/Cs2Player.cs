/*
 * Drives one CS2 scene task. Initialize adopts the previous player's Cs2Data or creates a new one,
 * and registers this player as the module's current one. StartScript, StartLoadScript and Load
 * then push the opening flows. Each frame, Play runs the flow manager, then updates global
 * motions, desync FES and the message window. The flows call back into the input helpers, which
 * read Cs2InputManager and consume keys through Act so that one press triggers one action.
 * Play-mode flags and the flow stack live in Cs2Data, so they carry over to the next player unless
 * the previous scene quit.
 */
using System.Collections.Generic;
using System.Text;
using DalraDor.Config;
using DalraDor.Controller;
using DalraDor.Localize;
using DalraDor.Script;
using DalraDor.Sound;
using DalraDor.Value;
using UnityEngine;
using Flow = DalraDor.Module.DalraDor2.Cs2FlowManager.Flow;
using KEY = DalraDor.InputTable.KEY;
using BUTTON = DalraDor.Module.DalraDor2.Cs2MessageWindow.BUTTON;

namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// CS2シーンタスクの再生プレーヤ
    /// シーンデータ(Cs2Data)はシーンを跨いで引き継がれ、新しいタスクのプレーヤが持ち主になる
    /// </summary>
    public class Cs2Player
    {
        public enum PlayMode
        {
            Normal,
            Auto,
            Skip,
        }

        /// <summary>
        /// The scene task this player drives; set once in the constructor.
        /// </summary>
        private TaskCs2Scene task;
        /// <summary>
        /// Shared with whichever player adopts it next; Dispose only releases it while this player
        /// is still the module's current one.
        /// </summary>
        private Cs2Data cs2Data;
        private bool isDispose;
        /// <summary>
        /// Set when a menu flow is pushed successfully; it blocks InputIsNext and IsEnableMenu
        /// until Play sees the flow back at Scene.
        /// </summary>
        private bool openMenu;
        /// <summary>
        /// True while the window is hidden by the HideWindow key; InputAction then only looks for a
        /// key that shows the window again.
        /// </summary>
        private bool hideWindow;
        /// <summary>
        /// Sound keys started by PlayVoice, kept so CloseLogVoice can clear them.
        /// </summary>
        private List<string> logVoiceKeys = new List<string>();

        /// <summary>
        /// Both accessors go through cs2Data, so they are usable only after Initialize.
        /// </summary>
        public Cs2FlowManager flowManager => cs2Data.flowManager;
        public NovelCommand novelCommand => cs2Data.novelCommand;
        public ScriptTask parentTask { get; private set; }
        public bool isQuit { get; private set; }

        /// <summary> 次のクリックを先取りした入力 </summary>
        public bool preInput;

        // ログ情報用の現在ステップの内容
        public string CurrentText = "";
        public string CurrentName = "";
        public List<string> CurrentPcmList = new List<string>();
        public int CurrentTipsID = -1;

        public bool isFadeEmote;
        public int frameFadeEmote;
        public bool NextFrameCapture;
        public bool reserveEffectCapture;
        /// <summary>
        /// Set by JumpStep just before it pushes the LabelJump flow.
        /// </summary>
        public int LabelJumpTargetStepNo;

        public Cs2Player(TaskCs2Scene task)
        {
            this.task = task;
        }

        /// <summary>
        /// 前のシーンのデータが残っていれば引き継ぎ、無ければ作る
        /// </summary>
        public void Initialize()
        {
            var module = ModuleDalraDor2.DalraDor2;
            var prev = module.cs2Player;
            // Adopts the data only from a different player that still has it; otherwise this
            // player starts with fresh data.
            if (prev != null && prev != this && prev.cs2Data != null)
            {
                cs2Data = prev.cs2Data;
                // 終了したシーンの流れは捨てる
                if (prev.isQuit)
                {
                    // A quit scene's flows are disposed and cleared, so the new scene starts from
                    // an empty stack, while the rest of the data, such as the mode flags, is kept.
                    flowManager.Dispose();
                    flowManager.Clear();
                }
            }
            else
            {
                cs2Data = new Cs2Data(this);
            }
            // Points the shared data at this player and takes the module's current-player slot.
            cs2Data.SetPlayer(this);
            module.cs2Player = this;
        }

        public void Dispose()
        {
            var module = ModuleDalraDor2.DalraDor2;
            // A repeated call, or a player that another player has already replaced, returns here
            // without touching the shared data.
            if (isDispose || module.cs2Player != this) { return; }
            isDispose = true;
            CloseLogVoice();
            cs2Data.Dispose();
            flowManager.Clear();
            module.cs2Player = null;
        }

        public Cs2Data GetCs2Data() => cs2Data;
        public TaskCs2Scene GetTask() => task;
        public LabelBlocks GetLabelBlocks() => task.LabelBlocks;
        public ScriptModel GetScriptModel() => task.ScriptModel;

        public int GetCurrentStepNo()
        {
            // Gives 0 when there is no current scene.
            return novelCommand.GetCurrentScene(out _, out int step) ? step : 0;
        }

        // ======================================================================
        //	開始・終了
        // ======================================================================
        public void StartScript(ScriptTask parent)
        {
            parentTask = parent;
            isQuit = false;
            ModuleDalraDor2.DalraDor2.SetMainCs2Task(task);
            // Initialize ran before the task's label was set: the first step's route (ApendLog reads it) is recorded here
            novelCommand.ChangeLabelBlocks(task.LabelBlocks);
            // バックログ情報セットアップ（最初のステップの終わりに ApendLog が書き込めるように）
            if (cs2Data.logInfo == null) cs2Data.logInfo = new Cs2LogInfo(this, ConfigData.Instance.SystemSetting.LogLineLimit);
            // The Scene flow is pushed only onto an empty stack, so flows carried over from a
            // player that did not quit keep running.
            if (flowManager.GetFlowStackCount() == 0)
            {
                flowManager.PushFlow(Flow.Scene);
            }
        }

        /// <summary>
        /// 他のスクリプトから呼ばれたシーンの開始
        /// </summary>
        public void StartLoadScript(ScriptTask parent)
        {
            StartScript(parent);
            // Pushed after StartScript, so the StartLoad flow sits above Scene.
            flowManager.PushFlow(Flow.StartLoad);
        }

        /// <summary>
        /// セーブデータから作り直されたタスクで再生を引き継ぐ
        /// </summary>
        public void Load(ScriptTask parent)
        {
            // Unlike StartScript, this does not switch label blocks or create log info; it
            // registers this player directly and lets OnLoad restore the position.
            parentTask = parent;
            isQuit = false;
            var module = ModuleDalraDor2.DalraDor2;
            module.cs2Player = this;
            module.SetMainCs2Task(task);
            cs2Data.SetPlayer(this);
            // 保存はステップの頭で取っているので、ブロックの先頭から再生する
            novelCommand.OnLoad();
            if (flowManager.GetFlowStackCount() == 0)
            {
                flowManager.PushFlow(Flow.Scene);
            }
        }

        public void EndTask()
        {
            task.EndTask();
        }

        public void Quit()
        {
            // Only the first call has an effect. The main task is cleared only while this player
            // still owns the module slot, and the task ends with exit code 0.
            if (isQuit) { return; }
            isQuit = true;
            if (ModuleDalraDor2.DalraDor2.cs2Player == this)
            {
                ModuleDalraDor2.DalraDor2.SetMainCs2Task(null);
            }
            task.SetExitCode(0);
            task.EndTask();
        }

        /// <summary>
        /// ステップ番号の位置へ飛ぶ。現在のシーンに無いステップは飛ばない
        /// </summary>
        public bool JumpStep(int step)
        {
            if (!novelCommand.GetCurrentScene(out string scene, out _)) { return false; }
            var blocks = GetLabelBlocks();
            // The step must exist as a label in the current scene's blocks; otherwise nothing is
            // pushed and the result is false.
            if (blocks[blocks.JoinName(scene, step)] == null) { return false; }
            LabelJumpTargetStepNo = step;
            flowManager.PushFlow(Flow.LabelJump);
            return true;
        }

        // ======================================================================
        //	更新
        // ======================================================================
        public void Play(float deltaTime)
        {
            // Nothing runs after quit or dispose, or once the task has ended.
            if (isQuit || isDispose || task.IsEnd) { return; }

            // メニューから戻ったら、閉じた時の入力を次へ送らない
            if (openMenu && flowManager.GetCurrentFlow() == Flow.Scene)
            {
                // openMenu is cleared only once the stack is back at Scene, and the input state is
                // reset so the press that closed the menu does not advance the text.
                ClearOpenMenuFlag();
                Cs2InputManager.Instance.ResetState();
            }

            flowManager.Exec(deltaTime);
            // Checked again because a flow can quit or dispose the player during Exec.
            if (isQuit || isDispose) { return; }

            cs2Data.globalMotionManager.Update(deltaTime);
            foreach (var fes in cs2Data.desyncFes)
            {
                fes.Update();
            }
            cs2Data.messageWindow?.SetState();
        }

        public void PauseEnter()
        {
            // Avoids stacking two Pause flows; PauseExit pops only when Pause is on top, so a flow
            // pushed above it is left alone.
            if (flowManager.GetCurrentFlow() != Flow.Pause)
            {
                flowManager.PushFlow(Flow.Pause);
            }
        }

        public void PauseExit()
        {
            if (flowManager.GetCurrentFlow() == Flow.Pause)
            {
                flowManager.PopFlow();
            }
        }

        public void OnPauseSystem()
        {
            // Pauses every known sound key before entering Pause; OnResumeSystem replays them in
            // the same way before leaving it.
            foreach (var key in SoundManager.Instance.Keys)
            {
                SoundController.Instance.CommandPauseFromSys(key);
            }
            PauseEnter();
        }

        public void OnResumeSystem()
        {
            foreach (var key in SoundManager.Instance.Keys)
            {
                SoundController.Instance.CommandReplayFromSys(key);
            }
            PauseExit();
        }

        public void OnChangeLanguage()
        {
            flowManager.OnChangeLanguage();
            cs2Data.messageWindow.OnChangeLanguage();
            cs2Data.menuWindow.OnChangeLanguage();
            foreach (var fes in cs2Data.desyncFes)
            {
                fes.OnChangeLanguage();
            }
            // 表示中の文章を新しい言語で描き直す
            if (novelCommand.IsInputWait)
            {
                cs2Data.messageWindow.Clear();
                cs2Data.RedrawText();
            }
        }

        // ======================================================================
        //	再生モード
        // ======================================================================
        public bool IsModeAuto() => cs2Data.modeAutoNext;
        public bool IsModeSkip() => cs2Data.modeReadSkip;

        public bool GetSkipStatus()
        {
            // Skip is on when the mode flag is set or when the skip input is held this frame.
            return cs2Data.modeReadSkip || InputIsSkip();
        }

        public Cs2MessageWindow.Mode GetCurrentMode(Cs2Data data)
        {
            // Skip is checked first, so it wins if both flags are set.
            if (data.modeReadSkip) { return Cs2MessageWindow.Mode.Skip; }
            if (data.modeAutoNext) { return Cs2MessageWindow.Mode.Auto; }
            return Cs2MessageWindow.Mode.Normal;
        }

        /// <summary>
        /// interruptは割り込みによる変更で、先取りした入力も捨てる
        /// </summary>
        public void ChangePlayMode(PlayMode mode, bool interrupt = false)
        {
            // The two flags are exclusive; Normal clears both.
            cs2Data.modeAutoNext = mode == PlayMode.Auto;
            cs2Data.modeReadSkip = mode == PlayMode.Skip;
            if (interrupt)
            {
                preInput = false;
            }
            if (mode == PlayMode.Auto)
            {
                // Entering auto restarts the wait from the full length of the message already
                // shown.
                CalcAutoModeTime(cs2Data.messageWindow.currentMessage.Length, true);
            }
            cs2Data.messageWindow.ChangeMode(GetCurrentMode(cs2Data));
        }

        /// <summary>
        /// オートの待ち時間。基本時間と一文字ごとの時間は1/60秒単位
        /// resetの時と前の待ちが終わっている時は基本時間から数え直す
        /// </summary>
        public void CalcAutoModeTime(int length, bool reset)
        {
            var text = ConfigData.Instance.Text;
            var force = cs2Data.forceAutoState;
            float baseTime = force.Enable ? force.SpeedBase : text.AutoModeSpeedBase;
            float charTime = force.Enable ? force.SpeedOneChar : text.AutoModeSpeedChar;
            // With a base of 60, 3 per character and a reset for 10 characters, the wait is 60/60
            // + 3*10/60 = 1.5 seconds. A later call without a reset while time remains only adds
            // 10 characters' worth, 0.5 seconds, and the length total grows by 10.
            if (reset || cs2Data.remainAutoTime <= 0.0f)
            {
                cs2Data.remainAutoTime = baseTime / 60.0f;
                cs2Data.calculatedAutoMessageLength = 0;
            }
            cs2Data.remainAutoTime += charTime * length / 60.0f;
            cs2Data.calculatedAutoMessageLength += length;
        }

        // ======================================================================
        //	入力
        // ======================================================================
        public bool InputIsDecideNoCheckSceneButton()
        {
            var input = Cs2InputManager.Instance;
            // Same as InputIsDecide, except that a mouse decide counts anywhere on screen.
            return input.IsAction(KEY.Decide) || input.IsAction(KEY.DecideMouse);
        }

        /// <summary>
        /// マウスの決定は、シーンボタンの上でのクリックだけを受ける
        /// </summary>
        public bool InputIsDecide()
        {
            var input = Cs2InputManager.Instance;
            return input.IsAction(KEY.Decide) || (input.IsAction(KEY.DecideMouse) && input.IsOnSceneButton());
        }

        public bool InputIsSkip()
        {
            return Cs2InputManager.Instance.IsSkip();
        }

        /// <summary>
        /// スキップ中は毎フレーム次へ進む。ウィンドウを隠している間は進まない
        /// </summary>
        public bool InputIsNext()
        {
            // Hiding and menus block first, skip then advances on every frame, and only after that
            // are decide or next consulted.
            if (hideWindow || openMenu) { return false; }
            if (GetSkipStatus()) { return true; }
            return InputIsDecide() || Cs2InputManager.Instance.IsAction(KEY.Next);
        }

        public void PressNext()
        {
            preInput = true;
        }

        public bool InputCancelAuto()
        {
            var input = Cs2InputManager.Instance;
            if (input.IsAction(KEY.Cancel)) { return true; }
            // Cancel always ends auto; decide and next end it only when the config does not make
            // them advance the text during auto.
            return !ConfigData.Instance.Text.PressDecideToNextAtAuto && (InputIsDecide() || input.IsAction(KEY.Next));
        }

        public bool InputCancelSkip()
        {
            var input = Cs2InputManager.Instance;
            // Cancel, decide or next each end skip mode.
            return input.IsAction(KEY.Cancel) || InputIsDecide() || input.IsAction(KEY.Next);
        }

        /// <summary>
        /// メニューを開けるのは、シーンの再生中か選択肢の表示中
        /// </summary>
        public bool IsEnableMenu()
        {
            if (isQuit || openMenu) { return false; }
            var flow = flowManager.GetCurrentFlow();
            return flow == Flow.Scene || flow == Flow.Select;
        }

        public void ClearOpenMenuFlag()
        {
            openMenu = false;
        }

        /// <summary>
        /// 次へ進む以外の入力: ウィンドウ消し、オート・スキップ、ボイス、クイックセーブ・ロード、各メニュー
        /// </summary>
        public void InputAction()
        {
            var input = Cs2InputManager.Instance;
            var window = cs2Data.messageWindow;
            // While the window is hidden, no other action runs, so a menu key cannot open a menu
            // behind it.
            if (hideWindow)
            {
                // 隠している間は、どのキーでも表示に戻す
                if (Act(KEY.Decide) || Act(KEY.DecideMouse) || Act(KEY.Next) || Act(KEY.Cancel) || Act(KEY.HideWindow))
                {
                    hideWindow = false;
                    window.Show(true);
                }
                return;
            }
            if (!IsEnableMenu()) { return; }

            // Only the first matching key is handled per call, and Act consumes it. The CONFIG
            // button gates Shortcut, Config and Cancel alike.
            if (Act(KEY.HideWindow, BUTTON.HIDE))
            {
                hideWindow = true;
                window.Show(false);
            }
            else if (Act(KEY.Auto, BUTTON.AUTO))
            {
                ChangePlayMode(IsModeAuto() ? PlayMode.Normal : PlayMode.Auto);
            }
            else if (Act(KEY.Skip, BUTTON.SKIP))
            {
                ChangePlayMode(IsModeSkip() ? PlayMode.Normal : PlayMode.Skip);
            }
            else if (Act(KEY.Voice, BUTTON.VOICE))
            {
                PlayVoice();
            }
            else if (Act(KEY.QuickSave, BUTTON.QSAVE))
            {
                QuickSave();
            }
            else if (Act(KEY.QuickLoad, BUTTON.QLOAD))
            {
                QuickLoad();
            }
            else if (Act(KEY.BackLog, BUTTON.LOG) || Act(KEY.ScrollUp, BUTTON.LOG))
            {
                OpenMenu(Flow.OpenLog);
            }
            else if (Act(KEY.Save, BUTTON.SAVE))
            {
                OpenMenu(Flow.OpenSave);
            }
            else if (Act(KEY.Load, BUTTON.LOAD))
            {
                OpenMenu(Flow.OpenLoad);
            }
            else if (Act(KEY.Back, BUTTON.BACK))
            {
                OpenMenu(Flow.Back);
            }
            else if (Act(KEY.Jump, BUTTON.JUMP))
            {
                OpenMenu(Flow.Jump);
            }
            else if (Act(KEY.OpenMenu))
            {
                // Focusing the menu pushes no flow, so openMenu stays false.
                window.FocusMenu();
            }
            else if (Act(KEY.Shortcut, BUTTON.CONFIG))
            {
                OpenMenu(Flow.Shortcut);
            }
            // オート・スキップ中のキャンセルはモードの解除に回す
            else if (Act(KEY.Config, BUTTON.CONFIG) || (!IsModeAuto() && !IsModeSkip() && Act(KEY.Cancel, BUTTON.CONFIG)))
            {
                OpenMenu(Flow.Config);
            }
        }

        /// <summary>
        /// キーが押され、ボタンが有効なら、そのキーを使い切る
        /// </summary>
        private bool Act(KEY key, BUTTON? button = null)
        {
            var input = Cs2InputManager.Instance;
            if (!input.IsAction(key)) { return false; }
            // When the button is disabled, the key is not reset, so later checks in the chain
            // still see it.
            if (button != null && !cs2Data.messageWindow.IsEnableButton(button.Value)) { return false; }
            input.ResetKey(key);
            return true;
        }

        private void OpenMenu(Flow flow)
        {
            // openMenu is set only when PushFlow returns a flow.
            if (flowManager.PushFlow(flow) != null)
            {
                openMenu = true;
            }
        }

        /// <summary>
        /// 現在のステップのボイスを再生し直す
        /// </summary>
        private void PlayVoice()
        {
            // Stops the previous replay first. Each voice of the current step is loaded into a Pcm
            // key taken from nextPcmIndex and recorded for CloseLogVoice.
            CloseLogVoice();
            var sound = SoundController.Instance;
            foreach (var voice in novelCommand.currentVoiceList)
            {
                var key = SoundManager.Instance.GetKeyString(SoundType.Pcm, cs2Data.nextPcmIndex);
                sound.CommandClear(key);
                sound.CommandLoad(key, voice, false, true);
                sound.CommandPlay(key);
                logVoiceKeys.Add(key);
            }
        }

        public void CloseLogVoice()
        {
            foreach (var key in logVoiceKeys)
            {
                SoundController.Instance.CommandClear(key);
            }
            logVoiceKeys.Clear();
        }

        private void QuickSave()
        {
            var module = ModuleDalraDor2.DalraDor2;
            var info = module.saveInformation;
            // The thumbnail is stored in cs2Data before SaveData runs. The quick number advances,
            // and quick load is rechecked, only when the save succeeds.
            CreateSaveThumbnail();
            if (module.SaveData(info.nextQuickNo, false))
            {
                info.IncrementQuickNo();
                cs2Data.CheckCanQLoad();
                cs2Data.messageWindow.CompQSave();
            }
        }

        private void QuickLoad()
        {
            var no = ModuleDalraDor2.DalraDor2.saveInformation.NewestQuickSaveNo();
            // A negative number means there is no quick save, and nothing happens; otherwise
            // loading goes through the Load flow with loadDataNo set.
            if (no < 0) { return; }
            cs2Data.loadDataNo = no;
            OpenMenu(Flow.Load);
        }

        /// <summary>
        /// 子のスクリプトが終わったら、入力を受けるタスクを外す
        /// </summary>
        public void CheckActiveTask()
        {
            var input = Cs2InputManager.Instance;
            var active = input.ActiveTask;
            // An ExitCode other than -1, or an ended task, means the child is done, and the
            // virtual cursor is reset.
            if (active != null && (active.IsEnd || active.ExitCode != -1))
            {
                input.ResetVirtualCursorPosition();
            }
        }

        // ======================================================================
        //	表示
        // ======================================================================
        public void TemporaryHide(bool hide)
        {
            // Applies the same hide flag to all four plane and graphic controllers.
            PlaneController.Instance.TemporaryHideAll(hide);
            EplPlaneController.Instance.TemporaryHideAll(hide);
            GraphicController.Instance.TemporaryHideAll(hide);
            EmotePlaneController.Instance.TemporaryHideAll(hide);
        }

        public void HideDesyncTask()
        {
            foreach (var fes in cs2Data.desyncFes)
            {
                fes.Show(false);
            }
        }

        public void UpdateGraphic()
        {
            GraphicController.Instance.UpdateStatus();
        }

        public void UpdateSound()
        {
            SoundController.Instance.Update(0.0f);
        }

        /// <summary>
        /// 次の演出の元になる画面を取る。enableの時は次のフレームの画面を取る
        /// 演出の最中は、その演出が使っているので取らない
        /// </summary>
        public void RenderEffectCapture(bool enable, float priority = 45000)
        {
            var manager = cs2Data.globalMotionManager;
            // Skipped while a one-shot motion runs. With enable set, only the flag for the next
            // frame is raised and nothing is captured now.
            if (manager.isExecOneshot()) { return; }
            if (enable)
            {
                NextFrameCapture = true;
                return;
            }
            // The plane priority is converted to a Z depth, and the capture is taken at that
            // depth.
            manager.CaptureScreen(cs2Data.PlanePriorityToZ(priority));
        }

        /// <summary>
        /// セーブのサムネイルを画面から作る
        /// </summary>
        public void CreateSaveThumbnail()
        {
            var info = ConfigData.Instance.SaveInfo;
            int width = info.ThumbnailWidth, height = info.ThumbnailHeight;
            var capture = new CsGraphicCaptureTexture();
            capture.Capture(cs2Data.PlanePriorityToZ(45000), width, height);
            var rt = capture.renderTexture;
            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            var active = RenderTexture.active;
            RenderTexture.active = rt;
            // Reads a centred crop; a 1280x720 capture with a 320x180 thumbnail reads from (480,
            // 270). The active render texture is restored afterwards.
            tex.ReadPixels(new Rect((rt.width - width) / 2, (rt.height - height) / 2, width, height), 0, 0);
            RenderTexture.active = active;
            // Only the JPEG bytes are kept; the temporary texture and the capture are released
            // right away.
            cs2Data.saveThumbnail = tex.EncodeToJPG();
            Object.Destroy(tex);
            capture.Dispose();
        }

        /// <summary>
        /// 顔ウィンドウの立ち絵をメッセージウィンドウの位置に合わせる
        /// </summary>
        public void AdjustFaceMplPosition(string key)
        {
            var pos = cs2Data.messageWindow.GetPosition();
            EmotePlaneController.Instance.CommandShift(key, new Vector3(pos.x, pos.y, 0.0f));
        }

        public void SetFaceMplMaskArea(string key)
        {
            var pos = cs2Data.messageWindow.GetPosition();
            var rect = ConfigData.Instance.SystemSetting.fmplMaskRect;
            // The config rect is offset by the window position, so the mask follows the window.
            rect.position += new Vector2(pos.x, pos.y);
            EmotePlaneManager.Instance.SetClipRect(key, rect);
        }

        // ======================================================================
        //	セーブ
        // ======================================================================
        public void AddInitInfo()
        {
            if (!novelCommand.GetCurrentScene(out string scene, out int step)) { return; }
            var intVariableList = new List<int>();
            var globalIntVariableSet = GlobalData.Instance.globalVariableSet;
            // Exactly 512 global int variables are copied, in index order.
            for (int i = 0; i < 512; ++i)
            {
                intVariableList.Add(globalIntVariableSet.intVariable[i]);
            }
            cs2Data.routePathInfo.AddInitInfo(scene, step, intVariableList, StringVariable.Instance.Export());
        }

        /// <summary>
        /// 中断セーブは、再開したシーンが動き出したら消す
        /// </summary>
        public void DeleteInterruptionSave()
        {
            int no = ConfigData.Instance.SystemSetting.interruptionSaveDataNo;
            var manager = ModuleDalraDor2.DalraDor2.SaveManager;
            // Only save numbers above zero that exist on disk are deleted.
            if (no > 0 && manager.IsExistSaveFile(no))
            {
                manager.DeleteSaveFile(no);
            }
        }

        /// <summary>
        /// 現在のステップの文章を、言語ごとに名前と本文を繋いで入れる
        /// </summary>
        public void GetCurrentTextForSave(Dictionary<int, string> texts)
        {
            var manager = LocalizeSceneManager.Instance;
            int index = 0;
            foreach (var language in manager.Languages)
            {
                // Envea is skipped without advancing index, so the text index counts only the
                // other languages: for [X, Envea, Y], X reads index 0 and Y reads index 1.
                if (language == LanguageType.Envea) { continue; }
                // Text 0 starts the string, with null treated as empty, and texts 1 up to the
                // current text count are appended. The result is stored under the language's int
                // value.
                var builder = new StringBuilder(manager.GetText(0, index) ?? "");
                for (int i = 1; i <= novelCommand.GetCurrentTextCount(); i++)
                {
                    builder.Append(manager.GetText(i, index));
                }
                texts[(int)language] = builder.ToString();
                index++;
            }
        }
    }
}
