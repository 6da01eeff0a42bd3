/*
 * Runs a data load as a per-frame state machine. A full-screen black mask fades in over 0.5 s,
 * then data number loadDataNo is loaded and the scene state is rebuilt. The mask is held opaque
 * for another 0.5 s and then faded out. Each Exec call advances at most one state, so even the
 * instant states each cost a frame. When finished, the flow pops itself, and also the flow beneath
 * it when that is FeScriptNoClear or Select, before restoring input.
 */
using UnityEngine;
using DalraDor;
using DalraDor.Config;
using DalraDor.Module.DalraDor2;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowLoad : Cs2FlowBase
    {
        enum LocalFlow
        {
            Initialize,
            StartFadeOut,
            FadeOut,
            LoadDelay,
            Load,
            WaitFadeIn,
            StartFadeIn,
            FadeIn,
            Exit,
        }

        /// <summary>
        /// Current step; Exec switches on it and only ever moves it forward.
        /// </summary>
        private LocalFlow localFlow;
        private const double fadeTime = 0.5;
        /// <summary>
        /// Seconds accumulated in the current timed step; reset to zero before FadeOut, WaitFadeIn
        /// and FadeIn.
        /// </summary>
        private double passTime;
        private CsColorPlane topMask = null;
        /// <summary>
        /// Captured once at construction, so a later change to loadDataNo does not affect this
        /// load.
        /// </summary>
        private int dataNo;

        public Cs2FlowLoad(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool skipfade)
            : base(manager, flow, task)
        {
            this.topMask = this.cs2Data.planeTopMask;
            this.dataNo = this.cs2Player.GetCs2Data().loadDataNo;

            // With skipfade the screen goes straight to opaque black and the fade-out states are
            // skipped; LoadDelay still spends one frame before Load runs.
            if (!skipfade) {
                this.localFlow = LocalFlow.Initialize;
            }
            else {
                this.topMask.SetStatusDisplay(true);
                this.topMask.SetStatusColor(new Color32(0, 0, 0, 255));
                this.localFlow = LocalFlow.LoadDelay;
            }

            // ロード時は表示しておく必要の無い物が多いので処理しておく
            this.cs2Data.messageWindow.Clear();
            this.cs2Data.messageWindow.Show(false);
            this.cs2Data.novelCommand.currentVoiceList.Clear();
        }
		
        public override void Exec(float deltaTime)
        {
            switch (this.localFlow)
            {
                case LocalFlow.Initialize:
                    this.Initialize();
                    this.localFlow = LocalFlow.StartFadeOut;
                    break;

                case LocalFlow.StartFadeOut:
                    this.passTime = 0;
                    this.topMask.SetStatusDisplay(true);
                    this.topMask.SetStatusColor(new Color32(0, 0, 0, 0));
                    this.localFlow = LocalFlow.FadeOut;
                    break;

                case LocalFlow.FadeOut:
                    // Example: with passTime 0.25 the ratio is 0.5, Lerp gives 127.5 and the cast
                    // yields alpha 127; once passTime reaches 0.5 the mask is forced fully opaque.
                    this.passTime += deltaTime;
                    if (this.passTime >= fadeTime)
                    {
                        this.topMask.SetStatusColor(new Color32(0, 0, 0, 255));
                        // Only the fading path deactivates globalMotionManager here; the skipfade
                        // path reaches Load without this call, and Load terminates it in both
                        // cases.
                        this.cs2Data.globalMotionManager.Active(false);
                        this.localFlow = LocalFlow.Load;
                    }
                    else
                    {
                        var value0 = (int) Mathf.Lerp(0f, 255f, (float) (this.passTime / fadeTime));
                        this.topMask.SetStatusColor(new Color32(0, 0, 0, (byte) value0));
                        break;
                    }
                    break;

                case LocalFlow.LoadDelay:
                    // Spends one frame on the opaque mask before loading.
                    this.localFlow = LocalFlow.Load;
                    break;
					
                case LocalFlow.Load:
                    this.Load();
                    // Reset so WaitFadeIn measures time from the end of the load.
                    this.passTime = 0;
                    this.localFlow = LocalFlow.WaitFadeIn;
                    break;
                    
                case LocalFlow.WaitFadeIn:
                    // Holds the opaque mask for another fadeTime seconds after loading.
                    this.passTime += deltaTime;
                    if (this.passTime >= fadeTime)
                    {
                        this.localFlow = LocalFlow.StartFadeIn;
                    }
                    break;

                case LocalFlow.StartFadeIn:
                    this.passTime = 0;
                    this.localFlow = LocalFlow.FadeIn;
                    break;

                case LocalFlow.FadeIn:
                    this.passTime += deltaTime;
                    if (this.passTime >= fadeTime)
                    {
                        this.topMask.SetStatusColor(new Color32(0, 0, 0, 0));
                        this.topMask.SetStatusDisplay(false);
                        this.localFlow = LocalFlow.Exit;
                    }
                    else
                    {
                        // Reverse of the fade-out: at passTime 0.25 the Lerp yields 127, so alpha
                        // is 255 - 127 = 128, and it reaches 0 at fadeTime.
                        var value1 = 255 - (int)Mathf.Lerp(0f, 255f, (float)(this.passTime / fadeTime));
                        this.topMask.SetStatusColor(new Color32(0, 0, 0, (byte)value1));
                        break;
                    }
                    break;

                case LocalFlow.Exit:
                    // PopFlow disposes this flow and makes the one below current. If that one is
                    // FeScriptNoClear or Select, it is popped as well, so the load returns past
                    // it. Exit then runs on this already-popped instance.
                    this.flowManager.PopFlow();
                    var flow =  this.flowManager.GetCurrentFlow();
                    if (flow == Cs2FlowManager.Flow.FeScriptNoClear)
                    {
                        this.flowManager.PopFlow();
                    }
                    else if (flow == Cs2FlowManager.Flow.Select)
                    {
                        this.flowManager.PopFlow();
                    }
                    this.Exit();
                    break;
            }
        }

        /// <summary>
        /// Called only on the fading path; the skipfade path never reaches Initialize, so
        /// OnBeforeLoad is not called then.
        /// </summary>
        private void Initialize()
        {
            // メッセージウインドウを閉じておく
            if (this.cs2Data.messageWindow.isDisplay)
            {
                this.cs2Data.messageWindow.Show(false);
            }

            // 当objectがロード可能な時点で呼び出される処理
            this.cs2Data.OnBeforeLoad();
        }

        /// <summary>
        /// Hides the mask again and restores the scene button and cursor state after the flow stack
        /// has been unwound.
        /// </summary>
        private void Exit()
        {
            this.topMask.SetStatusDisplay (false);
            this.cs2Player.RenderEffectCapture (true,45000);

            Cs2InputManager.Instance.EnableSceneButton(true);
            Cs2InputManager.Instance.ResetVirtualCursorPosition();
        }

        /// <summary>
        /// Clears the look-ahead cache and message name before LoadData. Afterwards the mask, plane
        /// visibility and volume are restored whether or not the load succeeded, while the
        /// data-dependent rebuild runs only when LoadData returned true.
        /// </summary>
        private void Load()
        {
            // ロード用アイコンモーションは閉じておく
            cs2Data.globalMotionManager.Terminate();

            // 先読みキャッシュと表示中メッセージ名をクリアしておく
            global::SingletonClass<global::DalraDor.FileCacheManager>.Instance.ClearLookAhead(null);
            cs2Data.currentMessageName = null;
            
            bool load = ModuleDalraDor2.DalraDor2.LoadData(this.dataNo);
            
            // ロード用の関数を呼び出しておく
            if (load)
            {
                cs2Data.OnAfterLoad();
            }
            
            this.topMask.SetStatusDisplay(true);
            // Re-asserts the opaque mask so WaitFadeIn starts from full black.
            this.topMask.SetStatusColor(new Color32( 0, 0, 0, 255 ));
            // Undoes any temporary hiding on the four plane controllers, such as the hiding
            // Cs2FlowLua applies when clearing scene graphics.
            global::SingletonClass<global::DalraDor.Controller.PlaneController>.Instance.TemporaryHideAll(false);
            global::SingletonClass<global::DalraDor.Controller.EplPlaneController>.Instance.TemporaryHideAll(false);
            global::SingletonClass<global::DalraDor.Controller.GraphicController>.Instance.TemporaryHideAll(false);
            global::SingletonClass<global::DalraDor.Controller.EmotePlaneController>.Instance.TemporaryHideAll(false);

            // 音量の再設定
            AudioManager.Instance.ApplyConfigVolume();

            // ロードに成功していれば、各データにも適用する
            if (load)
            {
                // オート状態を変更
                if (cs2Data.autoFace)
                {
                    cs2Data.novelCommand.ClearAutoFace();
                }

                // ウインドウ情報再設定
                this.cs2Data.messageWindow.LoadData();

                // 常駐Luaの再読み込み
                this.cs2Data.regidentScriptManager.Load();

                // バックログ情報再設定
                if (cs2Data.logInfo != null)
                {
                    // The old log is disposed and replaced with a new instance built with
                    // LogLineLimit, so the log object from before the load is not reused.
                    cs2Data.logInfo.Dispose();
                }
                cs2Data.logInfo = new Cs2LogInfo(this.cs2Player, ConfigData.Instance.SystemSetting.LogLineLimit );

                // 強制Auto状態を更新
                cs2Data.forceAutoState.Enable = false;

                // 必要な情報を再設定した後は処理を再開する
                this.cs2Data.novelCommand.ResumePlay();
            }
        }
    }
}
