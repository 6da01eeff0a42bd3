/*
 * A flow that Exec advances once per frame: it fades the screen out, moves playback to the step
 * number cs2Player gave at construction, then fades back in and pops itself from the flow manager.
 * If playback is already past the target, Step1 clears every graphic, effect and sound and seeks
 * to step 0. Step2 then plays commands with PlayJumpStep3 until the step reaches the target. It
 * keeps no variable or route snapshot and does not rebuild log info. The mask, message plane and
 * update hold are set up on the first Exec and released in Exit.
 */
using DalraDor.Config;
using DalraDor.Controller;
using DalraDor.Module.Setting;
using UnityEngine;

namespace DalraDor.Module.DalraDor2
{
	internal class Cs2FlowLabelJump : Cs2FlowBase
	{
		// ローカルフロー
		private enum LocalFlow
		{
			Initialize,
			FadeOut1,
			FadeOut2,
			Step1,
			Step2,
			FadeIn1,
			FadeIn2,
			ExitWait,
			Exit,
		}

		// 内部変数
		private LocalFlow		localFlow;
		private CsColorPlane	topMask;
		private CsPlane			mesPlane;
		private CsGraphicAtrasTexture mesImage;

		private Color			fadeColor = Color.clear;
		private Color			fadeMesColor = Color.clear;
		private float			fadePass = 0.0f;
		private float			fadeTime = 0.25f;

		private string			wndSetName;

		/// <summary>
		/// Read once from cs2Player.LabelJumpTargetStepNo in the constructor; later changes to that
		/// value do not affect this flow.
		/// </summary>
		private int				targetStep;

		// コンストラクタ
		public Cs2FlowLabelJump(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task) : base(manager, flow, task)
		{
			this.targetStep = this.cs2Player.LabelJumpTargetStepNo;
			this.localFlow = LocalFlow.Initialize;
		}

		// 実行
		public override void Exec(float deltaTime)
		{
			switch (this.localFlow)
			{
			// 初期化
			case LocalFlow.Initialize:
				// Setup happens on the first Exec frame, not at construction, and the mask is then
				// shown with the still-clear fadeColor.
				this.Initialize();
				this.cs2Data.messageWindow.Clear();
				if (this.topMask != null)
				{
					this.topMask.SetStatusDisplay(true);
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
				fadeColor.a = this.fadePass / this.fadeTime;
				topMask.SetStatusColor(this.fadeColor);
				if (fadePass >= fadeTime)
				{
					// The mask is fully opaque. fadeColor restarts as transparent black and is
					// applied to the mask again only in FadeIn2.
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
				this.mesPlane?.SetStatusColor(this.fadeMesColor);
				if (this.fadePass >= fadeTime)
				{
					// Every label jump goes to Step1; there is no log-return branch here.
					SetBoost();
					this.localFlow = LocalFlow.Step1;
				}
				break;

			// ジャンプ
			case LocalFlow.Step1:
				Step1();
				break;

			case LocalFlow.Step2:
				Step2();
				break;

			// フェードイン
			case LocalFlow.FadeIn1:
				fadePass += deltaTime;
				if (fadePass >= fadeTime)
				{
					fadePass = fadeTime;
				}
				// The message image fades out while the mask still covers the screen.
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
				// Unlike the jump flow, planes are not invalidated at the start of this phase.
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
				// Waits 0.5 s after the mask is clear before Exit runs.
				if (fadePass >= 0.5f)
				{
					localFlow = LocalFlow.Exit;
				}
				break;

			case LocalFlow.Exit:
				Exit();
				flowManager.PopFlow();
				break;
			}
		}

		// 初期化
		private void Initialize()
		{
			// 一番上のマスクを灰
			this.topMask = this.cs2Data.planeTopMask;
			// The message plane is placed at a z 5 lower than the mask's.
			this.topMask.GetUpdatePosition(out Vector3 position);

			Vector2 syssiz = DalraDor.Instance.SystemData.ScreenResolution;

			VramInfo vramInfo = ModuleDalraDor2.DalraDor2.vramInfo;
			// A message plane and image are made only if the VRAM map has a "jump" entry.
			if (vramInfo.vramPos.ContainsKey("jump"))
			{
				// VRAM 情報
				Vector2Int vramp = vramInfo.vramPos["jump"];	// デフォルトのデータ読み出しテクスチャ位置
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
				// Centred on screen. For example, a 1280x720 screen and a 400x100 image give
				// position (440, 310).
				Vector3 imgpos = new Vector3((syssiz.x - imgbox.width) * 0.5f, (syssiz.y - imgbox.height) * 0.5f, 100.0f);
				this.mesImage.SetStatusPosition(imgpos);
				this.mesImage.Invalidate();
			}

			// Holds graphic updates until Step2 finishes and releases them.
			GraphicController.Instance.StayUpdateStatus(true);

			// ウィンドウセットを求める
			this.wndSetName = this.cs2Data.wndInfo.currentSetName;
			// Unlike the jump flow, currentMessageName is left unchanged.
			this.cs2Data.ForceMesWndDel = false;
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

			// Input is re-enabled only after the mask is hidden.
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
			// 進みすぎ
			if( this.cs2Player.GetCurrentStepNo() > this.targetStep )
			{
				// 全画面初期化
				PlaneController.Instance.CommandClearAll();

				// Playback is behind the target only when the current step is larger. In that case
				// every layer, effect and sound is cleared before seeking to step 0, so the replay
				// starts from an empty screen.
				GraphicController.Instance.CommandClearAll(GraphicType.Bg);
				GraphicController.Instance.CommandClearAll(GraphicType.Cg);
				GraphicController.Instance.CommandClearAll(GraphicType.Eg);
				GraphicController.Instance.CommandClearAll(GraphicType.Fg);
				GraphicController.Instance.CommandClearAll(GraphicType.Fw);

				// エフェクト
				EplPlaneController.Instance.CommandClearAll();

				// サウンドを止める
				SoundController.Instance.CommandClearAll();

				// 先頭から再生
				cs2Data.novelCommand.SeekStep(0);
			}

			// When the current step is at or below the target, playback goes forward from where it
			// is.
			this.localFlow = LocalFlow.Step2;
		}

		// ジャンプ処理
		private void Step2()
		{
			// Has no per-frame cap. It keeps calling PlayJumpStep3 within one frame until the step
			// number is at or past the target.
			do
			{				
				// For example, with a target of 40 and a current step of 38, commands play until
				// GetCurrentStepNo returns 40 or more.
				if( this.cs2Player.GetCurrentStepNo() >= this.targetStep )
				{
					this.localFlow = LocalFlow.FadeIn1;
					break;
				}

				this.cs2Data.novelCommand.PlayJumpStep3();

			} while (true);

			// True once the loop has set FadeIn1, and the finishing steps then run a single time.
			if (this.localFlow != LocalFlow.Step2)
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
				// The graphics and sound are refreshed after the update hold is released, so the
				// restored state shows before the fade-in.
				cs2Player.UpdateSound();

				// 着き先の顔の自動表示を消す
				this.cs2Data.novelCommand.ClearAutoFace();

				// メッセージ表示情報をリセットする
				this.cs2Data.novelCommand.ResetLine();

				// コモンスクリプトの詠み直し
				this.cs2Data.regidentScriptManager.Load();

				// シーンスタートコマンドの再開
				this.cs2Data.novelCommand.ResumePlay();

				// システム変数
				this.ResetBoost();
			}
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
