/*
 * Shows a choice menu by running an FeScript while the message window is in select mode.
 * Initialize writes the choice texts to string variables from 700 and window images from 920. It
 * then starts the script with the choice count and choice numbers as initial variables. Exec
 * disables the choice buttons while the menu window is open and re-enables them ten calls after it
 * closes. It also waits for the script's exit code, the index of the chosen entry. Exit loads that
 * branch, restores auto or skip mode as configured and resumes the novel. Message sleeps the
 * script while other screens are open.
 */
using DalraDor.Config;
using DalraDor.Script;
using DalraDor.Module.FeScript;
using static DalraDor.Module.ModuleDalraDor2;
using static DalraDor.Module.ModuleFeScript;
using DalraDor.Controller;
using static DalraDor.Module.Setting.WndInfo;

namespace DalraDor.Module.DalraDor2
{
	/*----------------------------------------------------------------------------*/
	//	選択肢
	/*----------------------------------------------------------------------------*/
	internal class Cs2FlowSelect : Cs2FlowBase
	{
		private enum LocalFlow
		{
			Initialize,
			Wait,
			Exit,
			WaitExit,
			Sleep,
		}

		private LocalFlow		localFlow;
		/// <summary>
		/// Index into selectParam taken from the script's exit code; -1 means no choice was made.
		/// </summary>
		private int				selectNo = -1;

		private ScriptTask		childScriptTask;

		//	スキップ再開フラグ
		private bool			statusAuto;
		/// <summary>
		/// Auto and skip modes are captured before the constructor switches play mode to Normal, so
		/// Exit can restore them.
		/// </summary>
		private bool			statusSkip;

		//	メニューを開いたフラグ
		private bool			openMenu;
		/// <summary>
		/// Wait-state calls left before the buttons are re-enabled after the menu closes; 0 means
		/// no countdown is running.
		/// </summary>
		private int				openMenuCount;

		//	退場までに時間が掛かるときはウェイトする
		private float			passTime;


		/// <summary>
		/// Set only when the script task is a TaskFeScript; otherwise the button handlers are not
		/// called.
		/// </summary>
		private FeScriptPlayer	fesPlayer;


		public Cs2FlowSelect(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
		:base(manager, flow, task)
		{
			localFlow		= LocalFlow.Initialize;
			statusAuto		= cs2Data.modeAutoNext;
			statusSkip		= cs2Data.modeReadSkip;
			openMenu		= false;

			//	選択肢後継続する場合は中断状態にする
			bool	bInterrupt = true;
			if(statusAuto &&
				ConfigData.Instance.Text.ContinueAutoAfterSelected)
			{
				bInterrupt = false;
			}
			if(statusSkip &&
				ConfigData.Instance.Text.ContinueSkipAfterSelected)
			{
				bInterrupt = false;
			}
			cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal, bInterrupt);
		}

