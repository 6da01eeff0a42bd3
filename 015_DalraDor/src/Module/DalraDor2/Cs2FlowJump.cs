/*
 * A flow that Exec advances once per frame: it fades a top mask and an optional message image over
 * the screen, fast-forwards the script, then fades back in and pops itself from the flow manager.
 * In normal mode, Step1 snapshots the global int variables, label blocks and route lists. Step2
 * runs PlayJumpStep2 and re-snapshots at each reported jump, RestoreStatus rolls back to the last
 * snapshot, and Step3 plays on with PlayJumpStep3 until a stop. In log-return mode, LogRet1 loads
 * the scene and variables of the log-return init node, and LogRet2 plays forward to the logged
 * step. Each script loop is capped at 500 commands per frame, so a long skip spans several frames.
 */
using System.Collections.Generic;
using DalraDor.Config;
using DalraDor.Controller;
using DalraDor.Module.Setting;
using DalraDor.Script;
using DalraDor.Value;

using UnityEngine;

namespace DalraDor.Module.DalraDor2
{
	internal class Cs2FlowJump : Cs2FlowBase
	{
		// ローカルフロー
		private enum LocalFlow
		{
			Initialize,
			FadeOut1,
			FadeOut2,
			Step1,
			Step2,
			Step3,
			/// <summary>
			/// LogRet1 and LogRet2 are reached from FadeOut2 only when the flow was built with
			/// logret true; otherwise FadeOut2 goes to Step1.
			/// </summary>
			LogRet1,
			LogRet2,
			FadeIn1,
			FadeIn2,
			ExitWait,
			Exit,
		}

		// 内部変数
		private LocalFlow		localFlow;
		/// <summary>
		/// Taken from cs2Data.planeTopMask. It is made opaque during FadeOut1 and cleared again
		/// during FadeIn2, and it hides the screen while the script is skipped.
		/// </summary>
		private CsColorPlane	topMask;
		/// <summary>
		/// Stays null unless the VRAM map has a "jump" entry, so every later use checks it first.
		/// </summary>
		private CsPlane			mesPlane;
		private CsGraphicAtrasTexture mesImage;

		/// <summary>
		/// Its alpha follows fadePass / fadeTime. It starts as Color.clear, so the mask is first
		/// shown fully transparent.
		/// </summary>
		private Color			fadeColor = Color.clear;
		private Color			fadeMesColor = Color.clear;
		/// <summary>
		/// Seconds elapsed in the current fade phase, clamped to fadeTime and reset to 0 at each
		/// phase change. ExitWait reuses it as a plain timer.
		/// </summary>
		private float			fadePass = 0.0f;
		/// <summary>
		/// Each phase lasts 0.25 s, so fading out (FadeOut1 + FadeOut2) and fading in (FadeIn1 +
		/// FadeIn2) take 0.5 s each.
		/// </summary>
		private float			fadeTime = 0.25f;

		/// <summary>
		/// Window set name captured before the jump. If the script changes it, the window is forced
		/// back to Normal mode afterwards.
		/// </summary>
		private string			wndSetName;

		/// <summary>
		/// Receives a copy of the global int variables in BackupStatus; RestoreStatus writes it
		/// back.
		/// </summary>
		private VariableSet		backupVariable = new VariableSet();
		private LabelBlocks.CurrentStock	backupLabelBlocks;
		private List<SceneRoutePathInformation.RouteNode>		backupRoute;
		private List<SceneRoutePathInformation.InitializeNode>	backupInitialize;
		/// <summary>
		/// Set when PlayJumpStep2 reports a jump. If it is set, every graphic layer, plane and
		/// sound is cleared after the restore.
		/// </summary>
		private bool			findInitialize;

		private bool modeLogRet = false;

		// コンストラクタ
		public Cs2FlowJump(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool logret) : base(manager, flow, task)
		{
			modeLogRet = logret;
			this.localFlow = LocalFlow.Initialize;
			// Setup runs in the constructor, so the mask and the message plane exist before the
			// first Exec.
			this.Initialize();
		}

