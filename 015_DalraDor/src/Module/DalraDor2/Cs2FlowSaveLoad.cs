/*
 * Runs the save/load screen as a child FeScript task over the scene. Exec steps through states in
 * order. It hides the message window and notifies other flows. When clearScreenSaveLoad is set, it
 * fades a black top mask in and hides the scene. It then starts the save/load script and polls its
 * exit code. A code of 0 or more is a slot to load: child flows are popped and a LoadNoFade flow
 * is pushed. -3 quits the application. Any other code restores the scene, fading back from black
 * when the setting is on, and pops this flow.
 */
using UnityEngine;
using DalraDor.Controller;
using DalraDor.Config;
using DalraDor.Script;
using DalraDor.Value;
using static DalraDor.Module.Setting.WndInfo;
using DalraDor.Module.FeScript;
using static DalraDor.Module.ModuleFeScript;
using DalraDor.Module.DalraDor2;

namespace DalraDor.Module.DalraDor2
{
	internal class Cs2FlowSaveLoad : Cs2FlowBase
	{
		private enum LocalFlow
		{
			Initialize,
			StartFadeOut,
			FadeOut,
			BootSaveLoad,
			Wait,
			ClearVram,
			StartFadeIn,
			FadeIn,
			Exit,
			Sleep,
		}

		private LocalFlow	localFlow;
		/// <summary>
		/// Slot number read from the script's exit code; stays -1 until the script returns.
		/// </summary>
		private int			loadNo		= -1;

		private ScriptTask		childScriptTask;
		private bool			showMessageWindow;
		/// <summary>
		/// Seconds since the current fade began, compared against fadeTime.
		/// </summary>
		private double			passTime;

		/// <summary>
		/// Shared full-screen colour plane from the scene data, used as a black curtain during
		/// fades and loading.
		/// </summary>
		private CsColorPlane	topMask;
		private const double	fadeTime	= 0.5;

		/// <summary>
		/// modeLoad is written to int variable 800 before the script starts; createThumbnail makes
		/// Initialize capture a save thumbnail.
		/// </summary>
		private bool			modeLoad;
		private bool			createThumbnail;


		public Cs2FlowSaveLoad(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool load, bool thumbnail)
		:base(manager, flow, task)
		{
			modeLoad		= load;
			createThumbnail	= thumbnail;

			localFlow		= LocalFlow.Initialize;
			topMask			= cs2Data.planeTopMask;

			Cs2InputManager.Instance.ShowCursor(false);
		}

        public override void	Dispose()
		{
			// Ends a script that is still running so it does not outlive this flow.
			if(childScriptTask != null)
			{
				childScriptTask.EndTask();
			}
			childScriptTask = null;
		}