        public override void	Dispose()
		{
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
				localFlow = LocalFlow.Wait;
				break;

			case LocalFlow.Wait:
				//	コンフィグボタンが押せるようになった後に開いたかチェック
				if(openMenuCount > 0)
				{
					// The countdown runs once per Wait call. On the call it hits 0, the buttons
					// are re-enabled only if the menu is still closed. If the menu reopened,
					// openMenu stays true and the countdown re-arms after the next close.
					openMenuCount--;
					if(0 == openMenuCount  &&  
						openMenu  &&
						!cs2Data.menuWindow.IsOpen())
					{
						openMenu = false;
						
						//	選択肢ボタン再有効化
						if(fesPlayer != null)
						{
							fesPlayer.CallHandler("SEL_REACTIVE");
						}						
					}
				}
				if(openMenu)
				{
					// The ten-call countdown is armed after the menu has closed.
					if(0 == openMenuCount  &&  
						!cs2Data.menuWindow.IsOpen())
					{
						openMenuCount = 10;
					}
				}
				else
				{
					if(cs2Data.menuWindow.IsOpen())
					{
						openMenu = true;

						//	選択肢ボタン無効化
						if(fesPlayer != null)
						{
							fesPlayer.CallHandler("SEL_OPENMENU");
						}
					}
				}

				//	決定キーでメッセージウィンドウを開く
				if(cs2Player.InputIsDecideNoCheckSceneButton()  &&
					!cs2Data.messageWindow.isDisplay)
				{
					// Pressing decide while the message window is hidden shows it again.
					cs2Data.messageWindow.Show(true);
				}

				if(childScriptTask == null)
				{
					//	終了シーン
					localFlow = LocalFlow.Exit;
				}
				else if(childScriptTask.ExitCode != -1)
				{
					// Any exit code other than -1 ends the choice; for example 1 selects
					// selectParam[1], whose next scene Exit loads.
					selectNo = childScriptTask.ExitCode;
					localFlow = LocalFlow.Exit;
				}
				else
				{
					//	マウスカーソルの状態を調べて変更する
					cs2Player.InputAction();
				}
				break;

			case LocalFlow.Exit:
				Exit();

				flowManager.PopFlow();
				// Sleep follows the pop, so no further state runs for this flow.
				localFlow = LocalFlow.Sleep;
				break;

			case LocalFlow.WaitExit:
				passTime += deltaTime;
				// In WaitExit the pop waits until 0.5 s of deltaTime has accumulated.
				if(passTime >= 0.5f)
				{
					flowManager.PopFlow();
					localFlow = LocalFlow.Sleep;
				}
				break;

			case LocalFlow.Sleep:
				break;
			}
			// Sound is updated on every Exec, whatever the state, including Sleep.
			CheckSound(deltaTime);
		}

        public override void	Reactive()
		{
			// Re-enables the choice buttons at once, without the menu countdown.
			cs2Player.ClearOpenMenuFlag();

			if(fesPlayer != null)
			{
				fesPlayer.CallHandler("SEL_REACTIVE");
			}			
		}

		private void		Initialize()
		{
			cs2Data.messageWindow.SelectMode(true);
			cs2Data.messageWindow.Show(true);

			var	stringVariable = GlobalData.Instance.stringVariable;

			//	選択肢セット
			for(int i=0; i<cs2Data.selectParam.Count; i++)
			{
				// Choice i's text goes to string variable 700+i; for example three choices fill
				// 700 to 702.
				stringVariable.SetVariable(700+i, cs2Data.selectParam[i].str);
			}
			{
				//	選択肢背景領域セット
				WndSet	set = cs2Data.wndInfo.GetCurrentSet();
				if(set != null)
				{
					WndSet.Info	info = set.Fselect;
					{
						for (int i=0; i<info.img.Count; i++)
						{
							// Background images for the current window set fill string variables
							// from 920 onward; nothing is written when there is no current set.
							stringVariable.SetVariable(920+i, info.img[i]);
						}
					}
				}
			}
			//	ボタンリソース識別子
			stringVariable.SetVariable(920, "sys_select");

			childScriptTask		= ModuleFeScript.FeScript.LoadScript(cs2Data.playFesFileName);
			TaskFeScript	fes = childScriptTask as TaskFeScript;
			if(fes != null)
			{
				//	識別子とシステムテクスチャを適用してFESの最初に記述されているウェイトを抜けさせる
				fesPlayer = fes.fesPlayer;
				fesPlayer.Initialize(SystemData.ReferenceVram.System, cs2Data.parentBgButtonPriority + 100);
				
				// The initial variables hold the count at index 0 and choice numbers from index
				// 100, with indices 1 to 99 left 0. For example choices numbered 5 and 8 give
				// length 102, arg[0]=2, arg[100]=5 and arg[101]=8.
				int[]	arg = new int[100 + cs2Data.selectParam.Count];
				arg[0] = cs2Data.selectParam.Count;
				for(int i=0; i<cs2Data.selectParam.Count; i++)
				{
					arg[i+100] = cs2Data.selectParam[i].no;
				}
				fesPlayer.SetInitializeVariable(arg);
				fesPlayer.Start();
			}

			Cs2InputManager.Instance.EnableSceneButton(false);
	}
		/*------------------------------------------------------------------------*/
		//	抜ける
		/*------------------------------------------------------------------------*/
		private void		Exit()
		{
			// The route position is saved before the branch scene replaces it.
			cs2Data.beforeSelInfo = cs2Data.routePathInfo.GetCurrentRawPosition();

			//	選択肢スクリプト終了
			if(childScriptTask != null)
			{
				childScriptTask.EndTask();
			}
			childScriptTask = null;

			var		csha = ModuleDalraDor2.DalraDor2;
			// Read information is updated before the branch scene is loaded.
			cs2Player.novelCommand.IncrementReadInformation();
			// If no choice was made or the branch scene fails to load, the global mode is set to Wait.
			if(selectNo < 0  ||  !cs2Player.novelCommand.LoadScene(cs2Data.selectParam[selectNo].next))
			{
				cs2Data.GlobalMode.Set(GlobalMode.StatusType.Wait);
			}
			cs2Data.messageWindow.SelectMode(false);

			//	スキップ再開
			if(statusAuto  &&
				ConfigData.Instance.Text.ContinueAutoAfterSelected)
			{
				cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Auto);
			}
			if(statusSkip  &&
				ConfigData.Instance.Text.ContinueSkipAfterSelected)
			{
				// When both modes were on and allowed to continue, skip is applied last and takes
				// effect over auto.
				cs2Data.cs2Player.ChangePlayMode(Cs2Player.PlayMode.Skip);
			}