		// 実行
		public override void Exec(float deltaTime)
		{
			switch (this.localFlow)
			{
			// 初期化
			case LocalFlow.Initialize:
				this.cs2Data.messageWindow.Clear();
				if (this.topMask != null)
				{
					this.topMask.SetStatusDisplay(true);
					// fadeColor still holds its initial Color.clear here, so the mask appears
					// without a visible pop before the ramp starts.
					this.topMask.SetStatusColor(this.fadeColor);
				}
				this.fadeColor = Color.clear;
				this.fadePass = 0.0f;
				this.localFlow = LocalFlow.FadeOut1;
				break;

			// フェードアウト
			case LocalFlow.FadeOut1:
				fadePass += deltaTime;
				if (fadePass >= fadeTime)
				{
					this.fadePass = this.fadeTime;
				}
				// With deltaTime 0.1, the alpha runs 0.4, then 0.8, then 1.0; on the third frame
				// fadePass (0.3) is clamped to 0.25.
				fadeColor.a = this.fadePass / this.fadeTime;
				topMask.SetStatusColor(this.fadeColor);
				if (fadePass >= fadeTime)
				{
					// The mask is now opaque. fadeColor restarts as transparent black, and the
					// mask takes it again only in FadeIn2.
					fadeColor = Color.black;
					fadeColor.a = 0.0f;
					this.fadeMesColor = Color.white;
					this.fadeMesColor.a = 0.0f;
					if (this.mesPlane != null)
					{
						this.mesPlane.SetStatusDisplay(true);
						this.mesPlane.SetStatusColor(this.fadeMesColor);
					}
					fadePass = 0.0f;
					// Called once, at the moment the mask has become fully opaque and before the
					// message image starts fading in.
					this.cs2Player.HideDesyncTask();
					this.localFlow = LocalFlow.FadeOut2;
				}
				break;

			case LocalFlow.FadeOut2:
				fadePass += deltaTime;
				if (fadePass >= fadeTime)
				{
					this.fadePass = this.fadeTime;
				}
				fadeColor.a = this.fadePass / this.fadeTime;
				this.fadeMesColor.a = this.fadePass / this.fadeTime;
				// mesPlane is only created when the "jump" VRAM entry exists, so this call is
				// skipped when that entry is absent.
				this.mesPlane?.SetStatusColor(this.fadeMesColor);
				if (this.fadePass >= fadeTime)
				{
					SetBoost();
					// The script work is chosen only after both fade phases finish, so skipping
					// never happens on screen.
					if (this.modeLogRet)
					{
						localFlow = LocalFlow.LogRet1;
					}
					else
					{
						this.localFlow = LocalFlow.Step1;
					}
				}
				break;

			// ジャンプ
			case LocalFlow.Step1:
				Step1();
				break;

			case LocalFlow.Step2:
				Step2();
				break;

			case LocalFlow.Step3:
				Step3();
				break;

			// ログ戻り
			case LocalFlow.LogRet1:
				LogRet1();
				break;
			case LocalFlow.LogRet2:
				LogRet2();
				break;

			// フェードイン
			case LocalFlow.FadeIn1:
				fadePass += deltaTime;
				if (fadePass >= fadeTime)
				{
					fadePass = fadeTime;
				}
				// The message image fades out first; the mask keeps covering the screen until
				// FadeIn2.
				fadeColor.a = 1.0f - fadePass / fadeTime;
				this.fadeMesColor.a = 1.0f - fadePass / fadeTime;
				this.mesPlane?.SetStatusColor(this.fadeMesColor);
				if (fadePass >= fadeTime)
				{
					fadePass = 0.0f;
					localFlow = LocalFlow.FadeIn2;
				}
				break;

			case LocalFlow.FadeIn2:
				// True on the first FadeIn2 frame, because FadeIn1 has just reset fadePass to 0.
				// All planes are invalidated before the mask clears.
				if (this.fadePass == 0.0f)
				{
					PlaneController.Instance.InvalidateAll();
				}
				fadePass += deltaTime;
				if (fadePass >= fadeTime)
				{
					fadePass = fadeTime;
				}
				fadeColor.a = 1.0f - fadePass / fadeTime;
				topMask.SetStatusColor(fadeColor);
				if (fadePass >= fadeTime)
				{
					localFlow = LocalFlow.ExitWait;
					this.fadePass = 0.0f;
				}
				break;

			case LocalFlow.ExitWait:
				fadePass += deltaTime;
				// Keeps the finished screen for 0.5 s after the mask is clear, before the
				// resources are released.
				if (fadePass >= 0.5f)
				{
					localFlow = LocalFlow.Exit;
				}
				break;

			case LocalFlow.Exit:
				Exit();
				// Exit releases the image, plane and mask state, then the flow removes itself from
				// the manager.
				flowManager.PopFlow();
				break;
			}
		}

