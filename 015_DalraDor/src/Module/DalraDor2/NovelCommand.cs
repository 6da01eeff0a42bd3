/*
 * Runs the script lines of one scene block for a novel player. Each frame, Play polls IsPlayWait,
 * and once the current wait ends it steps lines through PlayStep until a message waits for input,
 * a command model reports a wait status, or the data runs out. InitializeQueue builds command
 * models ahead of time into CommandQueue, and PlayStep takes them out by source line.
 * PlayNextBlock commits a finished block to the read, route and log data and asks the task for the
 * next step. The jump methods walk the same lines without display and stop at JumpStopCommand
 * entries or unread steps. ChangePlayer must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DalraDor.Command;
using DalraDor.Controller;
using DalraDor.Value;
using DalraDor.Config;
using DalraDor.Script;

namespace DalraDor.Module.DalraDor2
{
    public partial class NovelCommand
    {
        /// <summary>
        /// The player whose data, task and input this interpreter uses; ChangePlayer replaces it,
        /// and so does LoadScene when a new scene's player takes over.
        /// </summary>
        private Cs2Player cs2Player;
        /// <summary>
        /// Shared scene state: message window, play modes, timers and motion manager. It stays null
        /// until ChangePlayer runs, which is why IsPlayWait checks it before anything else.
        /// </summary>
        private Cs2Data cs2Data;
        /// <summary>
        /// The script position: current label, block and line. The loops here read it and step it.
        /// Look-ahead code saves it with ExportCurrent and puts it back with ImportCurrent.
        /// </summary>
        private LabelBlocks labelBlocks;
        /// <summary>
        /// In this file it is only used to reach FlowModel in ChangePlayer.
        /// </summary>
        private ScriptModel scriptModel;
        /// <summary>
        /// Strips comments from lines and tells message lines apart from command lines; every
        /// stepping method calls it.
        /// </summary>
        private Flow flowModel;

        /// <summary>
        /// Frame time scaled to 60 frames per second by Play; WaitTime waits in IsPlayWait count
        /// down in these units.
        /// </summary>
        private float deltaFrameCount;

        /// <summary>
        /// 入力待ちフラグ
        /// </summary>
        public bool IsInputWait { get; protected set; }

        /// <summary>
        /// 初期化必要
        /// </summary>
        protected bool isInitializeQueue;

        /// <summary>
        /// コールスタック
        /// </summary>
        private Stack<LabelBlocks.CurrentStock> callStack;

        /// <summary>
        /// ブロック移行
        /// </summary>
        private bool dontStepLine;

        /// <summary>
        /// 次のフレームまで停止
        /// </summary>
        private bool breakCurrentFrame;

        /// <summary>
        /// ボイスを含むメッセージか
        /// </summary>
        public bool IncludingVoice;

        /// <summary>
        /// 劇的モードを実行したか
        /// </summary>
        private bool executedDramaticMode;

        /// <summary>
        /// Emptied by ClearStepFlag each time a block is left.
        /// </summary>
        public List<string> currentVoiceList;

        /// <summary>
        /// ジャンプモードで使用できる命令
        /// </summary>
        private HashSet<string> JumpStopCommand = new HashSet<string>
        {
            "excmp",
            "end_of_kaisou",
            "sel",
            "fsel",
            "wp",
            "next",
            "jumpstop",
            "fex",
        };

        /// <summary>
        /// Set by PlayStep from the ending of the message. When true, PlayNextBlock keeps the
        /// window text instead of clearing it, and ClickStep passes it on to ClearDisplayMessage.
        /// </summary>
        private bool isContinueMessage;
        /// <summary>
        /// Set when a displayed line that is not the first of the block needs an automatic line
        /// feed; PlayNextBlock applies that feed once after advancing and then resets the flag.
        /// </summary>
        private bool isNextLineFeed;

        /// <summary>
        /// 自動モードやスキップモードを一時的に解除するフラグ
        /// </summary>
        private bool isCancelAutoSkip = false;

        /// <summary>
        /// Source line of the last non-message line met while queuing. InitializeQueue resets it to
        /// -1, and if it is still negative afterwards no End marker is queued.
        /// </summary>
        private int _sourceLine;

        /// <summary>
        /// プレイ中のコマンド
        /// </summary>
        public NovelCommandModel PlayingModel { get; private set; }

        /// <summary>
        /// Parsed form of the current message line. flowModel.IsMessageText fills it in PlayStep,
        /// and the display methods read its name and text lines.
        /// </summary>
        public MessageTextCsScene MessageText { get; private set; }

        /// <summary>
        /// スキップ終了
        /// </summary>
        public bool IsPlayModeJump { get; private set; }

        /// <summary>
        /// True only inside PlayJumpStep2; PlayCommand then runs just its short list of allowed
        /// commands.
        /// </summary>
        public bool IsPlayModeJumpStep2 { get; private set; }

        /// <summary>
        /// Holds the command models built by InitializeQueue, keyed by source line so PlayStep can
        /// play them when it reaches that line.
        /// </summary>
        public CommandQueue CommandQueue { get; private set; }

        public CommandResult CommandResult { get; private set; }

        /// <summary>
        /// cs2Data, labelBlocks and flowModel stay null here until ChangePlayer runs, so playback
        /// methods must not be called before then.
        /// </summary>
        public NovelCommand(Cs2Player player)
        {
            // The data is still being built here, so Cs2Data.SetPlayer calls ChangePlayer later.
            cs2Player = player;
            // Starts empty; while it holds anything, IsReadCurrent treats every step as read.
            callStack = new Stack<LabelBlocks.CurrentStock>();
            currentVoiceList = new List<string>();
            MessageText = new MessageTextCsScene();
            CommandQueue = new CommandQueue();
            CommandResult = new CommandResult();
        }

        /// <summary>
        /// Order matters: cs2Player and cs2Data are set before ChangeLabelBlocks, because the read,
        /// route and localization updates it triggers go through both.
        /// </summary>
        public void ChangePlayer(Cs2Player player)
        {
            cs2Player = player;
            cs2Data = player.GetCs2Data();
            ChangeLabelBlocks(cs2Player.GetLabelBlocks());
            scriptModel = cs2Player.GetScriptModel();
            flowModel = scriptModel.FlowModel;
        }

        /// <summary>
        /// Flushes read information for the old blocks before switching. It then drops queued
        /// commands and clears isInitializeQueue, so Play rebuilds the queue for the new blocks on
        /// its next call. With a null block only the clearing happens.
        /// </summary>
        public void ChangeLabelBlocks(LabelBlocks block)
        {
            if (labelBlocks != null)
            {
                UpdateReadInformation();
            }

            labelBlocks = block;
            CommandQueue.Clear();
            isInitializeQueue = false;
            if (labelBlocks != null)
            {
                // Marks the starting step as read and on the route, and passes the blocks to
                // OnChangeStep so the localization scene is set as well as the step.
                UpdateReadInformation();
                UpdateRouteInformation();
                OnChangeStep(labelBlocks);
            }
        }

        public void OnLoad()
        {
            IsInputWait = false;
            breakCurrentFrame = false;
            cs2Data.messageWindow.Clear();
            labelBlocks.Seek(0);
        }

        /// <summary>
        /// Returns true while playback must keep waiting. Despite being a getter, it runs down the
        /// auto timer, changes play mode, sets or clears preInput, ends motions and can call
        /// PlayNextBlock. Play reads it once per call.
        /// </summary>
        public bool IsPlayWait
        {
            get
            {
                var result = false;
                var isPlayWait = false;
                var isPlaying = false;
                if (cs2Data == null) { return false; }
                if (cs2Data.messageWindow == null) { return false; }
                // Auto and forced-auto handling runs first. A pending cancel returns to normal
                // mode. Otherwise, once motions and scrolling have finished, a decide press zeroes
                // remainAutoTime, and a timer at zero sets preInput as if the user clicked. When
                // PCM must finish first, the simulated click waits for that too.
                if (cs2Data.modeAutoNext || cs2Data.forceAutoState.Enable)
                {
                    if (isCancelAutoSkip)
                    {
                        cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal);
                        isCancelAutoSkip = false;
                        Cs2InputManager.Instance.ResetState();
                    }
                    else
                    if (!IsMotionUpdateOneshot() && !IsMessageScroll())
                    {
                        if (cs2Data.forceAutoState.Enable)
                        {
                            if (cs2Data.forceAutoState.EnableKey && cs2Player.InputIsDecide())
                            {
                                cs2Data.remainAutoTime = 0.0f;
                                cs2Player.preInput = true;
                            }
                        }
                        else
                        {
                            if (ConfigData.Instance.Text.PressDecideToNextAtAuto && cs2Player.InputIsDecide())
                            {
                                cs2Data.remainAutoTime = 0.0f;
                                cs2Player.preInput = true;
                            }
                        }

                        if (IsInputWait && cs2Data.remainAutoTime <= 0.0f)
                        {
                            if (ConfigData.Instance.Text.WaitPcmAtAuto || cs2Data.forceAutoState.Enable)
                            {
                                if (!SoundController.Instance.CommandIsPlay(SoundType.Pcm))
                                {
                                    cs2Player.preInput = true;
                                }
                            }
                            else
                            {
                                cs2Player.preInput = true;
                            }
                        }

                        // The timer only runs down while a wait status is set or input is awaited,
                        // or at any time when no model has played yet. For example, 0.5 seconds at
                        // 60 fps lasts about 30 polls.
                        if (PlayingModel != null)
                        {
                            if ((PlayingModel.WaitStatus.Status != WaitStatus.StatusType.None || IsInputWait) && cs2Data.remainAutoTime > 0.0f)
                            {
                                cs2Data.remainAutoTime -= UnityEngine.Time.deltaTime;
                            }
                        }
                        else
                        {
                            if (cs2Data.remainAutoTime > 0.0f)
                            {
                                cs2Data.remainAutoTime -= UnityEngine.Time.deltaTime;
                            }
                        }
                    }
                }

                // Read-skip stops on a pending cancel, and also drops to normal mode on unread
                // text unless the config allows skipping unread messages.
                if (cs2Data.modeReadSkip)
                {
                    if (isCancelAutoSkip)
                    {
                        cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal);
                        isCancelAutoSkip = false;
                        Cs2InputManager.Instance.ResetState();
                    }
                    else
                    if (!ConfigData.Instance.Text.EnableSkipUnreadMessage && !IsReadCurrent())
                    {
                        cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal);
                    }
                }

                if (IsInputWait)
                {
                    // 入力待ち中
                    // プレイ途中の場合は抜ける

                    // スキップフラグが押されているか
                    // マウスを押してない場合は解除する
                    isPlaying = true;
                    isPlayWait = true;

                    // If the message is still scrolling and key skip is on, the press only
                    // completes the text and is used up. Otherwise PCM may be stopped and
                    // PlayNextBlock advances; its ClearStepFlag then makes Play's loop stop before
                    // the new block runs.
                    if (cs2Player.preInput)
                    {
                        if (IsMessageScroll() && cs2Data.KeySkip != KeySkipStatus.Off)
                        {
                            SkipMessageScroll();
                            cs2Player.preInput = false;
                        }
                        else
                        {
                            // PCMをキーストップする
                            if (ConfigData.Instance.Text.StopPcmNextMessage)
                            {
                                SoundController.Instance.CommandClearAll(SoundType.Pcm);
                            }

                            isPlayWait = false;
                            result = true;
                            PlayNextBlock();
                        }
                    }
                    else
                    {
                        // With no press yet, the input marker is requested once the text has
                        // finished drawing, with pageNext passed along.
                        if (!cs2Data.messageWindow.dispInputWait)
                        {
                            if (cs2Data.messageWindow.isDrawText)
                            {
                                if (!IsMessageScroll())
                                {
                                    cs2Data.messageWindow.WaitInput(true, cs2Data.pageNext);
                                }
                            }
                        }
                    }
                }
                else if (PlayingModel != null)
                {
                    // Each wait type decides isPlayWait. A false result clears the model's wait
                    // status below, so the next Play call steps lines again.
                    switch (PlayingModel.WaitStatus.Status)
                    {
                        // 演出待ち
                        case WaitStatus.StatusType.Effect:
                            // Effect waits last while any one-shot motion runs. A press with key
                            // skip on first completes scrolling text. If motions are still
                            // running, result is set instead, so TerminateOneshotMotion below cuts
                            // them short.
                            isPlaying = true;
                            isPlayWait = false;
                            isPlayWait = IsMotionUpdateOneshot();
                            if (!isPlayWait)
                            {
                                if (cs2Data.globalMotionManager.isExecOneshot())
                                {
                                    isPlayWait = true;
                                }
                            }

                            if (cs2Player.preInput && cs2Data.KeySkip != KeySkipStatus.Off)
                            {
                                if (IsMessageScroll())
                                {
                                    SkipMessageScroll();
                                    cs2Player.preInput = false;
                                }
                                else
                                {
                                    if (isPlayWait)
                                    {
                                        result = true;
                                    }
                                }
                            }

                            // When KeySkip is On, or Control with skip held, the wait ends only in
                            // read-skip or while skip is held. In other cases the press is cleared
                            // without ending the wait.
                            if (isPlayWait && cs2Player.preInput)
                            {
                                if (cs2Data.KeySkip == KeySkipStatus.On || cs2Data.KeySkip == KeySkipStatus.Control && cs2Player.InputIsSkip())
                                {
                                    if (cs2Data.modeReadSkip || cs2Player.InputIsSkip())
                                    {
                                        isPlayWait = false;
                                    }
                                }
                                else
                                {
                                    cs2Player.preInput = false;
                                }
                            }

                            break;

                        // A press with key skip on leaves isPlayWait false, so the timed wait ends
                        // after any scrolling text is completed. Otherwise WaitTime drops by
                        // deltaFrameCount: 30 at 30 fps loses 2 per poll and ends after 15 polls.
                        case WaitStatus.StatusType.WaitTime:
                            isPlaying = true;
                            if (cs2Player.preInput && cs2Data.KeySkip != KeySkipStatus.Off)
                            {
                                if (IsMessageScroll())
                                {
                                    SkipMessageScroll();
                                    cs2Player.preInput = false;
                                }
                            }
                            else
                            {
                                if (PlayingModel.WaitStatus.WaitTime <= 0.0f)
                                {
                                    isPlayWait = false;
                                }
                                else
                                {
                                    PlayingModel.WaitStatus.SetTime(PlayingModel.WaitStatus.WaitTime - deltaFrameCount);
                                    isPlayWait = true;
                                }
                            }
                            break;

                        // @wait_pcmtick コマンド待ち。
                        case WaitStatus.StatusType.TagTick:

                            // Waits until PCM elapsed time reaches waitPcmTagTime. When
                            // GetElapsedTime gives 0 or less, waitPcmTagTime itself counts down in
                            // seconds instead. Example: a tag time of 1.5 keeps waiting at an
                            // elapsed time of 1.2 and stops waiting at 1.6.
                            isPlaying = true;

                            {
                                float remainTime = SoundController.Instance.GetElapsedTime();
                                if (remainTime <= 0)
                                {
                                    cs2Data.waitPcmTagTime -= UnityEngine.Time.deltaTime;
                                    if (cs2Data.waitPcmTagTime > 0.0f)
                                    {
                                        isPlayWait = true;
                                    }
                                }
                                else
                                {
                                    if (cs2Data.waitPcmTagTime > remainTime)
                                    {
                                        isPlayWait = true;
                                    }
                                }
                            }

                            if (cs2Player.preInput && cs2Data.KeySkip != KeySkipStatus.Off)
                            {
                                if (IsMessageScroll())
                                {
                                    SkipMessageScroll();
                                    cs2Player.preInput = false;
                                }
                                else
                                {
                                    if (!IsMotionUpdateOneshot())
                                    {
                                        isPlayWait = false;
                                    }
                                }
                            }

                            break;

                        // Param[0] is a track number. A value of -1 waits for any SE; any other
                        // value builds the key from the type name and the track, so track 3 gives
                        // the name, a space, then 3. A key-skip press ends the wait unless
                        // one-shot motions are still running.
                        case WaitStatus.StatusType.Se:
                            isPlaying = true;
                            {
                                int trackNo = int.Parse(PlayingModel.WaitStatus.Param[0]);
                                var sound = SoundController.Instance;
                                bool isPlaySe = false;
                                isPlayWait = false;

                                if (trackNo == -1)
                                {
                                    isPlaySe = sound.CommandIsPlay(SoundType.Se);
                                }
                                else
                                {
                                    var key = string.Format("{0} {1}", SoundType.Se.NameString(), trackNo);
                                    isPlaySe = sound.CommandIsPlay(key);
                                }

                                if (isPlaySe)
                                {
                                    isPlayWait = true;
                                }
                            }
                            if (cs2Player.preInput && cs2Data.KeySkip != KeySkipStatus.Off)
                            {
                                if (IsMessageScroll())
                                {
                                    SkipMessageScroll();
                                    cs2Player.preInput = false;
                                }
                                else
                                {
                                    if (!IsMotionUpdateOneshot())
                                    {
                                        isPlayWait = false;
                                    }
                                }
                            }
                            break;

                        // Same rules as the SE wait, applied to PCM tracks.
                        case WaitStatus.StatusType.Pcm:
                            isPlaying = true;
                            {
                                int trackNo = int.Parse(PlayingModel.WaitStatus.Param[0]);
                                var sound = SoundController.Instance;
                                bool isPlayPcm = false;
                                isPlayWait = false;

                                if (trackNo == -1)
                                {
                                    isPlayPcm = sound.CommandIsPlay(SoundType.Pcm);
                                }
                                else
                                {
                                    var key = string.Format("{0} {1}", SoundType.Pcm.NameString(), trackNo);
                                    isPlayPcm = sound.CommandIsPlay(key);
                                }

                                if (isPlayPcm)
                                {
                                    isPlayWait = true;
                                }
                            }
                            if (cs2Player.preInput && cs2Data.KeySkip != KeySkipStatus.Off)
                            {
                                if (IsMessageScroll())
                                {
                                    SkipMessageScroll();
                                    cs2Player.preInput = false;
                                }
                                else
                                {
                                    if (!IsMotionUpdateOneshot())
                                    {
                                        isPlayWait = false;
                                    }
                                }
                            }
                            break;

                        // Waits until PlaneController reports the video as loaded; input does not
                        // end this wait.
                        case WaitStatus.StatusType.VideoLoad:
                            isPlaying = true;
                            isPlayWait = false;
                            if (!PlaneController.Instance.IsVideoLoaded())
                            {
                                isPlayWait = true;
                            }
                            break;

                        // Waits until PlaneController reports the video as playing; input does not
                        // end this wait either.
                        case WaitStatus.StatusType.VideoPlay:
                            isPlaying = true;
                            isPlayWait = false;
                            if (!PlaneController.Instance.IsVideoPlay())
                            {
                                isPlayWait = true;
                            }
                            break;

                        // キー入力待つ
                        case WaitStatus.StatusType.Key:
                            // Any press ends a key wait, whatever the key skip setting.
                            isPlaying = true;
                            isPlayWait = true;
                            if (cs2Player.preInput)
                            {
                                isPlayWait = false;
                            }
                            break;

                        // MPL完了待ち
                        case WaitStatus.StatusType.Mpl:
                            // Waits for global one-shot motions and emote effects. With KeySkip
                            // On, a press is kept, so result stays set and TerminateOneshotMotion
                            // cuts the effects. With Control it is kept only while skip is held,
                            // and in other cases it is cleared before it can set result.
                            isPlaying = true;
                            isPlayWait = false;
                            var emoteController = EmotePlaneController.Instance;
                            if (cs2Data.globalMotionManager.isExecOneshot())
                            {
                                isPlayWait = true;
                            }
                            else
                            if (emoteController.IsEffecting())
                            {
                                isPlayWait = true;
                            }

                            if(cs2Player.preInput && cs2Data.KeySkip != KeySkipStatus.Off)
                            {
                                if (isPlayWait)
                                {
                                    result = true;
                                }
                            }

                            if (isPlayWait && cs2Player.preInput)
                            {
                                if (cs2Data.KeySkip == KeySkipStatus.On)
                                {
                                }
                                else if (cs2Data.KeySkip == KeySkipStatus.Control)
                                {
                                    if (!cs2Player.InputIsSkip())
                                    {
                                        cs2Player.preInput = false;
                                    }
                                }
                                else
                                {
                                    cs2Player.preInput = false;
                                }
                            }

                            break;

                        // Both statuses leave isPlayWait false, so they are cleared on the first
                        // poll.
                        case WaitStatus.StatusType.Particle:
                            break;

                        case WaitStatus.StatusType.MplPre:
                            break;
                    }

                    // プレイ中で終わり
                    if (!isPlayWait)
                    {
                        PlayingModel.WaitStatus.Clear();
                    }
                }

                // プレイ中でマウスを押したらスキップモード
                // マウスを押してない場合は解除する
                if (cs2Player.preInput)
                {
                    result = true;
                }

                // 連続演出の終了
                if (result)
                {
                    TerminateOneshotMotion();
                }

                // スキップ中以外はキャプチャ終了
                if (isPlaying && !isPlayWait && !cs2Player.GetSkipStatus())
                {
                    cs2Player.RenderEffectCapture(false, 45000);
                }

                // True tells Play not to step any further lines this frame.
                return isPlayWait;
            }
        }

        /// <summary>
        /// True while any layer or the 2D camera has an unfinished one-shot motion, or the global
        /// manager is running one. The first match returns at once.
        /// </summary>
        private bool IsMotionUpdateOneshot()
        {
            foreach (var layer in cs2Data.layerGroup.GetLayers())
            {
                if (!layer.IsTerminateOneshotMotion)
                {
                    return true;
                }
            }
            if (cs2Data.cs2Camera2D != null)
            {
                if (!cs2Data.cs2Camera2D.IsTerminateOneshotMotion)
                {
                    return true;
                }
            }
            if (cs2Data.globalMotionManager != null)
            {
                if (cs2Data.globalMotionManager.isExecOneshot())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops the input wait and sets breakCurrentFrame, so Play's loop exits before stepping.
        /// The message is cleared as a continued or a fresh one according to isContinueMessage.
        /// </summary>
        public void ClickStep()
        {
            IsInputWait = false;
            breakCurrentFrame = true;
            ClearDisplayMessage(isContinueMessage);
        }

        /// <summary>
        /// 通常再生開始
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Play(float deltaTime)
        {
            // With both jump flags off, PlayStep displays text and PlayNextBlock uses PlayNext
            // instead of PlayNextJump.
            IsPlayModeJump = false;
            IsPlayModeJumpStep2 = false;

            // 初回のみ処理する
            if (!isInitializeQueue)
            {
                InitializeQueue();
                isInitializeQueue = true;
                // The first call after a block change only builds the queue; stepping starts on
                // the following call.
                return;
            }

            AddQueueScript();

            // Example: a deltaTime of 0.0333 gives 2.0, the amount each WaitTime wait loses per
            // poll.
            deltaFrameCount = deltaTime * 60.0f;

            // 自動モード、スキップモードの解除判定
            CheckAutoSkipCancel();

            // 立ち絵の自動変更予約
            if (cs2Data.reserveAutoFace)
            {
                // A reserved auto face is applied first. The restart counter, set to 2 by
                // ReserveAutoFace, only counts down on calls where nothing is reserved. It reaches
                // 0 on the second such call, and link animation then restarts.
                SetAutoFace(cs2Data.reserveAutoFaceName);
            }
            else
            // 立ち絵のリンクアニメーションリスタートカウンタが有効になっている場合
            if (cs2Data.restartLinkAnimationCounter > 0)
            {
                cs2Data.restartLinkAnimationCounter--;
                if (cs2Data.restartLinkAnimationCounter == 0)
                {
                    PlayLinkAnimation(true);
                }
            }

            // 再生終わるまで進める
            var isPlayWait = this.IsPlayWait;
            // Each pass runs one line. The loop ends on an input wait, on a wait status, on
            // breakCurrentFrame, or at the end of data with nothing left on the call stack.
            while (!isPlayWait)
            {
                // PlayNextBlock inside IsPlayWait leaves this set through ClearStepFlag, so the
                // new block's first line runs on the next frame.
                if (breakCurrentFrame)
                {
                    breakCurrentFrame = false;
                    break;
                }

                // データの最後かチェックする
                if (labelBlocks.IsEnd)
                {
                    // スタックをチェックして前のデータに戻るか
                    if (!PopCurrent())
                    {
                        // With no caller left to return to, the script waits for input at the end
                        // of data. A successful return rebuilds the queue only if a block change
                        // has reset isInitializeQueue.
                        WaitInput();
                        break;
                    }
                    else
                    {
                        // 初回のみ処理する
                        if (!isInitializeQueue)
                        {
                            InitializeQueue();
                            isInitializeQueue = true;
                        }

                        AddQueueScript();
                    }
                }

                // Reset before every line, so only a command run in this step can stop the
                // advance.
                dontStepLine = false;

                // 処理をする
                PlayStep();

                // 行送り
                // コマンドによってブロック移行させてない場合
                if (!dontStepLine)
                {
                    labelBlocks.StepLine(1);
                }

                // 入力待ちチェック
                if (IsInputWait)
                {
                    isPlayWait = true;
                }

                // プレイモード中止判定
                if (PlayingModel != null)
                {
                    // A command that set a wait status stops the loop; IsPlayWait handles that
                    // status on later frames.
                    if (PlayingModel.WaitStatus.Status != WaitStatus.StatusType.None)
                    {
                        break;
                    }
                }
            }

            // Runs any pending emote fade once per Play call, after stepping.
            EmoteFade();

            // 画像の更新
            if (cs2Data.updateImage)
            {
                // Reapplies the auto face for the current speaker when updateImage is flagged,
                // then clears the flag.
                SetAutoFace(cs2Data.currentMessageName);
                cs2Data.updateImage = false;
            }
        }

        /// <summary>
        /// ジャンプモード
        /// ステップ2（継続不可能命令まで）
        /// </summary>
        /// <param name="init">記憶の初期化を行うか</param>
        /// <param name="stop">継続不可能の命令までで停止したか</param>
        /// <returns></returns>
        public bool PlayJumpStep2(out bool init, out bool stop)
        {
            // With both jump flags set, nothing is displayed and PlayCommand allows only its short
            // list of commands.
            IsPlayModeJump = true;
            IsPlayModeJumpStep2 = true;

            init = false;
            stop = false;

            AddQueueScript();

            // Loops until PlayStepForJumpStep2 returns false or the data ends. At the end of data
            // with no caller, the result of PlayNextBlock is returned; in jump mode that is false
            // when the task has no next jump step or the new step is unread.
            while (true)
            {
                // データの最後かチェックする
                if (labelBlocks.IsEnd)
                {
                    // スタックをチェックして前のデータに戻るか
                    if (!PopCurrent())
                    {
                        if (!PlayNextBlock())
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                dontStepLine = false;

                // 一気に飛ぶ機能
                if (!PlayStepForJumpStep2(out init, out stop))
                { 
                    // If the stopping line moved the position itself, the position is left alone;
                    // otherwise it steps past the stop line. Both paths return true, and init and
                    // stop tell the caller why the walk ended.
                    if (dontStepLine)
                    {
                        break;
                    }
                    else
                    {
                        labelBlocks.StepLine(1);
                        break;
                    }
                }

                // ファイルを飛ばす場合は行送りしない
                if (!dontStepLine)
                {
                    labelBlocks.StepLine(1);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs lines in jump mode with PlayStep until something sets the input wait or a wait
        /// status. Returns false when the data ends with neither a caller nor a next block, or when
        /// it stops on Quit, Move or MoveProc.
        /// </summary>
        public bool PlayJumpStep3()
        {
            IsPlayModeJump = true;
            IsPlayModeJumpStep2 = false;

            // 記憶の初期化
            if (!isInitializeQueue)
            {
                InitializeQueue();
                isInitializeQueue = true;
            }

            // 改ページは予約状態になるため、ジャンプが始まるとき解除しておく。
            cs2Data.pageNext = false;
            AddQueueScript();

            // 入力待ちが起動するまで
            IsInputWait = false;
            // Cleared first, so the loop runs until a stepped line sets it again.
            while (!IsInputWait)
            {
                // データの最後かチェックする
                if (labelBlocks.IsEnd)
                {
                    // スタックをチェックして前のデータに戻るか
                    if (PopCurrent() || PlayNextBlock())
                    {
                        break;
                    }

                    return false;
                }

                dontStepLine = false;
                PlayStep();

                // 行送り
                // コマンドによってブロック移行させてない場合
                if (!dontStepLine)
                {
                    labelBlocks.StepLine(1);
                }

                // プレイモード中止判定
                if (PlayingModel != null)
                {
                    if (PlayingModel.WaitStatus.Status != WaitStatus.StatusType.None)
                    {
                        break;
                    }
                }
            }

            // 継続モーションの終了
            TerminateContinueMotion();
            // Sound one-shot motions are ended together with the continuing motions of the
            // graphics controllers.
            SoundController.Instance.TerminateOneshotMotion();

            // 中止
            if (PlayingModel != null)
            {
                switch (PlayingModel.WaitStatus.Status)
                {
                    case WaitStatus.StatusType.Quit:
                    case WaitStatus.StatusType.Move:
                    case WaitStatus.StatusType.MoveProc:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs one line. Message lines are parsed into MessageText and shown unless jumping.
        /// If-lines run their tail. Other lines play the models queued for their source line, or
        /// are evaluated as an expression when none were queued.
        /// </summary>
        public void PlayStep()
        {
            string line = labelBlocks.GetLine();
            flowModel.CutComment(ref line);

            // Blank or comment-only lines do nothing, and the caller still steps past them.
            if (string.IsNullOrWhiteSpace(line)) { return; }

            // メッセージチェック
            if (flowModel.IsMessageText(line, this.MessageText))
            {
                // 継続メッセージチェック
                isContinueMessage = IsContinueMessage(MessageText.GetLine());

                // 改ページ
                if (IsNextPage(MessageText.GetLine()))
                {
                    // pageNext stays set until PlayNextBlock uses it for novelPageTopIndex and
                    // clears it.
                    cs2Data.pageNext = true;
                }

                if (!this.IsPlayModeJump)
                {
                    // 名前描画
                    if (MessageText.IsSetName)
                    {
                        DisplayMessageName();
                    }

                    // メッセージ描画
                    if (MessageText.CurrentLine > 0)
                    {
                        // Only the line at index CurrentLine is drawn, and only when CurrentLine
                        // is positive.
                        DisplayMessageText(MessageText.CurrentLine);
                        if (ConfigData.Instance.Text.SkipScrollReadMessage)
                        {
                            if (IsReadCurrent())
                            {
                                // 既読スキップ状態
                                SkipMessageScroll();
                            }
                        }

                        // 劇的モード
                        if (cs2Data.modeAutoNext)
                        {
                            // Dramatic mode runs once per block in auto mode: Show gets false when
                            // the message has voice and true otherwise. ClearStepFlag resets
                            // executedDramaticMode for the next block.
                            if (ConfigData.Instance.Effect.EnableDramaticMode)
                            {
                                if (!this.executedDramaticMode)
                                {
                                    // 劇的モード
                                    if (this.IncludingVoice)
                                    {
                                        cs2Data.messageWindow.Show(false);
                                    }
                                    else
                                    {
                                        cs2Data.messageWindow.Show(true);
                                    }

                                    this.executedDramaticMode = true;
                                }
                            }
                        }
                    }
                }

                return;
            }

            // 文字列置換
            line = GlobalData.Instance.stringVariable.Convert(line);
            // The enumerator walks the substituted line; IsIfCommand and PlayIf move it forward as
            // they parse.
            var enumerator = new StringEnumerator(line);

            // if文チェック
            if (IsIfCommand(enumerator))
            {
                PlayIf(enumerator);
                return;
            }

            // キューに登録されているかどうか
            int soruceLine = labelBlocks.CurrentSourceLine;

            // The lookup uses the source line number, which matches the _sourceLine recorded when
            // InitializeQueue queued this line. When SetCurrentLine returns false, the line is
            // evaluated as an expression.
            if (!CommandQueue.SetCurrentLine(soruceLine))
            {
                // ここに来るのは、演算

                string result = null;
                VariableData.Instance.CalcExpression(line, out result);
            }
            else
            {
                // Plays queued models in order until one is a NovelCommandModel with a wait status
                // or Dequeue fails. A quit request stops before the next model plays.
                do
                {
                    CommandModel model;
                    if (!CommandQueue.Dequeue(out model))
                    {
                        break;
                    }

                    if (cs2Player.isQuit)
                    {
                        return;
                    }

                    model.Play();
                    // The cast gives null for models that are not NovelCommandModel, and the loop
                    // then goes on to the next one.
                    this.PlayingModel = model as NovelCommandModel;
                }
                while (this.PlayingModel == null || this.PlayingModel.WaitStatus.Status == WaitStatus.StatusType.None);
            }
        }

        /// <summary>
        /// A variant of PlayStep for jump step 2. Messages are parsed but ignored; if-lines, stop
        /// checks, a few listed commands and expressions run. Returns false to end the walk, with
        /// init set for initialize_header and stop for a stop command that applies.
        /// </summary>
        public bool PlayStepForJumpStep2(out bool init, out bool stop)
        {
            init = false;
            stop = false;

            string line = labelBlocks.GetLine();
            flowModel.CutComment(ref line);

            if (string.IsNullOrWhiteSpace(line)) { return true; }

            // メッセージチェック
            if (!flowModel.IsMessageText(line, this.MessageText))
            {
                // 文字列置換
                line = GlobalData.Instance.stringVariable.Convert(line);
                var enumerator = new StringEnumerator(line);

                // if文チェック
                if (IsIfCommand(enumerator))
                {
                    PlayIf(enumerator);
                    return true;
                }

                // The line is split on spaces and tabs; the first token is the command name.
                var dest = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (dest.Length == 0) { return true; }
                if (dest[0] == "initialize_header")
                {
                    init = true;
                    return false;
                }
                // 停止コマンドチェック
                else if (this.JumpStopCommand.Contains(dest[0]))
                {
                    switch (dest[0])
                    {
                        // end_of_kaisou stops only in kaisou play mode. fex stops only with sel or
                        // inf2 as its argument. jumpstop stops unless its argument evaluates to 0.
                        // excmp, sel, fsel, wp and next always stop.
                        case "end_of_kaisou":
                            if (cs2Data.playModeKaisou)
                            {
                                stop = true;
                            }
                            break;
                        case "fex":
                            if (dest.Length >= 2)
                            {
                                switch (dest[1])
                                {
                                    case "sel":
                                    case "inf2":
                                        stop = true;
                                        break;
                                }
                            }
                            break;
                        case "jumpstop":
                            stop = true;
                            if (dest.Length >= 2)
                            {
                                // With no argument, jumpstop always stops; an argument that
                                // evaluates to 0 lets the jump continue.
                                int result = VariableData.Instance.GetParamInt(1, dest[1]);
                                if (result == 0)
                                {
                                    // 停止しない設定
                                    stop = false;
                                }
                            }
                            break;
                        default:
                            stop = true;
                            break;
                    }
                }

                if (stop)
                {
                    return false;
                }

                // Known commands that are not in the list below are skipped during this step.
                // Anything that is not a command is evaluated as an expression, so variable
                // assignments still take effect.
                if (cs2Data.mainCommand.TryGetCommand(dest[0]))
                {
                    switch (dest[0])
                    {
                        case "next":
                            IncrementReadInformation();
                            var scene = GlobalData.Instance.stringVariable.Convert(dest[1]);
                            LoadScene(scene);
                            return false;
                        case "max":
                        case "str":
                        case "frameon":
                        case "frameoff":
                        case "forcemesdel":
                        case "mesdraw":
                        case "dic_reg":
                        case "dic_check_update":
                        case "dic_reset_apend":
                            PlayCommand(enumerator.Remain);
                            break;
                    }
                }
                else
                {
                    string result = null;
                    VariableData.Instance.CalcExpression(line, out result);
                }
            }

            return true;
        }

        /// <summary>
        /// Looks ahead from the current position to the end of the data without following the call
        /// stack. It reports whether a stop command lies ahead, or an initialize_header line when
        /// modeInitializeHeader is set. The saved position is restored afterwards, so the position
        /// does not change.
        /// </summary>
        public bool CheckJumpStop(bool modeInitializeHeader)
        {
            // 現在の情報を退避しておく
            var export = labelBlocks.ExportCurrent();
            bool stop = false;

            while (true)
            {
                // データの最後かチェックする
                if (labelBlocks.IsEnd)
                {
                    break;
                }

                dontStepLine = false;
                if (!CheckJumpStep(modeInitializeHeader))
                {
                    stop = true;
                    break;
                }

                // 行送り
                // コマンドによってブロック移行させてない場合
                if (!dontStepLine)
                {
                    labelBlocks.StepLine(1);
                }
            }

            labelBlocks.ImportCurrent(export);
            return stop;
        }

        /// <summary>
        /// Returns false when the line would stop a jump. Message lines never stop one. An if-line
        /// whose condition fails is passed over; one that holds is judged by the text after its
        /// closing parenthesis. In header mode, if-lines are not evaluated and only
        /// initialize_header counts.
        /// </summary>
        protected bool CheckJumpStep(bool modeInitializeHeader)
        {
            string line = labelBlocks.GetLine();
            flowModel.CutComment(ref line);
            if (string.IsNullOrWhiteSpace(line))
            {
                return true;
            }

            // メッセージチェック
            if (!flowModel.IsMessageText(line, null))
            {
                if (!modeInitializeHeader)
                {
                    // 文字列置換
                    line = GlobalData.Instance.stringVariable.Convert(line);
                    var enumerator = new StringEnumerator(line);

                    // if文チェック
                    if (IsIfCommand(enumerator))
                    {
                        // ジャンプモードで停止命令が実行される条件なら停止する
                        if (!PlayIf(enumerator, false))
                        {
                            return true;
                        }
                        // PlayIf with play false has moved the enumerator past ')' and the spaces
                        // after it, so Remain is the guarded command.
                        line = enumerator.Remain;
                    }
                }

                var dest = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (dest.Length > 0)
                {
                    // 記憶の初期化
                    if (modeInitializeHeader)
                    {
                        if (dest[0] == "initialize_header")
                        {
                            return false;
                        }
                    }
                    else if (this.JumpStopCommand.Contains(dest[0]))
                    {
                        switch (dest[0])
                        {
                            case "end_of_kaisou":
                                if (cs2Data.playModeKaisou)
                                {
                                    return false;
                                }
                                return true;

                            case "fex":
                                if (dest.Length >= 2)
                                {
                                    switch (dest[1])
                                    {
                                        case "sel":
                                        case "inf2":
                                            return false;
                                    }
                                }
                                return true;

                            case "jumpstop":
                                if (dest.Length >= 2)
                                {
                                    int result = VariableData.Instance.GetParamInt(1, dest[1]);
                                    if (result == 0)
                                    {
                                        // 停止しない設定
                                        return true;
                                    }
                                }
                                return false;
                            default:
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// ステップ中のフラグをクリア
        /// </summary>
        protected void ClearStepFlag()
        {
            // Called from PlayNextBlock and ResetLine. Setting breakCurrentFrame makes the running
            // Play loop exit before stepping, and clearing preInput keeps the press that advanced
            // the block from being used again.
            IsInputWait = false;
            cs2Data.firstPcmPlay = true;
            cs2Player.preInput = false;
            breakCurrentFrame = true;

            this.IncludingVoice = false;
            this.executedDramaticMode = false;

            cs2Data.setFace = false;

            this.currentVoiceList.Clear();

            // Clearing the last model's wait lets IsPlayWait treat the new block as not waiting.
            if (PlayingModel != null)
            {
                PlayingModel.WaitStatus.Clear();
            }
        }

        /// <summary>
        /// 次のブロックに移行する
        /// </summary>
        /// <returns></returns>
        protected bool PlayNextBlock()
        {
            // Marks the step being left as read before the task moves on, so the IsReadCurrent
            // check further down looks at the new step.
            UpdateReadInformation();

            ClearStepFlag();

            // ボイスを強制的に終了する
            cs2Player.CloseLogVoice();

            // リップシンク終了
            cs2Data.StopLipSync();

            // The log entry uses the text and name gathered while the block was shown, and
            // ApendLog clears them. The first call only creates the log and adds no entry.
            ApendLog();

            // 現在表示中のメッセージを終了する
            if (!IsPlayModeJump)
            {
                // 入力待ちを終了する
                cs2Data.messageWindow.WaitInput(false, false);

                // 継続メッセージではない場合
                if (!isContinueMessage)
                {
                    // 強制的にメッセージ情報を消去されてしまうので注意

                    ClearMessageText();
                    // isContinueMessage is false in this branch, so the window is fully cleared
                    // and the stored speaker name is reset.
                    ClearDisplayMessage(isContinueMessage);
                    isNextLineFeed = false;
                }
                else
                {
                    ClearDisplayMessage(true);
                }

                cs2Player.NextFrameCapture = true;
            }

            // 先読み
            if (!this.IsPlayModeJump)
            {
                FileCacheManager.Instance.LookAhead(this.labelBlocks, 1);
            }

            // The task moves to its next step, through PlayNextJump when jumping. A false result
            // returns at once and leaves isContinueMessage and pageNext as they were.
            bool isPlayScene = false;
            if (IsPlayModeJump)
            {
                isPlayScene = cs2Player.GetTask().PlayNextJump();
                if (isPlayScene == false)
                {
                    return false;
                }
            }
            else
            {
                isPlayScene = cs2Player.GetTask().PlayNext();
                if (isPlayScene == false)
                {
                    return false;
                }
            }

            // 現在位置記憶
            if (cs2Data.mesMode == Cs2Data.MesMode.Novel)
            {
                // In novel mode, novelPageTopIndex holds the first step of the current page and is
                // -1 after a page ends. Example: when step 7 continues into step 8, it becomes 8
                // and stays there through later continued steps. A non-continued step resets it to
                // -1. Other modes record the step only after a page break.
                if (!isContinueMessage)
                {
                    cs2Data.novelPageTopIndex = -1;
                }
                else
                {
                    if (cs2Data.novelPageTopIndex == -1)
                    {
                        cs2Data.novelPageTopIndex = cs2Player.GetCurrentStepNo();
                    }
                }
            }
            else
            {
                if (cs2Data.pageNext)
                {
                    cs2Data.novelPageTopIndex = cs2Player.GetCurrentStepNo();
                }
            }

            isContinueMessage = false;
            cs2Data.pageNext = false;

            // ログ情報用
            cs2Player.CurrentText = "";
            cs2Player.CurrentName = "";
            cs2Player.isFadeEmote = false;

            // A pending automatic line feed is applied after the advance, so the continued text
            // starts on a new line.
            if (isNextLineFeed)
            {
                cs2Data.messageWindow.LineFeed();
                isNextLineFeed = false;
            }

            // Called without blocks, this updates only the localization step, not the scene.
            OnChangeStep();

            if (!IsPlayModeJump)
            {
                // 立ち絵の自動変更クリアチェック
                if (!isContinueMessage)
                {
                    CheckAutoFaceClear();
                }
            }

            if (IsPlayModeJump)
            {
                // 未読ならそこで止める
                if (!IsReadCurrent())
                {
                    return false;
                }
            }

            // Reached only once the new step is accepted: it is added to the route, then the
            // variable and particle backups run for it.
            UpdateRouteInformation();

            cs2Data.BackupValiable();
            cs2Data.BackupParticle();

            return true;
        }

        protected void WaitInput()
        {
            // Used when the data ends with no caller. Clearing preInput means an earlier press
            // does not end this wait straight away.
            IsInputWait = true;
            cs2Player.preInput = false;

            EmoteFade();
        }

        private void EmoteFade()
        {
            // Starts a one-time redraw fade when isFadeEmote is set and no global one-shot is
            // running. Outside skip the flag is cleared either way, so a busy frame drops the fade
            // instead of retrying it; during skip the flag is kept.
            if (!cs2Player.GetSkipStatus())
            {
                if (cs2Player.isFadeEmote)
                {
                    var manager = cs2Data.globalMotionManager;
                    if (!manager.isExecOneshot())
                    {
                        var globalMotion = manager.CreateMotion(GlobalMotionManager.MotionType.RDRAW, 0) as GlobalMotionRdraw;
                        if (globalMotion != null)
                        {
                            cs2Player.RenderEffectCapture(false, 45000);
                            globalMotion.Start(cs2Player.frameFadeEmote, 45000);
                        }
                    }

                    cs2Player.isFadeEmote = false;
                }
            }
        }

        private void CheckPause()
        {
        }

        private void CheckCopyMessage()
        {
        }

        private void CheckM2CopyMessage()
        {
        }

        protected void CheckAutoFaceClear()
        {
            // Scans forward from the current line for a message that names a speaker, then
            // restores the position. If none is found and @set_face is not active, the auto face
            // is cleared. The scan ends only when a message with a name is found or GetLine
            // returns null.
            if (cs2Data.autoFace)
            {
                var export = labelBlocks.ExportCurrent();
                var readMessageText = new MessageTextCsScene();
                var flag = false;
                while (true)
                {
                    var line = labelBlocks.GetLine();
                    if (line == null) { break; }

                    // メッセージ行チェック
                    if (flowModel.IsMessageText(line, readMessageText))
                    {
                        if (readMessageText.IsSetName)
                        {
                            flag = true;
                            break;
                        }
                    }

                    labelBlocks.StepLine(1);
                }

                labelBlocks.ImportCurrent(export);

                if (!flag)
                {
                    // @set_faceが指定されている場合はここで変更しない
                    if (!cs2Data.setFace && cs2Data.autoFace)
                    {
                        ClearAutoFace();
                    }
                }
            }
        }

        /// <summary>
        /// 現在のメッセージデータの名前を表示
        /// </summary>
        public void DisplayMessageName()
        {
            var name = MessageText.NameText;
            DisplayMessageName(name);
        }

        /// <summary>
        /// Shows a speaker name. Variables are substituted, and the name table supplies the ID
        /// passed to the window. For display, only the text after the first full-width ＠ is kept,
        /// so "x＠y" shows "y". MessageText.NameText, not text, drives the auto face and
        /// currentMessageName.
        /// </summary>
        public void DisplayMessageName(string text, bool autoface = true)
        {
            // 文字列置換
            text = GlobalData.Instance.stringVariable.Convert(text);

            // 名前テーブルが登録されている場合は置き換え
            int nameNo = cs2Data.nameTable.GetTableNo(text);
            // nameId comes from the substituted script name, before localization may replace the
            // text.
            int nameId = cs2Data.nameTable.GetID(nameNo);

            DalraDor.Log("0 : " + text);

            // Names always use localization index 0; when the manager has no text there, the
            // script name is kept.
            text = ConvertLocalizedName(text, 0);

            // ルビを切り捨て
            // 表示上のみ
            int rubyIndex = text.IndexOf("＠");
            if (rubyIndex >= 0)
            {
                text = text.Remove(0, rubyIndex + 1);
            }

            cs2Player.CurrentName = text;

            cs2Data.messageWindow.SetName(text, nameId);

            // 立ち絵の自動変更処理
            if (autoface)
            {
                SetAutoFace(MessageText.NameText);
            }

            cs2Data.currentMessageName = MessageText.NameText;
        }

        /// <summary>
        /// 現在のメッセージデータのテキスト指定行を表示
        /// </summary>
        /// <param name="index"></param>
        public void DisplayMessageText(int index)
        {
            string text = MessageText[index];
            DisplayMessageText(text);
        }


        /// <summary>
        /// 現在のメッセージデータのテキスト指定行の文章を返す
        /// </summary>
        /// <param name="index"></param>
        public string GetMessageTextFromIndex(int index)
        {
            return MessageText[index];
        }

        /// <summary>
        /// Counts lines displayed in the current block, with 0 meaning none yet. Body text uses
        /// localization indexes from 1, since index 0 is used for names. ClearDisplayMessage and
        /// ClearMessageText reset it.
        /// </summary>
        int DisplayTextIndex = 0;

        /// <summary>
        /// 指定テキストを描画
        /// </summary>
        /// <param name="text"></param>
        public void DisplayMessageText(string text)
        {
            // Example: after a clear, the first call looks up index 1 and leaves the counter at 2,
            // and the next call uses 2. firstDispText is true only for that first call, which
            // never asks for an automatic line feed.
            var firstDispText = DisplayTextIndex == 0;

            DisplayTextIndex = UnityEngine.Mathf.Max(1, DisplayTextIndex);
            text = ConvertLocalizedText(text, DisplayTextIndex, 0);

            DalraDor.Log($"{DisplayTextIndex} : {text}");
            DisplayTextIndex++;

            var stringVariable = GlobalData.Instance.stringVariable;
            var isReadCurrent = IsReadCurrent();
            cs2Data.messageWindow.SetReadStatus(isReadCurrent);

            // 文字列置換
            text = stringVariable.Convert(text);

            // ログに追加する
            // System時の表示文字列は注意
            cs2Player.CurrentText += text;

            // エスケープチェック
            if (!Cs2LogInfo.LogNode.IsEndEsc(text))
            {
                // Unless IsEndEsc says the text already ends with an escape, a line-break escape
                // and ';' are appended to the log text, so lines joined within one block stay
                // apart.
                cs2Player.CurrentText += "\\n" + ";";
            }

            // 劇的モードチェック
            if (ConfigData.Instance.Effect.EnableDramaticMode && cs2Data.modeAutoNext)
            {
                // nothing
            }
            else
            {
                // 劇的モード以外はここで触る
                if (!cs2Data.messageWindow.isDisplay)
                {
                    // In auto mode with dramatic mode on, PlayStep handles showing the window;
                    // otherwise a hidden window is shown here at full alpha.
                    cs2Data.messageWindow.Show(true);
                    cs2Data.messageWindow.SetAlpha(255);
                }
            }

            // メッセージ描画
            cs2Data.messageWindow.SetString(text);

            // マナ改行
            isNextLineFeed = !firstDispText && this.IsAutoLineFeed(text);

            // After Draw(-1), skip status completes the text at once, and CalcAutoModeTime gets
            // the character count for the auto timer.
            cs2Data.messageWindow.Draw(-1);

            if (cs2Player.GetSkipStatus())
            {
                cs2Data.messageWindow.Skip();
            }

            cs2Player.CalcAutoModeTime(text.Length, false);
        }

        /// <summary>
        /// 表示中のメッセージを削除する
        /// </summary>
        /// <param name="continueMessage"></param>
        public void ClearDisplayMessage(bool continueMessage)
        {
            // Resets the line counter in both cases. A continued message calls Input and
            // ClearSaveMessage and keeps the window text; otherwise the window and the stored
            // speaker name are cleared.
            DisplayTextIndex = 0;

            if (continueMessage)
            {
                // 継続メッセージ
                cs2Data.messageWindow.Input();
                cs2Data.messageWindow.ClearSaveMessage();
            }
            else
            {
                // 非継続メッセージ
                cs2Data.messageWindow.Clear();
                cs2Data.currentMessageName = null;
            }
        }

        /// <summary>
        /// メッセージテキストを削除する
        /// </summary>
        public void ClearMessageText()
        {
            DisplayTextIndex = 0;
            MessageText.Clear();
        }

        /// <summary>
        /// メッセージがスクロル中か
        /// </summary>
        /// <returns></returns>
        public bool IsMessageScroll()
        {
            // True only while text is being drawn and the window still reports drawing.
            return cs2Data.messageWindow.isDrawText && cs2Data.messageWindow.IsDraw();
        }

        /// <summary>
        /// もし文字送りをしていれば、文字送りをキャンセルして全て表示する
        /// </summary>
        public void SkipMessageScroll()
        {
            // Under forced auto, scrolling text can be completed only when its key is enabled;
            // otherwise the call does nothing.
            if (!cs2Data.forceAutoState.Enable)
            {
                // メッセージ送り中の場合は直ちに全て表示する
                cs2Data.messageWindow.Skip();
            }
            else
            {
                if (cs2Data.forceAutoState.EnableKey)
                {
                    // メッセージ送り中の場合は直ちに全て表示する
                    cs2Data.messageWindow.Skip();
                }
            }
        }

        /// <summary>
        /// if文かどうか
        /// </summary>
        /// <param name="enumerator"></param>
        /// <returns></returns>
        public bool IsIfCommand(StringEnumerator enumerator)
        {
            // Moves the shared enumerator forward. On success it sits just after '(', which PlayIf
            // depends on. Example: "if (f) cmd" passes, but "iff(" fails because the character
            // after "if" is not '('.
            enumerator.SkipSpace();

            // "if"で始まるかチェック
            if (!enumerator.Compare("if")) { return false; }
            enumerator.MoveNext();
            enumerator.MoveNext();

            // 「if」(...)のスペース削除
            enumerator.SkipSpace();

            // （チェック
            if (enumerator.Current != '(') { return false; }
            enumerator.MoveNext();

            return true;
        }

        /// <summary>
        /// if文を実行する
        /// </summary>
        /// <param name="enumerator"></param>
        /// <param name="play"></param>
        /// <returns></returns>
        public bool PlayIf(StringEnumerator enumerator, bool play = true)
        {
            // if文チェック

            // 演算実行
            if (!VariableData.Instance.CalcExpression(enumerator)) { return false; }

            // 実行結果チェック
            bool result = false;
            // The enumerator must already sit after '(' from IsIfCommand. A bool result must be
            // true; otherwise an int must be non-zero, and any other type fails. Then ')' must
            // follow, and the rest runs when play is true. The return is true only when the
            // condition holds and the syntax checks pass.
            var value = VariableData.Instance.ResultValue;

            bool boolResult;
            if (value.GetBool(out boolResult))
            {
                if (!boolResult)
                {
                    return false;
                }
                else
                {
                    result = true;
                }
            }

            // bool型ではない場合
            if (!result)
            {
                int intResult;
                if (value.GetInt(out intResult))
                {
                    // 0以外なら条件正解とみなす
                    if (intResult == 0)
                    {
                        return false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }

            // 条件結果に合わなかった場合
            if (!result) { return false; }

            // ")"チェック
            if (enumerator.Current != ')') { return false; }
            enumerator.MoveNext();

            // 空白を削除し、残りを実行する
            enumerator.SkipSpace();

            // 文字列を実行する
            if (play)
            {
                // コマンド・演算
                PlayCommand(enumerator.Remain);
            }

            return true;
        }

        private void PlayCommand(string commandLine)
        {
            // Runs the command or expression after an if, or a listed command in jump step 2.
            // Outside jump step 2, a known command is built and played at once rather than queued.
            // An unknown first word makes the whole text an expression.
            var commands = commandLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            // コマンド実行
            if (cs2Data.mainCommand.TryGetCommand(commands[0]))
            {
                // スキップ以上進める命令か
                if (!IsPlayModeJumpStep2)
                {
                    NovelCommandModel model;
                    cs2Data.mainCommand.CallCommand(this, commands, out model);
                    if (model != null)
                    {
                        model.Play();
                        // Setting PlayingModel lets the Play loops see any wait status this
                        // command set.
                        this.PlayingModel = model;
                    }
                }
                else
                {
                    switch (commands[0])
                    {
                        // スキップ以上進めるコマンド
                        case "next":
                        case "max":
                        case "str":
                        case "frameon":
                        case "frameoff":
                        case "forcemesdel":
                        case "mesdraw":
                        case "dic_reg":
                        case "dic_check_update":
                        case "dic_reset_apend":
                            NovelCommandModel model;
                            cs2Data.mainCommand.CallCommand(this, commands, out model);
                            if (model != null)
                            {
                                model.Play();
                                this.PlayingModel = model;
                            }
                            break;
                    }
                }
            }
            // 演算実行
            else
            {
                string result = null;
                VariableData.Instance.CalcExpression(commandLine, out result);
            }
        }

        /// <summary>
        /// コマンドキューの初期化
        /// </summary>
        protected void InitializeQueue()
        {
            // 現在の情報を退避しておく
            var export = labelBlocks.ExportCurrent();

            // Builds command models for each label in the blocks, one label at a time, and
            // restores the position afterwards. It stops at the first label whose queuing reports
            // an end command.
            this._sourceLine = -1;
            var labels = new List<string>();

            // ブロック内の情報を予約する
            foreach (var label in labelBlocks.EnumerateLabels())
            {
                // ラベルセット
                labels.Clear();
                labels.Add(label);

                if (!QueueBlock(labels))
                {
                    break;
                }
            }

            if (this._sourceLine >= 0)
            {
                this.CommandQueue.Enqueue(CommandModel.End);
            }

            // 記憶を戻す
            labelBlocks.ImportCurrent(export);

            // Outside jump mode, files are read ahead with a look-ahead of 0 here, while
            // PlayNextBlock uses 1.
            if (!IsPlayModeJump)
            {
                // 先読み
                FileCacheManager.Instance.LookAhead(this.labelBlocks, 0);
            }
        }

        /// <summary>
        /// クエリスクリプトをキューに登録する
        /// </summary>
        protected void AddQueueScript()
        {

        }

        /// <summary>
        /// 現在の行をキューに登録しておく
        /// </summary>
        /// <returns></returns>
        protected bool QueueBlock(List<string> label = null)
        {
            // 現在の情報を退避しておく
            var export = labelBlocks.ExportCurrent();

            // 初期のラベルセット
            if (label != null)
            {
                // Walks the lines of one label and queues each non-message line through
                // QueueCommand under its source line. The position is restored on every exit.
                // False means a command reported an end, and InitializeQueue then stops. With no
                // label given, the current label is used as it is.
                labelBlocks.SetLabel(label);
            }
            else
            {
                label = labelBlocks.CurrentLabel;
            }

            // 現在のブロックがnullでない限りループ
            // labelBlocks.GetLine()はブロックの終端では次のブロックまで走るので、今のブロックを走るようにする
            if (labelBlocks.CurrentBlock != null)
            {
                while (true)
                {
                    string line;
                    if (!labelBlocks.GetLine(out line)) { break; }

                    flowModel.CutComment(ref line);
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // メッセージ行のチェック
                        if (!flowModel.IsMessageText(line, null))
                        {
                            // 行数をセット
                            _sourceLine = labelBlocks.CurrentSourceLine;

                            // コマンドチェック
                            if (!QueueCommand(labelBlocks, line))
                            {
                                labelBlocks.ImportCurrent(export);
                                return false;
                            }
                        }
                    }

                    labelBlocks.StepLine(1);
                }
            }

            // 取り出した時と同じ場所にする
            labelBlocks.ImportCurrent(export);

            return true;
        }

        public bool QueueCommand(LabelBlocks labelBlocks, string command)
        {
            // Plain statements return true without queuing. For a known command, CallCommand
            // builds a model, which is stored under _sourceLine for PlayStep to play later, and
            // its files are registered for caching. The result's IsEnd ends the queuing.
            command = command.Trim();
            var commands = command.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            // ただのステートメントなら無視
            if (!cs2Data.mainCommand.TryGetCommand(commands[0]))
            {
                return true;
            }

            // コマンドなら登録するか
            NovelCommandModel model;
            var result = cs2Data.mainCommand.CallCommand(this, commands, out model);

            // コマンド登録
            QueueCommandModel(model);

            // 登録コマンド情報
            if (model != null)
            {
                labelBlocks.AddCacheFileName(model.Files);
            }

            return !result.IsEnd;
        }

        public bool QueueCommandModel(NovelCommandModel model)
        {
            // Null models are not queued and return false; all others go under the current
            // _sourceLine, which QueueBlock sets before calling.
            if (model == null)
            {
                return false;
            }

            CommandQueue.Enqueue(_sourceLine, model);

            return true;
        }


        /////////////////////////////////////////////////////////////////////////


        public void ClearQueue()
        {
            CommandQueue.Clear();
        }

        /////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// 継続以外のモーションの終了
        /// </summary>
        /// <returns></returns>
        public bool IsTerminateOneshotMotion()
        {
            // True only when every listed controller reports its one-shot motions finished and the
            // global manager runs none.
            if (!PlaneController.Instance.IsTerminateOneshotMotion()) { return false; }
            if (!GraphicController.Instance.IsTerminateOneshotMotion()) { return false; }
            if (!RelativeStatusController.Instance.IsTerminateOneshotMotion()) { return false; }
            if (!CameraController.Instance.IsTerminateOneshotMotion()) { return false; }
            if (cs2Data.globalMotionManager.isExecOneshot()) { return false; }

            return true;
        }

        /// <summary>
        /// 継続以外のモーションの終了処理
        /// </summary>
        /// <returns></returns>
        public void TerminateOneshotMotion()
        {
            // Called by IsPlayWait when a press or skip should cut running effects short.
            PlaneController.Instance.TerminateOneshotMotion();
            GraphicController.Instance.TerminateOneshotMotion();
            RelativeStatusController.Instance.TerminateOneshotMotion();
            CameraController.Instance.TerminateOneshotMotion();
            EmotePlaneController.Instance.TerminateOneshotMotion();
            cs2Data.globalMotionManager.TerminateOneshot();
        }

        /// <summary>
        /// 継続モーションの終了
        /// </summary>
        /// <returns></returns>
        public void TerminateContinueMotion()
        {
            // Besides the continuing motions of each controller, the global manager's one-shots
            // are ended too.
            PlaneController.Instance.TerminateContinueMotion();
            GraphicController.Instance.TerminateContinueMotion();
            RelativeStatusController.Instance.TerminateContinueMotion();
            CameraController.Instance.TerminateContinueMotion();
            EmotePlaneController.Instance.TerminateContinueMotion();
            cs2Data.globalMotionManager.TerminateOneshot();
        }

        public bool IsIncludeContinueMotion()
        {
            // True as soon as any controller reports a continuation motion.
            if (PlaneController.Instance.IsIncludeContinuationMotion()) { return true; }
            if (GraphicController.Instance.IsIncludeContinuationMotion()) { return true; }
            if (RelativeStatusController.Instance.IsIncludeContinuationMotion()) { return true; }
            if (CameraController.Instance.IsIncludeContinuationMotion()) { return true; }
            if (EmotePlaneController.Instance.IsIncludeContinuationMotion()) { return true; }

            return false;
        }

        public void PushCurrent()
        {
            // Steps past the calling line before saving, so a return resumes at the line after the
            // call.
            labelBlocks.StepLine(1);
            callStack.Push(labelBlocks.ExportCurrent());
        }

        public bool PopCurrent()
        {
            // With an empty stack it returns false and leaves the position and dontStepLine
            // unchanged.
            if (callStack.Count == 0) { return false; }
            var value = callStack.Pop();
            labelBlocks.ImportCurrent(value);
            // The saved position is already past the calling line, so the main loop must not step.
            dontStepLine = true;

            return true;
        }

        public void CallLabel(string label)
        {
            // Jumps to block 1 of the label, so "foo" becomes "foo.1". If that block is missing,
            // the pushed position is popped back, which leaves the position just past the call
            // line.
            PushCurrent();
            if (!labelBlocks.SetCurrentBlock(label + ".1"))
            {
                PopCurrent();
                // 飛ぼうとしたブロックが存在しない
                return;
            }

            // Starts at the first line of the called block; dontStepLine keeps the main loop from
            // skipping that line.
            labelBlocks.Seek(0);
            dontStepLine = true;
        }

        /// <summary>
        /// 現在のシーン情報・ステップ情報を更新する
        /// </summary>
        public void UpdateReadInformation()
        {
            // Records the current scene and step as read. It does nothing when labelBlocks is null
            // or the label has no step part.
            string scene;
            int step;
            if (!GetCurrentScene(out scene, out step)) { return; }
            GlobalData.Instance.alreadyReadInformation.UpdateInformation(scene, step);
        }

        /// <summary>
        /// 同じシーンでステップ情報が飛び飛びな場合の
        /// 未読スキップ対策
        /// </summary>
        public void IncrementReadInformation()
        {
            // 現在の情報を取得して一歩先に進む場合
            string scene;
            // Passes step + 1 for the current scene: at step 4, step 5 is recorded.
            int step;
            if (!GetCurrentScene(out scene, out step)) { return; }
            GlobalData.Instance.alreadyReadInformation.UpdateInformation(scene, step + 1);
        }

        /// <summary>
        /// 経路情報を更新する
        /// </summary>
        private void UpdateRouteInformation()
        {
            // Nothing happens while the flow manager is in LogRet. If the route has no initial
            // info after this update, a snapshot of the first 512 global ints and an export of the
            // string variables is stored with this scene and step.
            string scene;
            int step;
            if (!GetCurrentScene(out scene, out step)) { return; }

            if (cs2Player.flowManager.GetCurrentFlow() != Cs2FlowManager.Flow.LogRet)
            {
                cs2Data.routePathInfo.UpdateStep(scene, step);
                if (cs2Data.routePathInfo.GetInitInfoCount() == 0)
                {
                    var intVariableList = new List<int>();
                    var globalIntVariableSet = GlobalData.Instance.globalVariableSet;
                    for (int i = 0; i < 512; ++i)
                    {
                        intVariableList.Add(globalIntVariableSet.intVariable[i]);
                    }
                    var strVariableExport = StringVariable.Instance.Export();
                    cs2Data.routePathInfo.AddInitInfo(scene, step, intVariableList, strVariableExport);
                }
            }
        }

        /// <summary>
        /// ログに情報を追加する
        /// </summary>
        private void ApendLog()
        {
            // The first call only creates the log with the configured line limit. Later calls add
            // the finished block's text, name, PCM list and tips ID under its route index and
            // step. The gathered values are reset in both cases.
            if (cs2Data.logInfo == null)
            {
                cs2Data.logInfo = new Cs2LogInfo(cs2Player, ConfigData.Instance.SystemSetting.LogLineLimit);
            }
            else
            {
                var raw = cs2Data.routePathInfo.GetCurrentRawPosition();
                cs2Data.logInfo.Add(cs2Data.routePathInfo.GetIndexFromRawPosition(raw), cs2Player.GetCurrentStepNo(), cs2Player.CurrentText, cs2Player.CurrentName, cs2Player.CurrentPcmList, cs2Player.CurrentTipsID);
            }

            cs2Player.CurrentText = "";
            cs2Player.CurrentName = "";
            cs2Player.CurrentPcmList.Clear();
            cs2Player.CurrentTipsID = -1;
        }

        /// <summary>
        /// 現在の命令が読み終わっているかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsReadCurrent()
        {
            // コール中は既読扱いにする
            if (callStack.Count > 0)
            {
                return true;
            }

            string scene;
            int step;
            GetCurrentScene(out scene, out step);
            return GlobalData.Instance.alreadyReadInformation.IsAlreadyRead(scene, step);
        }

        public bool StepLine()
        {
            return labelBlocks.StepLine(1);
        }

        public string GetCurrentLine()
        {
            // Returns the current line with comments cut, without stepping.
            var line = labelBlocks.GetLine();
            flowModel.CutComment(ref line);

            return line;
        }

        /// <summary>
        /// 立ち絵の自動変更
        /// 名前を基に変更する
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool SetAutoFace(string name)
        {
            // Sets the face beside the message from a speaker name. The reservation is always used
            // up. Nothing changes unless autoFace is on and @set_face is off, and an empty name
            // clears the face. It returns false on every path.
            cs2Data.reserveAutoFace = false;

            if (!cs2Data.autoFace)
            {
                return false;
            }

            var graphicManager = GraphicManager.Instance;
            var emoteManager = EmotePlaneManager.Instance;

            if (cs2Data.setFace)
            {
                return false;
            }

            if (System.String.IsNullOrEmpty(name))
            {
                // 描画なしでクリア
                ClearAutoFace();
                return false;
            }

            string nameString;

            // ＠があったら、それ以降を無視
            int rubyIndex = name.IndexOf("＠");
            // Only the part before ＠ is matched, and only when ＠ is not the first character: "x＠y"
            // matches "x", while "＠y" is used whole.
            if (rubyIndex > 0)
            {
                nameString = name.Substring(0, rubyIndex);
            }
            else
            {
                nameString = name;
            }

            // 名前テーブルにあるか
            int nameNo = cs2Data.nameTable.GetTableNo(nameString);

            // A name that is not in the table clears the face in the else branch below.
            if (nameNo >= 0)
            {
                // 立ち絵の変更
                if (!cs2Data.autoFaceMode)
                {
                    // fwフラグを取得
                    var key = graphicManager.GetKeyString(GraphicType.Fw, 0);
                    // Fw mode: for each CG slot, the CG's file, or failing that the emote on the
                    // matching mpl slot, is tested against the name's prefix. On a match, the face
                    // file from ConvertToFace is loaded into Fw 0 unless Fw 0 already shows it
                    // (its file name is lowered for the check). The loop does not stop at a match.
                    var targetGraphic = graphicManager[key] as CsGraphicAtrasTexture;

                    if (targetGraphic != null)
                    {
                        // 立ち絵FWの変更
                        int count = GraphicType.Cg.MaxCount();
                        for (int i = 0; i < count; ++i)
                        {
                            string matchingFacePath = null;

                            key = graphicManager.GetKeyString(GraphicType.Cg, i);
                            var cg = graphicManager[key] as CsGraphicAtrasTexture;
                            if(cg != null)
                            {
                                var cgStatus = (Status.GraphicVisualStatusSet)cg.VisualStatusSet;
                                if(!System.String.IsNullOrEmpty(cgStatus.FileName))
                                {
                                    matchingFacePath = cgStatus.FileName;
                                }
                            }

                            // 立ち絵はcg未定義の場合mplがfmplにセットされているのでこちらをチェック
                            if(matchingFacePath == null)
                            {
                                // Keys here are built as "mpl" plus a space and the slot number,
                                // for example "mpl 2".
                                key = $"mpl {i}";
                                var mpl = emoteManager[key];
                                if(mpl != null)
                                {
                                    if(!System.String.IsNullOrEmpty(mpl.emoteName))
                                    {
                                        matchingFacePath = mpl.emoteName;
                                    }
                                }
                            }

                            // 前方一致チェック
                            if (matchingFacePath != null && cs2Data.nameTable.ComparePrefix(nameNo, matchingFacePath))
                            {
                                // 全レイヤーの立ち絵変更
                                var faceFilePath = cs2Data.nameTable.ConvertToFace(nameNo, matchingFacePath);
                                // 立ち絵ファイル名が同一でない場合
                                if (targetGraphic.FileName.ToLower() != faceFilePath)
                                {
                                    key = graphicManager.GetKeyString(GraphicType.Fw, 0);
                                    var faceFwGraphic = graphicManager[key];
                                    if (faceFwGraphic != null)
                                    {
                                        // 描画情報のクリア
                                        faceFwGraphic.ClearStatus();
                                        faceFwGraphic.UpdateStatus();

                                        // 立ち絵の変更

                                        Controller.GraphicController.Instance.CommandLoad(key, faceFilePath, null);

                                        // Debug Log
                                        DalraDor.Log("Set AutoFace " + faceFilePath);

                                        cs2Data.messageWindow.SetFace(faceFwGraphic.referenceId, faceFwGraphic, false);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Mpl mode: the target is the face slot from GetKeyString(0, true). Each mpl
                    // slot whose emote matches the name's prefix gets its face file loaded into
                    // the target, linked for animation, and fitted to the face position and mask
                    // area.
                    var targetMpl = emoteManager.GetKeyString(0, true);
                    var targetEmote = emoteManager[targetMpl];
                    if(targetEmote != null)
                    {
                        // Lowered once before the loop, so every comparison uses the emote shown
                        // on entry.
                        var beforeEmotePath = targetEmote.emoteName.ToLower();
                        
                        int count = GraphicType.Mpl.MaxCount();
                        for (int i = 0; i < count; ++i)
                        {
                            string matchingFacePath = null;
                            
                            // 立ち絵はcg未定義の場合mplがfmplにセットされているのでこちらをチェック
                            var emoteKey = emoteManager.GetKeyString(i, false);
                            var mpl = emoteManager[emoteKey];
                            if (mpl != null)
                            {
                                if (!System.String.IsNullOrEmpty(mpl.emoteName))
                                {
                                    matchingFacePath = mpl.emoteName;
                                }
                            }
                            
                            // 前方一致チェック
                            if (matchingFacePath != null && cs2Data.nameTable.ComparePrefix(nameNo, matchingFacePath))
                            {
                                var faceFilePath = cs2Data.nameTable.ConvertToFace(nameNo, matchingFacePath);
                                
                                // 立ち絵ファイル名が同一でない場合
                                if(beforeEmotePath != faceFilePath)
                                {
                                    var faceFpcEmote = emoteManager[targetMpl];
                                    
                                    if (faceFpcEmote != null)
                                    {
                                        // 描画情報のクリア
                                        faceFpcEmote.ClearStatus();
                                        faceFpcEmote.UpdateStatus();
                                        
                                        // 立ち絵の変更

                                        Controller.EmotePlaneController.Instance.CommandLoad(targetMpl, faceFilePath);
                                        emoteManager.LinkAnimation(emoteKey, targetMpl);
                                        cs2Player.AdjustFaceMplPosition(targetMpl);
                                        cs2Player.SetFaceMplMaskArea(targetMpl);
                                        
                                        // Debug Log
                                        DalraDor.Log("Set AutoFace " + faceFilePath);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // 立ち絵を表示などしている場合表示しておく
                ClearAutoFace();
            }

            return false;
        }

        private void PlayLinkAnimation(bool play)
        {
            // 自動変更モード時はリンクアニメーションの有効無効を切り替える
            if (cs2Data.autoFaceMode)
            {
                // Only mpl mode has a link animation to pause or resume; in Fw mode this does
                // nothing.
                var targetMpl = EmotePlaneManager.Instance.GetKeyString(0, true);
                EmotePlaneManager.Instance.PlayLinkAnimation(targetMpl, play);
            }
        }

        public void ReserveAutoFace(string name)
        {
            // Defers the face change to the next Play call and pauses link animation; Play
            // restarts it once this counter of 2 runs out.
            cs2Data.reserveAutoFace = true;
            cs2Data.reserveAutoFaceName = name;

            //立ち絵の自動変更予約時にリンクアニメーションを試行する場合リンクアニメーションを停止する
            PlayLinkAnimation(false);
            //立ち絵のリンクアニメーションリスタートカウンタ予約
            cs2Data.restartLinkAnimationCounter = 2;
        }

        public void ClearAutoFace()
        {
            // クリア画像はなしなので、描画情報が分からない状態にする
            if (!cs2Data.autoFaceMode)
            {
                // Fw mode: each Fw graphic that has a file is cleared, its color mode is kept and
                // set again, and the window drops that face.
                var manager = GraphicManager.Instance;

                var keyList = manager.GetTypeKeys(GraphicType.Fw);
                foreach (var key in keyList)
                {
                    var graphic = manager[key];
                    var graphicTexture = graphic as CsGraphicAtrasTexture;
                    if(!String.IsNullOrEmpty(graphicTexture.FileName))
                    {
                        var mode = graphicTexture.GetColorMode();

                        graphicTexture.ClearGraphic();
                        graphicTexture.SetColorMode(mode);

                        cs2Data.messageWindow.ClearFace(graphicTexture.referenceId);
                    }
                }
            }
            else
            {
                // Mpl mode: every face slot up to Fmpl's count is cleared.
                var manager = EmotePlaneManager.Instance;

                int count = GraphicType.Fmpl.MaxCount();
                for (int i = 0; i < count; ++i)
                {
                    var key = manager.GetKeyString(i, true);
                    var emote = manager[key];
                    if(emote != null)
                    {
                        emote.ClearPlane();
                    }
                }
            }
        }

        /// <summary>
        /// 現在のブロックの先頭に移動する
        /// </summary>
        public void ResetLine()
        {
            // Rewinds to the block's start and clears the per-block flags, which also sets
            // breakCurrentFrame so the current Play loop stops.
            labelBlocks.Seek(0);
            ClearStepFlag();
        }

        /// <summary>
        /// 現在のブロック内にある任意のステップ
        /// </summary>
        /// <param name="step"></param>
        public void SeekStep(int step)
        {
            string scene;
            int before;
            GetCurrentScene(out scene, out before);

            if (step <= 0) { step = 1; }

            labelBlocks.SetLabel(string.Format("{0}.{1}", scene, step));
            labelBlocks.Seek(0);
        }

        public bool GetCurrentScene(out string label, out int step)
        {
            // The first two parts of CurrentLabel are taken as scene name and step number; the
            // method returns false when there is no label or it has fewer than two parts.
            label = "";
            step = 0;
            if (labelBlocks == null) { return false; }

            var currentLabel = labelBlocks.CurrentLabel;
            if (currentLabel == null) { return false; }
            if (currentLabel.Count <= 1) { return false; }
            label = currentLabel[0];
            step = int.Parse(currentLabel[1]);

            return true;
        }

        public bool LoadScene(string label)
        {
            // Ends the current task and loads the named scene as a TaskCs2Scene with the old task
            // as parent. It then points the message and menu windows at the new task and switches
            // cs2Player and cs2Data to its player before starting the script. It returns false
            // when the load gives no TaskCs2Scene, after the old task has already ended.
            var lastTask = cs2Player.parentTask;
            cs2Player.EndTask();

            var task = Module.ModuleDalraDor2.DalraDor2.LoadScene(label) as TaskCs2Scene;
            if (task == null) { return false; }

            if (task != null)
            {
                task.OnLabelChanged();
                task.SetParent(lastTask);

                // ロード画面削除
                ScriptFlow.Instance.LoadedScene(task);

                // メニュー・メッセージ
                cs2Data.messageWindow.ResetParentTask(task);
                cs2Data.menuWindow.ResetParentTask(task);

                var player = task.GetPlayer();
                cs2Player = player;
                cs2Data.SetPlayer(player);

                player.StartScript(lastTask);

                UpdateRouteInformation();

                // Set so the caller's loop does not step past the first line of the new scene.
                dontStepLine = true;
            }

            return true;
        }

        public bool IsContinueMessage(string mes)
        {
            // 継続メッセージか

            // ノベルモード
            if (cs2Data.mesMode == Cs2Data.MesMode.Novel)
            {
                // 改ページがなければ続き
                return !IsNextPage(mes);
            }

            // Outside novel mode, a message continues only when it ends with \K or \k. For
            // example, text ending in \k continues there, while in novel mode only a trailing \P
            // or \p ends the page.
            if (mes.EndsWith("\\K") || mes.EndsWith("\\k"))
            {
                return true;
            }

            return false;
        }

        public bool IsAutoLineFeed(string mes)
        {
            // EOF入力待ち
            if (mes.EndsWith("\\K") || mes.EndsWith("\\k"))
            {
                return false;
            }

            // 改行制御
            if (mes.EndsWith( "\\@" ))
            {
                return false;
            }

            // Reaching here means the text ends with none of \K, \k or \@, so a line feed follows
            // it.
            return true;
        }

        public bool IsEscapeKeyWait(string mes)
        {
            // EOF入力待ち
            if (mes.EndsWith("\\K") || mes.EndsWith("\\k"))
            {
                return true;
            }

            return false;
        }

        public bool IsNextPage(string mes)
        {
            // 改ページ
            if (mes.EndsWith("\\P") || mes.EndsWith("\\p"))
            {
                // Only the trailing escape counts; a \P inside the text does not make a page
                // break.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 自動モード、スキップモードのキャンセルチェック
        /// </summary>
        private void CheckAutoSkipCancel()
        {
            // This only flags the cancel, and IsPlayWait carries it out on its next poll. Forced
            // auto cannot be cancelled here.
            if (!cs2Data.forceAutoState.Enable)
            {
                if (cs2Data.modeAutoNext)
                {
                    if (cs2Player.InputCancelAuto())
                    {
                        isCancelAutoSkip = true;
                    }
                }

                if (cs2Data.modeReadSkip)
                {
                    if (cs2Player.InputCancelSkip())
                    {
                        isCancelAutoSkip = true;
                    }
                }
            }
        }

        /// <summary>
        /// ファイルロード画面に行く前まで
        /// 操作中断中の形態に戻す処理
        /// </summary>
        public void ResumePlay()
        {
            // Builds the queue if a block change left it unbuilt, so the next Play call steps
            // lines instead of only building the queue.
            if (!isInitializeQueue)
            {
                InitializeQueue();
                isInitializeQueue = true;
            }
        }

        private void OnChangeStep(LabelBlocks labelBlocks = null)
        {
            string label;
            int step;
            if (!GetCurrentScene(out label, out step))
            {
                step = 1;
                return;
            }

            // Syncs LocalizeSceneManager. The scene is set only when blocks are passed, and the
            // step is always set zero-based, so step 3 becomes 2. CheckScene runs with the label's
            // last step when the blocks provide it.
            var lsm = LocalizeSceneManager.Instance;
            if(labelBlocks != null)
            {
                lsm.SetScene(label);
            }
            lsm.SetStep(step - 1);

            int maxStep;
            if (labelBlocks != null && labelBlocks.TryGetLastLabel(label, out maxStep))
            {
                lsm.CheckScene(label, maxStep);
            }
        }

        private string ConvertLocalizedName(string originalText, int langIndex = 0)
        {
            // Always looks up text ID 0; langIndex picks the language, and a null result keeps the
            // script name.
            var textId = 0;
            var localizedText = LocalizeSceneManager.Instance.GetText(textId, langIndex);
            if(localizedText == null)
            {
                localizedText = originalText;
            }

            return localizedText;
        }

        public string ConvertLocalizedText( string originalText, int textIndex, int langIndex = 0 )
        {
            // Falls back to the script text when the manager has no text for that index and
            // language.
            var localizedText = LocalizeSceneManager.Instance.GetText(textIndex, langIndex);
            if (localizedText == null)
            {
                localizedText = originalText;
            }

            return localizedText;
        }
        
        public int GetCurrentTextCount()
        {
            // Returns 0 when no message text object exists.
            if (MessageText == null) { return 0; }
            return MessageText.TextCount;
        }
    }
}
