/*
 * Runs the FeScript file from cs2Data.playFesFileName as a child task stored in the shared
 * cs2Data.childFexScriptTask, so the task can outlive one flow instance. A first instance loads
 * and starts the task and waits for it. When an exit code arrives, the result may be written to a
 * script variable, and the flow pops through Break without ending the task. A later instance that
 * finds the task stored goes through End instead: it calls _END_, waits for an exit code, then
 * ends the task and clears the shared field.
 */
using UnityEngine;
using DalraDor.Script;
using DalraDor.File;
using DalraDor.Localize;
using DalraDor.Sound;
using DalraDor.Controller;
using static DalraDor.Platform;
using DalraDor.Config;
using DalraDor.Value;
using DalraDor.Module;
using DalraDor.Module.FeScript;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowFex : Cs2FlowBase
    {
		private LocalFlow localFlow;
		private int[] initParam;
		private bool modeSelect;
		private bool statusAuto;
		private bool statusSkip;
		/// <summary>
		/// Set when the menu window opens in choice mode; cleared only after the close countdown.
		/// </summary>
		private bool openMenu;
		private FeScriptPlayer fesPlayer;
		/// <summary>
		/// Exec calls left before a closed menu counts as closed; 0 means no countdown is running.
		/// </summary>
		private int openMenuCount;

		public Cs2FlowFex(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool select)
            : base(manager, flow, task)
        {
			this.modeSelect = select;
			// Read before the choice switch to Normal, so RestoreStatus sees the modes the player
			// had.
			this.statusAuto = this.cs2Data.modeAutoNext;
			this.statusSkip = this.cs2Data.modeReadSkip;
			this.openMenu=false;
			if (select) {
				// 選択肢モードでは高速モードへ侵入出来ないようにする
				this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal,true);
			}
			// A stored task means an earlier instance left it running, so this instance only shuts
			// it down.
			if (this.cs2Data.childFexScriptTask==null) {
				this.localFlow = LocalFlow.Initialize;
			} else {
				this.localFlow = LocalFlow.End;
			}
        }

		/// <summary>
		/// Nothing is ended here, so the shared task survives disposal of this flow.
		/// </summary>
		public override void Dispose()
		{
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
					if (this.modeSelect) {
						// Example: the menu closes, so the block below sets 10; the next ten Execs
						// count down to 0, and at 0 with the menu still closed the flag clears and
						// SEL_REACTIVE is sent. If the menu reopened, the flag stays set until it
						// closes again.
						if (this.openMenuCount > 0) {
							this.openMenuCount--;
							if(this.openMenuCount==0) {
								if (this.openMenu) {
									if (!this.cs2Data.menuWindow.IsOpen()) {
										this.openMenu=false;
										this.fesPlayer?.CallHandler("SEL_REACTIVE",null,0,null,false);
									}
								}
							}	
						}
						if (this.openMenu) {
							if (this.openMenuCount==0) {
								if (!this.cs2Data.menuWindow.IsOpen()) {
									// クリックを誤判定しないように、カウントを始める
									this.openMenuCount = 10;
								}
							}
						} else {
							if (this.cs2Data.menuWindow.IsOpen()) {
								this.openMenu=true;
								this.fesPlayer?.CallHandler("SEL_OPENMENU",null,0,null,false);
							}
						}
					}

					if (this.cs2Data.childFexScriptTask==null) {
						this.localFlow = LocalFlow.ClearVram;
					} else if (this.cs2Data.childFexScriptTask.ExitCode!=-1) {
						// FexSelResult indexes IntVariable; -1 means no variable receives the exit
						// code.
						if (this.cs2Data.FexSelResult!=-1) {
							// 選択肢モードのみ、受け取った値を返値に反映する
							SingletonClass<VariableData>.Instance.Data.IntVariable[this.cs2Data.FexSelResult] = this.cs2Data.childFexScriptTask.ExitCode;
						}
						this.RestoreStatus();
						TaskFeScript childScriptForFeScript = this.cs2Data.childFexScriptTask as TaskFeScript;
						if (childScriptForFeScript!=null) {
							childScriptForFeScript.ClearExitCode();
						}
						// Break pops without Exit, so the task stays in cs2Data and the next
						// instance starts in End.
						this.localFlow = LocalFlow.Break;
					} else {
						if (this.modeSelect) {
							cs2Player.InputAction();
						}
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
					this.localFlow = LocalFlow.Quit;
				}
				break;
			case LocalFlow.Quit:
				{
					this.cs2Player.TemporaryHide(false);
					this.flowManager.PopFlow();
				}
				break;
			case LocalFlow.Break:
				{
					this.cs2Player.TemporaryHide(false);
					this.flowManager.PopFlow();
				}
				break;
			case LocalFlow.End:
				{
					// A task that is not a TaskFeScript cannot take _END_, so Exit ends it
					// directly.
					TaskFeScript childScriptForFeScript = this.cs2Data.childFexScriptTask as TaskFeScript;
					if (childScriptForFeScript==null) {
						this.localFlow = LocalFlow.Exit;
					} else {
						// After _END_, EndWait polls the exit code the same way Wait does.
						childScriptForFeScript.fesPlayer.CallTag("_END_",null);
						this.localFlow = LocalFlow.EndWait;
					}
				}
				break;
			case LocalFlow.EndWait:
				{
					if (this.cs2Data.childFexScriptTask==null) {
						this.localFlow = LocalFlow.ClearVram;
					} else if (this.cs2Data.childFexScriptTask.ExitCode!=-1) {
						this.localFlow = LocalFlow.ClearVram;
					}
				}
				break;
			}
			// サウンドの再生を処理する
			this.CheckSound(deltaTime);
        }

		public override void Reactive()
		{
			// SEL_REACTIVE is sent at once unless a choice is pending with the menu flag set; in
			// that case the Wait countdown sends it.
			this.cs2Player.ClearOpenMenuFlag();
			if (this.modeSelect) {
				if (this.openMenu) {
					// 何もしない
				} else {
					this.fesPlayer?.CallHandler("SEL_REACTIVE",null,0,null,false);
				}
			} else {
				this.fesPlayer?.CallHandler("SEL_REACTIVE",null,0,null,false);
			}
		}

		private void Initialize()
		{
			this.cs2Data.childFexScriptTask = ModuleFeScript.FeScript.LoadScript(this.cs2Data.playFesFileName,null);
			TaskFeScript childScriptForFeScript = this.cs2Data.childFexScriptTask as TaskFeScript;
			if (childScriptForFeScript!=null) {
				// Set only here, so an instance on the End path has none, and its ?. handler calls
				// do nothing.
				this.fesPlayer = childScriptForFeScript.fesPlayer;
				childScriptForFeScript.fesPlayer.Initialize(SystemData.ReferenceVram.Game,cs2Data.parentBgButtonPriority+100);
				childScriptForFeScript.SetParent(this.cs2Player.GetTask());
				if(this.initParam!=null) {
					childScriptForFeScript.fesPlayer.SetInitializeVariable(this.initParam);
				}
				childScriptForFeScript.fesPlayer.Start();
			}
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(false);
		}

		private void ClearVram()
		{
			TaskFeScript childScriptForFeScript = this.cs2Data.childFexScriptTask as TaskFeScript;
			if (childScriptForFeScript!=null) {
				// On the End path this is the second _END_ call, made just before Exit ends the
				// task.
				childScriptForFeScript.fesPlayer.CallTag("_END_",null);
			}
		}
		
		private void Exit()
		{
			if (this.cs2Data.childFexScriptTask!=null) {
				this.cs2Data.childFexScriptTask.EndTask();
			}
			// Clearing the shared field lets the next instance start with Initialize again.
			this.cs2Data.childFexScriptTask = null;
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(true);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.ResetVirtualCursorPosition();
			SingletonMonoBehaviour<AudioManager>.Instance.ApplyConfigVolume();
		}

		// 状態を元に戻す
		private void RestoreStatus()
		{
			if(this.modeSelect) {
				// SEL呼び出しなら、選択分岐までの状態に戻す
				this.cs2Data.beforeSelInfo = this.cs2Data.routePathInfo.GetCurrentRawPosition();
				// オート状態だったら、戻す
				if(this.statusAuto && SingletonClass<ConfigData>.Instance.Text.ContinueAutoAfterSelected) {
					this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Auto,true);
				}
				// スキップ状態だったら、戻す
				if(this.statusSkip && SingletonClass<ConfigData>.Instance.Text.ContinueSkipAfterSelected) {
					this.cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Skip,true);
				}
			}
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
			this.cs2Data.childFexScriptTask?.Sleep();
		}

		public override void Resume()
		{
			this.cs2Data.childFexScriptTask?.Resume();
		}

		public override void Message(Cs2FlowManager.FlowMessage mes)
		{
			// Applies only while a choice waits on a live child: window and config messages put it
			// to sleep, log and save/load messages resume it, and any other message is ignored.
			if (this.modeSelect) {
				if (this.localFlow == LocalFlow.Wait) {
					if (this.cs2Data.childFexScriptTask!=null) {
						switch(mes) {
						case Cs2FlowManager.FlowMessage.ShowWindow:
						case Cs2FlowManager.FlowMessage.HideWindow:
						case Cs2FlowManager.FlowMessage.OpenConfig:
						case Cs2FlowManager.FlowMessage.CloseConfig:
							this.cs2Data.childFexScriptTask.Sleep();
							break;
						case Cs2FlowManager.FlowMessage.OpenLog:
						case Cs2FlowManager.FlowMessage.CloseLog:
						case Cs2FlowManager.FlowMessage.OpenSaveLoad:
						case Cs2FlowManager.FlowMessage.CloseSaveLoad:
							this.cs2Data.childFexScriptTask.Resume();
							break;
						}
					}
				}
			}
		}

		private enum LocalFlow
        {
			Initialize,
			Wait,
			ClearVram,
			Exit,
			Quit,
			Break,
			End,
			EndWait,
        }

    }
}