		// 初期化
		private void Initialize()
		{
			// 一番上のマスクを灰
			this.topMask = this.cs2Data.planeTopMask;
			// The mask's depth places the message plane at a z 5 lower than the mask.
			this.topMask.GetUpdatePosition(out Vector3 position);

			Vector2 syssiz = DalraDor.Instance.SystemData.ScreenResolution;

			VramInfo vramInfo = ModuleDalraDor2.DalraDor2.vramInfo;
			if (vramInfo.vramPos.ContainsKey("jump"))
			{
				// VRAM 情報
				Vector2Int vramp = vramInfo.vramPos["jump"];	// デフォルトのデータ読み出しテクスチャ位置
				// The VRAM area read for the plane has the screen's size, starting at the "jump"
				// position.
				Vector2Int vrams = new Vector2Int((int)syssiz.x, (int)syssiz.y);

				// メッセージプレーン作成
				this.mesPlane = new CsPlane();
				this.mesPlane.SetVram(DalraDor.Instance.SystemData.SystemVram, vramp, vrams);

				// 透明度以外の設定
				Vector3 msgpos = new Vector3(0.0f, 0.0f, position.z - 5.0f);
				this.mesPlane.SetStatusPosition(msgpos);
				this.mesPlane.SetStatusDisplay(false);

				// ルートレイヤ
				CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;
				this.mesPlane.SetParentLayer(layer);
			}

			// 画像
			if (this.mesPlane != null)
			{
				string imgname = ConfigData.Instance.SystemSetting.JumpMessage;

				this.mesImage = new CsGraphicAtrasTexture();
				this.mesImage.ReadFile(imgname);
				this.mesImage.SetLinkPlane(this.mesPlane);

				// 画面中央に配置
				Rect imgbox = this.mesImage.GetBoundingBox();
				// Centres the image. For example, a 1920x1080 screen and an 800x200 image give
				// position (560, 440).
				Vector3 imgpos = new Vector3((syssiz.x - imgbox.width) * 0.5f, (syssiz.y - imgbox.height) * 0.5f, 100.0f);
				this.mesImage.SetStatusPosition(imgpos);
				this.mesImage.Invalidate();
			}

			// Holds graphic status updates while commands run fast. StayUpdateStatus(false)
			// releases the hold at the end of Step3 or LogRet2, or when LogRet1 fails to load the
			// scene.
			GraphicController.Instance.StayUpdateStatus(true);

			// ウィンドウセットを求める
			this.wndSetName = this.cs2Data.wndInfo.currentSetName;
			this.cs2Data.ForceMesWndDel = false;
			this.cs2Data.currentMessageName = "";
			this.cs2Data.ClearFexTask();
		}

		// 終了
		private void Exit()
		{
			this.cs2Data.ShowDisplayedText();

			// 画像の破棄
			if (this.mesImage != null)
			{
				this.mesImage.Dispose();
			}

			// プレーンの開放
			if (this.mesPlane != null)
			{
				this.mesPlane.Dispose();
			}

			// マスクを非表示
			if (this.topMask != null)
			{
				this.topMask.SetStatusDisplay(false);
			}

			// Scene buttons and the virtual cursor are restored only after the mask is hidden.
			Cs2InputManager.Instance.EnableSceneButton(true);
			Cs2InputManager.Instance.ResetVirtualCursorPosition();

			// リージョンを反映させる
			cs2Player.GetTask().OnLabelChanged();

			// レンダーテキスチャ
			cs2Player.RenderEffectCapture(true, 45000);
		}

		// 処理 1
		private void Step1()
		{
			// バックアップ
			BackupStatus();

			// ルックアヘッドキャンセル
			FileCacheManager.Instance.ClearLookAhead(null);

			// 初期ノードの未発見フラグを落とす
			this.findInitialize = false;

			// The snapshot taken above exists even if no jump is ever reported, so Step2's
			// RestoreStatus always has state to return to.
			this.localFlow = LocalFlow.Step2;
		}