		public override void	Exec(float deltaTime)
		{
			switch(localFlow)
			{
			case LocalFlow.Initialize:
				Initialize();
				// With the setting off there is no fade, and the scene stays visible behind the
				// save/load screen.
				if(ConfigData.Instance.SystemSetting.clearScreenSaveLoad)
				{
					localFlow = LocalFlow.StartFadeOut;
					break;
				}
				localFlow = LocalFlow.BootSaveLoad;
				break;

			case LocalFlow.StartFadeOut:
				passTime = 0;
				topMask.SetStatusDisplay(true);
				topMask.SetStatusColor(new Color32(0, 0, 0, 0));
				localFlow = LocalFlow.FadeOut;
				break;

			case LocalFlow.FadeOut:
				passTime += deltaTime;
				// Alpha rises from 0 to 255 over fadeTime; Mathf.Lerp clamps t, so overshoot stays
				// at 255. At passTime 0.25 the value is 127.5, truncated to 127.
				int	a = (int)Mathf.Lerp(0, 255, (float)(passTime / fadeTime));
				topMask.SetStatusColor(new Color32(0, 0, 0, (byte)a));
				if(passTime >= fadeTime)
				{
					// Once the mask is fully black, global motion is stopped and the scene is
					// hidden behind it.
					cs2Data.globalMotionManager.Active(false);
					cs2Player.HideDesyncTask();
					HideScene();
					localFlow = LocalFlow.BootSaveLoad;
				}
				break;

			case LocalFlow.BootSaveLoad:
				BootSaveLoad();

				localFlow = LocalFlow.Wait;
				break;

			case LocalFlow.Wait:
				if(childScriptTask == null)
				{
					// Without a script task the flow closes just as a cancel does.
					if(ConfigData.Instance.SystemSetting.clearScreenSaveLoad)
					{
						localFlow = LocalFlow.ClearVram;
						break;
					}
					localFlow = LocalFlow.Exit;
					break;
				}

				//	ループ待機
				if(-1 == childScriptTask.ExitCode)
				{
					break;
				}
				//	終了した
				if(-3 == childScriptTask.ExitCode)
				{
					// On -3 the script is ended and the application asked to quit; Sleep then does
					// nothing on later calls.
					childScriptTask.EndTask();
					childScriptTask = null;

					Application.runInBackground = false;
					Application.Quit();

					localFlow = LocalFlow.Sleep;
					break;
				}

				//	ロード

				//	ロード番号を渡す
				loadNo = childScriptTask.ExitCode;
				childScriptTask.EndTask();
				childScriptTask = null;
				// A code of 0 or more is the slot to load; for example 2 sets loadDataNo to 2
				// before LoadNoFade is pushed.
				if(loadNo >= 0)
				{
					cs2Player.GetCs2Data().loadDataNo = loadNo;
					
					//	シーンモードを抜ける
					flowManager.PopAllChildFlow();
					// ExitToLoad leaves the mask opaque; Exit, which restores input and sound, is
					// not called on this path.
					ExitToLoad();
					flowManager.PushFlow(Cs2FlowManager.Flow.LoadNoFade);
					break;
				}

				//	キャンセル
				if(ConfigData.Instance.SystemSetting.clearScreenSaveLoad)
				{
					// Any other negative code is a cancel.
					localFlow = LocalFlow.ClearVram;
					break;
				}
				localFlow = LocalFlow.Exit;
				break;
				

			case LocalFlow.ClearVram:
				ClearVram();
				localFlow = LocalFlow.StartFadeIn;
				break;

			case LocalFlow.StartFadeIn:
				passTime = 0;
				localFlow = LocalFlow.FadeIn;
				break;

			case LocalFlow.FadeIn:
				passTime += deltaTime;
				// Mirror of the fade-out: at passTime 0.25 the value is 255 - 127 = 128, and it
				// ends at 0.
				a = 255 - (int)Mathf.Lerp(0, 255, (float)(passTime / fadeTime));
				topMask.SetStatusColor(new Color32(0, 0, 0, (byte)a));
				if(passTime >= fadeTime)
				{
					localFlow = LocalFlow.Exit;
				}
				break;

			case LocalFlow.Exit:
				Exit();
				flowManager.PopFlow();
				break;

			case LocalFlow.Sleep:
				break;
			}
		}

		private void		Initialize()
		{
			if(createThumbnail)
			{
				cs2Player.CreateSaveThumbnail();
			}

			// Records the window's visibility so that Exit and ExitToLoad show it again only if it
			// was shown before.
			showMessageWindow = cs2Data.messageWindow.isDisplay;
			if(cs2Data.messageWindow.isDisplay)
			{
				cs2Data.messageWindow.Show(false);
			}

			//	セーブロード移行を告知
			flowManager.Message(Cs2FlowManager.FlowMessage.OpenSaveLoad);

			// Scene buttons stay disabled until Exit enables them again.
			Cs2InputManager.Instance.EnableSceneButton(false);

			CheckSoundInit();
		}

		private void		HideScene()
		{
			//	いったん隠す
			cs2Data.messageWindow.Pause(true);

			if(ConfigData.Instance.SystemSetting.clearScreenSaveLoad)
			{
				cs2Player.TemporaryHide(true);
				PlaneController.Instance.InvalidateAll();
			}
		}

