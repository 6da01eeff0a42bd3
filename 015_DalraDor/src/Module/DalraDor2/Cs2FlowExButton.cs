/*
 * Runs an extra script as a child task over the scene, one step per Exec call. Initialize records
 * whether the message window is showing, hides it, sends OpenExScript and disables the scene
 * button. On the next call, BootExtra loads and starts the script set through SetScript. Wait then
 * polls the child's exit code until the child finishes or asks to quit the application. Exit
 * undoes the Initialize changes, and the flow pops itself.
 */
using UnityEngine;
using DalraDor.Script;
using DalraDor.File;
using DalraDor.Sound;
using DalraDor.Controller;
using DalraDor.Config;
using DalraDor.Value;
using DalraDor.Module;
using DalraDor.Module.FeScript;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowExButton : Cs2FlowBase
    {
		/// <summary>
		/// Step of the Exec state machine; each call runs one step and usually moves to the next.
		/// </summary>
		private LocalFlow localFlow;
		private ScriptTask childScriptTask;
		/// <summary>
		/// Visibility captured in Initialize so Exit reshows the message window only if it was
		/// showing before.
		/// </summary>
		private bool showMessageWindow;
		private double passTime;
		private CsColorPlane topMask;
		private const double fadeTime = 0.5;
		/// <summary>
		/// Script name given to LoadScript; SetScript must set it before Exec reaches BootExtra,
		/// which is the second call.
		/// </summary>
		private string script;

		public Cs2FlowExButton(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
            : base(manager, flow, task)
        {
			localFlow = LocalFlow.Initialize;
			this.topMask = this.cs2Data.planeTopMask;
			SingletonMonoBehaviour<Cs2InputManager>.Instance.ShowCursor(false);
        }

		public void SetScript(string s)
		{
			this.script = s;
		}

		/// <summary>
		/// Ends a child still running if the flow is torn down before Exit; Exit nulls the field,
		/// so no second EndTask follows here.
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
					this.localFlow = LocalFlow.BootExtra;
				}
				break;
			case LocalFlow.StartFadeOut:
				{
					this.passTime = 0;
					this.topMask.SetStatusDisplay(true);
					this.topMask.SetStatusColor(new Color32(0,0,0,0));
					this.localFlow = LocalFlow.FadeOut;
				}
				break;
			case LocalFlow.FadeOut:
				{
					this.passTime += deltaTime;
					int alpha = (int)Mathf.Lerp(0,255, (float)(this.passTime/fadeTime) );
					this.topMask.SetStatusColor(new Color32(0,0,0,(byte)alpha) );
					if(this.passTime >= fadeTime) {
						this.cs2Data.globalMotionManager.Active(false);
						this.localFlow = LocalFlow.BootExtra;
					}
				}
				break;
			case LocalFlow.BootExtra:
				{
					this.BootExtra();
					this.localFlow = LocalFlow.Wait;
				}
				break;
			case LocalFlow.Wait:
				{
					// With no child task there is nothing to wait for, so cleanup starts at once.
					if (this.childScriptTask==null) {
						this.localFlow = LocalFlow.ClearVram;
					} else if (this.childScriptTask.ExitCode==-1) {
					} else if (this.childScriptTask.ExitCode==-2) {
						// Exit code -2 ends the child and quits the application; the flow then
						// parks in Sleep, which has no case, so later Exec calls do nothing.
						this.childScriptTask.EndTask();
						this.childScriptTask = null;
						UnityEngine.Application.Quit();
						this.localFlow = LocalFlow.Sleep;
					} else {
						// Any code other than -1 and -2 ends the child and moves on to cleanup; -1
						// keeps waiting.
						this.childScriptTask.EndTask();
						this.childScriptTask = null;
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
			case LocalFlow.StartFadeIn:
				{
					this.passTime = 0;
					this.localFlow = LocalFlow.FadeIn;
				}
				break;
			case LocalFlow.FadeIn:
				{
					this.passTime += deltaTime;
					int workAlpha = 255 - (int)Mathf.Lerp(0,255, (float)(this.passTime/fadeTime) );
					this.topMask.SetStatusColor(new Color32(0,0,0,(byte)workAlpha) );
					if(this.passTime >= fadeTime) {
						this.localFlow = LocalFlow.Exit;
					}
				}
				break;
			case LocalFlow.Exit:
				{
					this.Exit();
					// Exit restores the window, mask and input state first, then the flow removes
					// itself from the manager.
					this.flowManager.PopFlow();
				}
				break;
			}
        }

		private void Initialize()
		{
			// Visibility is recorded before hiding so Exit can restore it.
			this.showMessageWindow = this.cs2Data.messageWindow.isDisplay;
			if(this.cs2Data.messageWindow.isDisplay) {
				this.cs2Data.messageWindow.Show(false);
			}
			this.flowManager.Message(Cs2FlowManager.FlowMessage.OpenExScript);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(false);
		}

		private void BootExtra()
		{
			// Paused here and unpaused in Exit, so the pause covers the child's whole run.
			this.cs2Data.messageWindow.Pause(true);
			this.childScriptTask = ModuleFeScript.FeScript.LoadScript(this.script,null);
			// Setup happens only for a TaskFeScript; a task of another type is still waited on but
			// is not started here.
			TaskFeScript childScriptForFeScript = this.childScriptTask as TaskFeScript;
			if (childScriptForFeScript!=null) {
				childScriptForFeScript.SetParent(this.cs2Player.GetTask());
				// The child draws on the System VRAM reference at a priority 100 above
				// parentBgButtonPriority.
				childScriptForFeScript.fesPlayer.Initialize(SystemData.ReferenceVram.System,cs2Data.parentBgButtonPriority+100);
				childScriptForFeScript.fesPlayer.Start();
			}
		}

		private void ClearVram()
		{
		}
		
		private void Exit()
		{
			// Reverses Initialize and BootExtra: config refresh, child end, mask hidden, window
			// unpaused and reshown, then CloseExScript and the scene button re-enabled.
			this.UpdateConfig();
			if (this.childScriptTask!=null) {
				this.childScriptTask.EndTask();
			}
			this.childScriptTask = null;
			this.topMask.SetStatusDisplay(false);
			this.cs2Data.messageWindow.Pause(false);
			if(this.showMessageWindow) {
				this.cs2Data.messageWindow.Show(true);
			}
			this.flowManager.Message(Cs2FlowManager.FlowMessage.CloseExScript);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(true);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.ResetVirtualCursorPosition();
		}

		private void UpdateConfig()
		{
			cs2Data.messageWindow.ChangeConfig();
		}
		
		private enum LocalFlow
        {
			Initialize,
			StartFadeOut,
			FadeOut,
			BootExtra,
			Wait,
			ClearVram,
			StartFadeIn,
			FadeIn,
			Exit,
			Sleep,
        }
		
    }
}