		// ジャンプ処理
		private void Step2()
		{
			// Runs up to 500 PlayJumpStep2 calls per frame. If the cap is hit, localFlow stays
			// Step2 and the restore waits for a later frame.
			bool next = true;
			int cnt = 0;
			while (next)
			{
				if (!this.cs2Data.novelCommand.IsReadCurrent())
				{
					this.localFlow = LocalFlow.Step3;
					break;
				}

				bool jmp	= false;
				bool stop	= false;
				// A false return ends the loop, but the jmp and stop results of this same call are
				// still handled below.
				if (!this.cs2Data.novelCommand.PlayJumpStep2(out jmp, out stop))
				{
					this.localFlow = LocalFlow.Step3;
					next = false;
				}

				// Each reported jump replaces the snapshot, so RestoreStatus returns to the state
				// at the last jump point, not at the start.
				if (jmp)
				{
					// バックアップ
					BackupStatus();

					// 初期ノードの追加
					this.cs2Player.AddInitInfo();

					// 初期ノード発見フラグを立てる
					this.findInitialize = true;
				}

				if (stop)
				{
					this.localFlow = LocalFlow.Step3;
					next = false;
				}

				cnt++;
				if (cnt >= 500)
				{
					break;
				}
			}

			// Runs once, only on the frame the loop chose Step3.
			if (this.localFlow != LocalFlow.Step2)
			{
				// エンジン変数を戻す
				RestoreStatus();

				// ジャンプ先で初期ノードを見つけた
				if (this.findInitialize)
				{
					// グラフィックをクリアする
					GraphicController.Instance.CommandClearAll(GraphicType.Bg);
					// The clears run only when an init node was found, so a jump without one keeps
					// the current screen and sound.
					GraphicController.Instance.CommandClearAll(GraphicType.Cg);
					GraphicController.Instance.CommandClearAll(GraphicType.Eg);
					GraphicController.Instance.CommandClearAll(GraphicType.Fg);
					GraphicController.Instance.CommandClearAll(GraphicType.Fw);
					this.cs2Data.ResetPlane();
					this.cs2Data.ResetEfkPlane();
#pragma warning disable 0612
					this.cs2Data.ResetEmotePlane();
#pragma warning restore 0612
					this.cs2Data.globalMotionManager.Terminate();

					// サウンドを止める
					SoundController.Instance.CommandClearAll();
				}
			}
		}

		// 処理 3
		private void Step3()
		{
			// Plays PlayJumpStep3 until the command is unreadable, CheckJumpStop(false) reports a
			// stop, or the call fails. The same 500-per-frame cap applies.
			int cnt = 0;
			do
			{
				if (!this.cs2Data.novelCommand.IsReadCurrent())
				{
					this.localFlow = LocalFlow.FadeIn1;
					break;
				}

				if (this.cs2Data.novelCommand.CheckJumpStop(false))
				{
					this.localFlow = LocalFlow.FadeIn1;
					break;
				}

				if (!this.cs2Data.novelCommand.PlayJumpStep3())
				{
					this.localFlow = LocalFlow.FadeIn1;
					break;
				}

				cnt++;
				if (cnt >= 500)
				{
					break;
				}

			} while (true);

			// The finishing steps run once, after the loop has switched to FadeIn1.
			if (this.localFlow != LocalFlow.Step3)
			{
				// メッセージウィンドウの設定
				if (this.wndSetName != this.cs2Data.wndInfo.currentSetName)
				{
					// ジャンプ時点のウィンドウモードが通常モードに
					this.cs2Data.messageWindow.ChangeWindow(Cs2MessageWindow.Mode.Normal);
				}

				// 表示
				this.cs2Data.messageWindow.Show(cs2Data.messageWindow.isDisplay);

				// プレーンの描画を再開
				GraphicController.Instance.StayUpdateStatus(false);

				// プレーンの更新
				cs2Player.UpdateGraphic();
				cs2Player.UpdateSound();

				// 着き先の顔の自動表示を消す
				this.cs2Data.novelCommand.ClearAutoFace();

				// メッセージ表示情報をリセットする
				this.cs2Data.novelCommand.ResetLine();

				// コモンスクリプトの詠み直し
				this.cs2Data.regidentScriptManager.Load();

				// ログ情報の再登録
				if (this.cs2Data.logInfo != null) this.cs2Data.logInfo.Dispose();
				// The old log info is disposed before a fresh one is built with LogLineLimit.
				this.cs2Data.logInfo = new Cs2LogInfo(this.cs2Player, ConfigData.Instance.SystemSetting.LogLineLimit);

				// シーンスタートコマンドの再開
				this.cs2Data.novelCommand.ResumePlay();

				// システム変数
				this.ResetBoost();
			}
		}

