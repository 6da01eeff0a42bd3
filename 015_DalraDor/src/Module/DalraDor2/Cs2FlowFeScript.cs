/*
 * Runs the FeScript file named by cs2Data.playFesFileName as a child task of the scene player, and
 * pops itself after the child exits. The constructor records the auto and skip modes and, for a
 * choice call, drops to Normal play. Initialize can hide the scene graphics, then starts the
 * child, and Wait polls its exit code. ClearVram and Exit then release planes and restore play
 * modes, graphics, input and volume. Sleep, Resume and language changes pass through to the child,
 * and sound is updated on every Exec whatever the step.
 */
using UnityEngine;
using DalraDor.Script;
using DalraDor.File;
using DalraDor.Localize;
using DalraDor.Sound;
using DalraDor.Controller;
using static DalraDor.Platform;
using DalraDor.Config;
using DalraDor.Module;
using DalraDor.Module.FeScript;
using DalraDor.Value;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowFeScript : Cs2FlowBase
    {
		private LocalFlow localFlow;
		private ScriptTask childScriptTask;
		private int[] initParam;
		/// <summary>
		/// When true, scene planes stay hidden while the child runs, and the child draws on the
		/// Game VRAM reference instead of System.
		/// </summary>
		private bool clearSceneGraphic;
		private bool modeSelect;
		/// <summary>
		/// Read before the choice-mode switch to Normal, so Exit can restore the modes the player
		/// had.
		/// </summary>
		private bool statusAuto;
		private bool statusSkip;

		public Cs2FlowFeScript(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool clear, bool select)
            : base(manager, flow, task)
        {
			this.clearSceneGraphic = clear;
			this.modeSelect = select;
			this.statusAuto = this.cs2Data.modeAutoNext;
			this.statusSkip = this.cs2Data.modeReadSkip;
			if (select) {
				// 选择肢模式禁用快速模式
				this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal,true);
			}
			this.localFlow = LocalFlow.Initialize;
			SingletonMonoBehaviour<Cs2InputManager>.Instance.ShowCursor(false);
        }

		/// <summary>
		/// Ends a child still running if the flow is disposed before Exit.
		/// </summary>
		public override void Dispose()
		{
			if (this.childScriptTask!=null) {
				this.childScriptTask.EndTask();
			}
			this.childScriptTask=null;
		}
		
        public override void Exec(float deltaTime)
        {
			switch(this.localFlow) {
			case LocalFlow.Initialize:
				{
					this.Initialize();
					this.localFlow = LocalFlow.Wait;
				}
				break;
			case LocalFlow.Wait:
				{
					// Exit code -1 means still running; any other code, or no child at all, moves
					// on to cleanup.
					if (this.childScriptTask==null) {
						this.localFlow = LocalFlow.ClearVram;
					} else if (this.childScriptTask.ExitCode!=-1) {
						this.localFlow = LocalFlow.ClearVram;
					}
				}
				break;
			case LocalFlow.ClearVram:
				{
					this.ClearVram();
					this.localFlow = LocalFlow.Exit;
				}
				break;
			case LocalFlow.Exit:
				{
					this.Exit();
					// PopFlow comes one Exec call later, in Quit, after Exit has restored
					// everything.
					this.localFlow = LocalFlow.Quit;
				}
				break;
			case LocalFlow.Quit:
				{
					this.flowManager.PopFlow();
				}
				break;
			}
			// サウンドの再生を処理する
			this.CheckSound(deltaTime);
        }

		private void Initialize()
		{
			if(this.clearSceneGraphic) {
				SingletonClass<PlaneController>.Instance.TemporaryHideAll(true);
				SingletonClass<EplPlaneController>.Instance.TemporaryHideAll(true);
				SingletonClass<GraphicController>.Instance.TemporaryHideAll(true);
				SingletonClass<EmotePlaneController>.Instance.TemporaryHideAll(true);
			}
			this.childScriptTask = ModuleFeScript.FeScript.LoadScript(this.cs2Data.playFesFileName,null);
			TaskFeScript childScriptForFeScript = this.childScriptTask as TaskFeScript;
			if (childScriptForFeScript!=null) {
				if(this.clearSceneGraphic) {
					childScriptForFeScript.fesPlayer.Initialize(SystemData.ReferenceVram.Game,cs2Data.parentBgButtonPriority+100);
				} else {
					childScriptForFeScript.fesPlayer.Initialize(SystemData.ReferenceVram.System,cs2Data.parentBgButtonPriority+100);
				}
				childScriptForFeScript.SetParent(this.cs2Player.GetTask());
				// Optional initial variables; SetInitParam must be called before the first Exec to
				// take effect.
				if(this.initParam!=null) {
					childScriptForFeScript.fesPlayer.SetInitializeVariable(this.initParam);
				}
				childScriptForFeScript.fesPlayer.Start();
			}
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(false);
		}

		/// <summary>
		/// PlaneController is invalidated only when graphics were hidden; Exit lifts the hide
		/// afterwards.
		/// </summary>
		private void ClearVram()
		{
			if(this.clearSceneGraphic) {
				SingletonClass<PlaneController>.Instance.InvalidateAll();
			}
		}
		
		private void Exit()
		{
			if (this.childScriptTask!=null) {
				this.childScriptTask.EndTask();
			}
			this.childScriptTask = null;
			if(this.modeSelect) {
				// SEL呼び出しなら、選択分岐までの状態に戻す
				this.cs2Data.beforeSelInfo = this.cs2Data.routePathInfo.GetCurrentRawPosition();
				// オート状態だったら、戻す
				if(this.statusAuto && SingletonClass<ConfigData>.Instance.Text.ContinueAutoAfterSelected) {
					this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Auto,true);
				}
				// スキップ状態だったら、戻す
				if(this.statusSkip && SingletonClass<ConfigData>.Instance.Text.ContinueSkipAfterSelected) {
					// When both auto and skip apply, the Skip call comes after the Auto call.
					this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Skip,true);
				}
			}
			if(this.clearSceneGraphic) {
				SingletonClass<PlaneController>.Instance.TemporaryHideAll(false);
				SingletonClass<EplPlaneController>.Instance.TemporaryHideAll(false);
				SingletonClass<GraphicController>.Instance.TemporaryHideAll(false);
				SingletonClass<EmotePlaneController>.Instance.TemporaryHideAll(false);
			}
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(true);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.ResetVirtualCursorPosition();
			// Volume is reapplied from the config after the child has ended.
			SingletonMonoBehaviour<AudioManager>.Instance.ApplyConfigVolume();
		}

		public void SetInitParam(int[] param)
		{
			this.initParam = param;
		}

		private void CheckSound(float deltaTime)
		{
			SingletonClass<SoundController>.Instance.Update(deltaTime);
			SingletonClass<SoundController>.Instance.CheckAutoClose();
		}

		public override void Sleep()
		{
			// Null-safe: before Initialize or after Exit there is no child to forward to.
			this.childScriptTask?.Sleep();
		}

		public override void Resume()
		{
			this.childScriptTask?.Resume();
		}

		public override void OnChangeLanguage()
		{
			this.childScriptTask?.ChangeLanguage();
		}

		private enum LocalFlow
        {
			Initialize,
			Wait,
			ClearVram,
			Exit,
			Quit,
        }

    }
}
