/*
 * Shows a Lua UI named by the current play file and waits for it to finish, optionally hiding the
 * scene planes meanwhile. Initialize hides planes and loads the container, Wait polls it, and
 * ClearVram invalidates planes. Exit restores play mode, visibility, input and volume, and Quit
 * pops the flow. Each step takes one Exec call. Sound is updated on every call whatever the step.
 */
using UnityEngine;
using UnityEngine.UI;
using DalraDor.Controller;
using DalraDor.UI;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowLua : Cs2FlowBase
    {
        enum LocalFlow
        {
            Initialize,
            Wait,
            ClearVram,
            Exit,

            Quit,
        }

        private LocalFlow localFlow;
        private int[] initParam;
        /// <summary>
        /// True hides all four plane controllers for the flow's lifetime and invalidates
        /// PlaneController before they are shown again.
        /// </summary>
        private bool clearSceneGraphic;
        /// <summary>
        /// When true, play mode is forced to Normal on entry, and Auto or Skip may be restored in
        /// Exit.
        /// </summary>
        private bool modeSelect;
        /// <summary>
        /// Auto and Skip state captured before the constructor may switch the mode to Normal.
        /// </summary>
        private bool statusAuto;
        private bool statusSkip;

        private LuaContainerUI uiContainer;

        public Cs2FlowLua(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool clear, bool select)
            : base(manager, flow, task)
        {
            this.clearSceneGraphic = clear;
            this.modeSelect = select;
            this.statusAuto = this.cs2Data.modeAutoNext;
            this.statusSkip = this.cs2Data.modeReadSkip;

            // Switched only after the flags above are captured, so Exit can tell what to restore.
            if (select) {
                this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal, true);
            }

            this.localFlow = LocalFlow.Initialize;

            Cs2InputManager.Instance.ShowCursor( false );
        }

        public override void Dispose()
        {
            // After Quit, PopFlow disposes this flow, but Exit has already nulled the container by
            // then. This branch therefore only acts when the flow is removed earlier, e.g. by
            // ChangeTopFlow or PopAllChildFlow.
            if (this.uiContainer != null)
            {
                // A finished UI is disposed; one still running is only deactivated.
                if (this.uiContainer.Task.ExitCode != -1)
                {
                    this.uiContainer.Dispose();
                }
                else
                {
                    this.uiContainer.SetActive(false);
                }
                this.uiContainer = null;
            }
        }

        public override void Exec(float deltaTime)
        {
            switch (this.localFlow)
            {
                case LocalFlow.Initialize:
                    this.Initialize();
                    this.localFlow = LocalFlow.Wait;
                    break;

                case LocalFlow.Wait:
                    // Any of four conditions ends the wait: no container, an inactive container,
                    // no task, or a task with an exit code other than -1.
                    if (this.uiContainer == null)
                    {
                        this.localFlow = LocalFlow.ClearVram;
                    }
                    else if ( !this.uiContainer.IsActive )
                    {
                        this.localFlow = LocalFlow.ClearVram;
                    }
                    else if ( this.uiContainer.Task == null)
                    {
                        this.localFlow = LocalFlow.ClearVram;
                    }
                    else if ( this.uiContainer.Task.ExitCode != -1 )
                    {
                        this.localFlow = LocalFlow.ClearVram;
                    }
                    break;

                case LocalFlow.ClearVram:
                    this.ClearVram();
                    this.localFlow = LocalFlow.Exit;
                    break;

                case LocalFlow.Exit:
                    this.Exit();
                    this.localFlow = LocalFlow.Quit;
                    break;

                case LocalFlow.Quit:
                    // Repeats every frame until the pop takes effect, because PopFlow does nothing
                    // while the stack holds a single flow.
                    this.flowManager.PopFlow();
                    break;
            }

            // Runs after the switch on every call, including during Quit.
            this.CheckSound(deltaTime);
        }

        private void Initialize()
        {
            if (this.clearSceneGraphic)
            {
                global::SingletonClass<global::DalraDor.Controller.PlaneController>.Instance.TemporaryHideAll(true);
                global::SingletonClass<global::DalraDor.Controller.EplPlaneController>.Instance.TemporaryHideAll(true);
                global::SingletonClass<global::DalraDor.Controller.GraphicController>.Instance.TemporaryHideAll(true);
                global::SingletonClass<global::DalraDor.Controller.EmotePlaneController>.Instance.TemporaryHideAll(true);
            }
            // The as cast gives null when LoadUI returns another type, and Wait then moves on the
            // next frame.
            this.uiContainer = Script.ScriptManager.Instance.LoadUI("lua", this.cs2Data.playFesFileName) as LuaContainerUI;
            if (this.uiContainer != null)
            {
                this.uiContainer.SetActive( true );
            }

            Cs2InputManager.Instance.EnableSceneButton( false );
        }

        private void ClearVram()
        {
            if (this.clearSceneGraphic)
            {
                SingletonClass<PlaneController>.Instance.InvalidateAll();
            }
        }

        private void Exit()
        {
            if (this.uiContainer != null)
            {
                // Only a finished UI is disposed here; a still-running one is just released,
                // whereas Dispose deactivates it.
                if (this.uiContainer.Task != null)
                {
                    if (this.uiContainer.Task.ExitCode != -1)
                    {
                        this.uiContainer.Dispose();
                    }
                }
                this.uiContainer = null;
            }

            if (this.modeSelect)
            {
                // セレクト場所の記憶
                this.cs2Data.beforeSelInfo = this.cs2Data.routePathInfo.GetCurrentRawPosition();

                // Both checks run in order, so when auto and skip were both on and both options
                // are set, Skip is applied last.
                if (statusAuto && Config.ConfigData.Instance.Text.ContinueAutoAfterSelected)
                {
                    this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Auto, true);
                }
                if (statusSkip && Config.ConfigData.Instance.Text.ContinueSkipAfterSelected)
                {
                    this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Skip, true);
                }
            }

            // Planes are unhidden after ClearVram invalidated them on the previous frame.
            if (this.clearSceneGraphic)
            {
                global::SingletonClass<global::DalraDor.Controller.PlaneController>.Instance.TemporaryHideAll(false);
                global::SingletonClass<global::DalraDor.Controller.EplPlaneController>.Instance.TemporaryHideAll(false);
                global::SingletonClass<global::DalraDor.Controller.GraphicController>.Instance.TemporaryHideAll(false);
                global::SingletonClass<global::DalraDor.Controller.EmotePlaneController>.Instance.TemporaryHideAll(false);
            }

            Cs2InputManager.Instance.EnableSceneButton( true );
            Cs2InputManager.Instance.ResetVirtualCursorPosition();
            // Volumes are re-applied from config on leaving.
            AudioManager.Instance.ApplyConfigVolume();
        }

        public void SetInitParam(int[] param)
        {
            this.initParam = param;
        }

        private void CheckSound(float deltaTime)
        {
            SoundController.Instance.Update(deltaTime);
            SoundController.Instance.CheckAutoClose();
        }

        /// <summary>
        /// Sleep and Resume are empty, so a flow pushed above this one, or popped back to it, does
        /// not change its state.
        /// </summary>
        public override void Sleep()
        {
        }

        public override void Resume()
        {
        }

        public override void OnChangeLanguage()
        {
        }
    }
}