		// ログ読み戻し 1
		private void LogRet1()
		{
			int i;

			// グラフィックをクリアする
			GraphicController.Instance.CommandClearAll(GraphicType.Bg);
			GraphicController.Instance.CommandClearAll(GraphicType.Cg);
			GraphicController.Instance.CommandClearAll(GraphicType.Eg);
			GraphicController.Instance.CommandClearAll(GraphicType.Fg);
			GraphicController.Instance.CommandClearAll(GraphicType.Fw);
			this.cs2Data.ResetPlane();
			this.cs2Data.ResetEfkPlane();
#pragma warning disable 0612
			this.cs2Data.ResetEmotePlane();
#pragma warning restore 0612
			this.cs2Data.globalMotionManager.Terminate();

			// サウンドを止める
			SoundController.Instance.CommandClearAll();

			// グローバル変数の設定
			List<int> vars = this.cs2Data.logReturnInitializeNode.VarInfo;
			// Copies VarInfo into the global ints by index; globals past VarInfo.Count keep their
			// values.
			VariableSet globalset = SingletonClass<GlobalData>.Instance.globalVariableSet;
			for (i = 0; i < vars.Count; i++)
			{
				globalset.intVariable[i] = vars[i];
			}

			// シーンスタートする
			Debug.Log("LogJump start " + this.cs2Data.logReturnInitializeNode.SceneName);
			// If the scene fails to load, this releases the update hold, resumes play and goes
			// to fade-in without the other finishing steps of LogRet2.
			if (!this.cs2Data.novelCommand.LoadScene(this.cs2Data.logReturnInitializeNode.SceneName))
			{
				GraphicController.Instance.StayUpdateStatus(false);
				this.cs2Data.novelCommand.ResumePlay();
				this.localFlow = LocalFlow.FadeIn1;
				return;
			}
			// Seeks to the init node's step only after the scene load has succeeded.
			this.cs2Data.novelCommand.SeekStep(this.cs2Data.logReturnInitializeNode.Step);

			this.localFlow = LocalFlow.LogRet2;
		}

		// ログ読み戻し 2
		private void LogRet2()
		{
			// Plays PlayJumpStep3 up to 500 times per frame, stopping when logReturnCurrentIndex
			// equals logReturnTargetIndex and the current step equals logReturnStep.
			int i = 0;
			string scecur;
			int stepcur;
			do
			{
				this.cs2Data.novelCommand.GetCurrentScene(out scecur, out stepcur);
				// The scene and step are read before each command, so the target step itself is
				// not played here.
				if (this.cs2Data.logReturnCurrentIndex == this.cs2Data.logReturnTargetIndex && this.cs2Data.logReturnStep == stepcur)
				{
					this.localFlow = LocalFlow.FadeIn1;
					break;
				}

				this.cs2Data.novelCommand.PlayJumpStep3();
				i++;

			} while (i < 500);
			// Logged on every frame, including frames that ended at the 500 cap.
			Debug.Log(string.Format("LogRet2 break {0}:{1}", scecur, stepcur));

			if (this.localFlow != LocalFlow.LogRet2)
			{
				// 不要なノードを削除
				this.cs2Data.routePathInfo.EraseInitNode(this.cs2Data.logReturnCurrentIndex, stepcur);
				// Route and init nodes are trimmed using the reached index and step, before the
				// window and graphics are refreshed.
				this.cs2Data.routePathInfo.EraseRoute(this.cs2Data.logReturnCurrentIndex, stepcur);

				// メッセージウィンドウの設定
				if (this.wndSetName != this.cs2Data.wndInfo.currentSetName)
				{
					// ジャンプ時点のウィンドウモードが通常モードに
					this.cs2Data.messageWindow.ChangeWindow(Cs2MessageWindow.Mode.Normal);
				}

				// 表示
				this.cs2Data.messageWindow.Show(cs2Data.messageWindow.isDisplay);

				// プレーンの描画を再開
				GraphicController.Instance.StayUpdateStatus(false);

				// プレーンの更新
				cs2Player.UpdateGraphic();
				cs2Player.UpdateSound();

				// 着き先の顔の自動表示を消す
				this.cs2Data.novelCommand.ClearAutoFace();

				// メッセージ表示情報をリセットする
				this.cs2Data.novelCommand.ResetLine();

				// コモンスクリプトの詠み直し
				this.cs2Data.regidentScriptManager.Load();

				// ログ情報の再登録
				if (this.cs2Data.logInfo != null) this.cs2Data.logInfo.Dispose();
				this.cs2Data.logInfo = new Cs2LogInfo(this.cs2Player, ConfigData.Instance.SystemSetting.LogLineLimit);

				// システム変数
				this.ResetBoost();

				// ビデオの再生成
				ReplayVideo();

				// シーンスタートコマンドの再開
				this.cs2Data.novelCommand.ResumePlay();
			}
		}