			//	選択肢後の演出は行う
			cs2Player.reserveEffectCapture = true;

			//	シーン再開
			cs2Data.novelCommand.ResumePlay();

			// Scene buttons are re-enabled here after being disabled in Initialize.
			Cs2InputManager.Instance.EnableSceneButton(true);
			Cs2InputManager.Instance.ResetVirtualCursorPosition();
		}
		/*========================================================================*/
		//	メッセージ表示
		/*------------------------------------------------------------------------*/
		public override void	Message(Cs2FlowManager.FlowMessage mes)
		{
			// Messages are ignored outside the Wait state or when no script is running.
			if(localFlow != LocalFlow.Wait  ||  childScriptTask == null)
			{
				return;
			}

			switch(mes)
			{
			//	開く
			case Cs2FlowManager.FlowMessage.OpenConfig:
			case Cs2FlowManager.FlowMessage.OpenSaveLoad:
			case Cs2FlowManager.FlowMessage.OpenLog:
			case Cs2FlowManager.FlowMessage.OpenExScript:
				// The script sleeps while config, save/load, log or extra-script screens are open
				// or the window is hidden, and resumes when they close or the window is shown.
				childScriptTask.Sleep();
				break;

			//	閉じる
			case Cs2FlowManager.FlowMessage.CloseConfig:
			case Cs2FlowManager.FlowMessage.CloseSaveLoad:
			case Cs2FlowManager.FlowMessage.CloseLog:
			case Cs2FlowManager.FlowMessage.CloseExScript:
				childScriptTask.Resume();
				break;
				
			//	隠す
			case Cs2FlowManager.FlowMessage.HideWindow:
				childScriptTask.Sleep();
				break;

			//	開く
			case Cs2FlowManager.FlowMessage.ShowWindow:
				childScriptTask.Resume();
				break;

			default:
				break;
			}
		}
		/*========================================================================*/
		//	サウンド
		/*------------------------------------------------------------------------*/
		private void		CheckSound(float deltaTime)
		{
			SoundController.Instance.Update(deltaTime);
			SoundController.Instance.CheckAutoClose();
		}
		/*------------------------------------------------------------------------*/
		//	言語切り替え
		/*------------------------------------------------------------------------*/
		public override void	OnChangeLanguage()
		{
			var	stringVariable	= GlobalData.Instance.stringVariable;
			var	novel			= cs2Data.novelCommand;
			for(int i=0; i<cs2Data.selectParam.Count; i++)
			{
				// Each choice is rebuilt from its original text and script line through
				// localisation and then string-variable conversion, and written to the same 700+i
				// slot.
				int	line		= cs2Data.selectParam[i].line;
				var	str			= novel.ConvertLocalizedText(cs2Data.selectParam[i].strorg, line);
						str			= GlobalData.Instance.stringVariable.Convert(str);
				stringVariable.SetVariable(700+i, str);
			}

			if(childScriptTask != null)
			{
				childScriptTask.ChangeLanguage();
			}
		}

	}
}