		private void		BootSaveLoad()
		{
			//	変数設定
			Variable<int>	varInt;
			// Writes go to the parent variable set when there is one, else to the current set.
			// They are made before the script is loaded, so they are in place when it starts.
			if(VariableData.Instance.Data.IntVariable.ParentVariable != null)
			{
				varInt = VariableData.Instance.Data.IntVariable.ParentVariable;
			}
			else
			{
				varInt = VariableData.Instance.Data.IntVariable;
			}
			varInt[800]	= modeLoad ? 1 : 0;
			varInt[801]	= 1;	//	FES

			childScriptTask = ModuleFeScript.FeScript.LoadScript(Cs2Data.scriptSaveLoad);
			childScriptTask.SetParent(cs2Player.GetTask());

			TaskFeScript	fes = childScriptTask as TaskFeScript;
			if(fes != null)
			{
				// The player is initialised and started only when the task is a TaskFeScript; it
				// uses game VRAM and a priority 100 above the scene's background buttons.
				fes.fesPlayer.Initialize(SystemData.ReferenceVram.Game, cs2Data.parentBgButtonPriority + 100);
				fes.fesPlayer.Start();
			}

			// The mask is hidden once the script is running, while the scene itself stays hidden
			// by TemporaryHide when the setting is on.
			topMask.SetStatusDisplay(false);
		}

		private void		ClearVram()
		{
			// The scene is restored under an opaque black mask so the FadeIn state can reveal it.
			cs2Player.TemporaryHide(false);

			topMask.SetStatusDisplay(true);
			topMask.SetStatusColor(new Color32(0, 0, 0, 255));
			PlaneController.Instance.InvalidateAll();

			// Restarts the global motion that was stopped when the fade-out finished.
			cs2Data.globalMotionManager.Active(true);
		}
		/*------------------------------------------------------------------------*/
		//	終了
		/*------------------------------------------------------------------------*/
		private void		Exit()
		{
			//	セーブロード終了
			if(childScriptTask != null)
			{
				childScriptTask.EndTask();
			}
			childScriptTask = null;

			topMask.SetStatusDisplay(false);

			// The window is unpaused before it is shown again, undoing HideScene's pause.
			cs2Data.messageWindow.Pause(false);
			if(showMessageWindow)
			{
				cs2Data.messageWindow.Show(true);
			}

			//	セーブロード終了を告知
			flowManager.Message(Cs2FlowManager.FlowMessage.CloseSaveLoad);

			//	サウンド設定適用
			AudioManager.Instance.ApplyConfigVolume();

			Cs2InputManager.Instance.EnableSceneButton(true);
			Cs2InputManager.Instance.ResetVirtualCursorPosition();

			CheckSoundExit();

			//	ロード時など再生完了でマイ音声空間フラグが上がっているので、セーブ後に合わせて実行
			ModuleDalraDor2.DalraDor2.saveInformation.CheckFavoriteVoiceSpace();
		}
		/*------------------------------------------------------------------------*/
		//	ロードのために終了
		/*------------------------------------------------------------------------*/
		private void		ExitToLoad()
		{
			// The mask is left opaque black and visible, so the screen stays black while the load
			// flow takes over.
			topMask.SetStatusDisplay(true);
			topMask.SetStatusColor(new Color32(0, 0, 0, 255));

			//	セーブロード終了
			if(childScriptTask != null)
			{
				childScriptTask.EndTask();
			}
			childScriptTask = null;

			flowManager.Message(Cs2FlowManager.FlowMessage.CloseSaveLoad);

			cs2Data.messageWindow.Pause(false);
			if(showMessageWindow)
			{
				cs2Data.messageWindow.Show(true);
			}
		}
		/*------------------------------------------------------------------------*/
		//	言語切り替え
		/*------------------------------------------------------------------------*/
		public override void	OnChangeLanguage()
		{
			if(childScriptTask != null)
			{
				// A language change is passed on only while the save/load script is running.
				childScriptTask.ChangeLanguage();
			}
		}
	}
}