		// ビデオの再生成
		private void ReplayVideo()
		{
			// Only the planes that are CsVideoPlane are touched. A video replays only if
			// ReadVideo(null) returns true.
			foreach (CsPlaneBase work in PlaneManager.Instance.Values)
			{
				CsVideoPlane videoPlane = work as CsVideoPlane;
				if (videoPlane == null) continue;

				// 再生
				if (videoPlane.ReadVideo(null))
				{
					videoPlane.ReplayVideo();
				}
			}
		}

		// ステータスのバックアップ
		private void BackupStatus()
		{
			// 変数のコピー
			Variable<int> globalintvar = SingletonClass<GlobalData>.Instance.globalVariableSet.IntVariable;
			// Copies every global int into the backup at the same index.
			Variable<int> backupintvar = this.backupVariable.IntVariable;
			for (int i = 0; i < globalintvar.Count; i++)
			{
				backupintvar[i] = globalintvar[i];
			}

			// ラベルブロックのバックアップ
			LabelBlocks labelBlocks = this.cs2Player.GetLabelBlocks();
			this.backupLabelBlocks = labelBlocks.ExportCurrent();

			// ルートとノードのバックアップ
			this.backupRoute		= this.cs2Data.routePathInfo.ExportRoute();
			// Route and init lists are exported here and imported back unchanged by RestoreStatus.
			this.backupInitialize	= this.cs2Data.routePathInfo.ExportInitList();
		}

		// ステータスの復帰
		private void RestoreStatus()
		{
			// 変数情報の復帰
			Variable<int> globalintvar = SingletonClass<GlobalData>.Instance.globalVariableSet.IntVariable;
			Variable<int> backupintvar = this.backupVariable.IntVariable;
			for (int i = 0; i < backupintvar.Count; i++)
			{
				globalintvar[i] = backupintvar[i];
			}

			// バックアップ時のシーンを読み込む
			string[] temp = this.backupLabelBlocks.Label.Split('.');
			// The scene is reloaded before the label blocks are imported and passed to
			// ChangeLabelBlocks, so the labels apply to that scene.
			this.cs2Data.novelCommand.LoadScene(temp[0]);

			// ラベルブロックをバックアップから復帰
			LabelBlocks labelBlocks = this.cs2Player.GetLabelBlocks();
			labelBlocks.ImportCurrent(this.backupLabelBlocks);

			// ラベルを再設定
			this.cs2Data.novelCommand.ChangeLabelBlocks(labelBlocks);

			// routePathInfo のルートとノードを取り出す
			this.cs2Data.routePathInfo.InportRoute(this.backupRoute);
			this.cs2Data.routePathInfo.InportInitList(this.backupInitialize);
		}

		// Boost
		private void SetBoost()
		{
		}
		private void ResetBoost()
		{
		}
	}
}
