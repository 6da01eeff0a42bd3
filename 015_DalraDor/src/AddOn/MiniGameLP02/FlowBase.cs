/*
 * Runs the play phases of a timed tap mini game as flow objects that share the main game's UI
 * manager and input wrapper, each raising exitFlow when it is done. FlowMain.Start must run before
 * Update: it loads the stage table, resets chain, level and timer state, and fills the script
 * parameters. Each Update counts the timer down and turns touches into taps or 0.5-second holds.
 * It passes them through chain matching into the current script block, then pushes the script's
 * outputs (image, clickable map, level, voice) to the UI and audio. When time runs out, voices
 * fade and the flow ends once none is still playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DalraDor;
using DalraDor.Script;

namespace DalraDor.AddOn.MiniGameLP02 {
	/// <summary>
	/// The constructor copies the UI manager and input wrapper from the main game, so both must
	/// already be set on it when a flow is built.
	/// </summary>
	class FlowBase {
		public bool exitFlow { get; protected set; }
		protected LP02MiniGameMain mainGame = null;
		protected UIManager uiManager = null;
		protected LayerInputWrapper layerInput = null;
		public FlowBase(LP02MiniGameMain main) {
			mainGame = main;
			uiManager = main.uiManager;
			layerInput = main.layerInput;
		}
		public virtual void Dispose() { }
		public virtual void Start() { }
		public virtual void Update(float deltaTime) { }
	}

	class FlowEnding : FlowBase {
		enum Flow {
			FadeOut,
			Exit,
		}
		/// <summary>
		/// FadeOut lowers the top mask alpha linearly over fadeTime; e.g. 0.25 s in, alpha is 1 -
		/// 0.25/0.5 = 0.5, and at 0.5 s it clamps to 0 and the flow exits.
		/// </summary>
		Flow flow = Flow.FadeOut;
		const float fadeTime = 0.5f;
		float currentTime = 0;

		public FlowEnding(LP02MiniGameMain main) : base(main) {

		}
		public override void Dispose() {
			
		}

		public override void Start() {
			// Start sets Exit directly, so the first Update raises exitFlow without going through
			// FadeOut.
			flow = Flow.Exit;
			currentTime = 0;
		}

		public override void Update(float deltaTime) {
			switch (flow) {
			case Flow.FadeOut:
				currentTime += deltaTime;
				float a = 1.0f - currentTime / fadeTime;
				if (a <= 0) {
					a = 0;
					currentTime = 0;
					flow = Flow.Exit;
					exitFlow = true;
				}
				uiManager.SetTopMaskAlpha(a);
				break;
			case Flow.Exit:
				exitFlow = true;
				break;
			}
		}
	}

	class FlowMain : FlowBase {
		//現在ロードしてるスクリプトブロック
		//シーン開始前はstart
		string currentScriptBlock = null;
		PythonInstance pythonInstance = null;
		ScriptParam scriptParam = null;
		string currentImage = null;
		string currentClickableMap = null;

		const float pressInputTime = 0.5f;
		const float releaseInputTime = 3.0f;
		/// <summary>
		/// Seconds left before a tap can fire a hit again; each hit sets it to nextInputWaitTime,
		/// and taps during the wait only show a mark.
		/// </summary>
		float inputWaitCounter = 0;
		float nextInputWaitTime = pressInputTime;
		bool inputPress = false;
		float inputPressCounter = 0;
		int inputPressID = -1;

		float allTime = 30.0f;
		float currentTime = 0;

		bool enableBom = false;

		//デバッグ用
		MiniGameTest miniGameTest = null;

		Dictionary<int, VoiceCh> voiceCh = new Dictionary<int, VoiceCh>();

		/// <summary>
		/// Key into stageTable.chainMap of the chain being matched, or -1 for none;
		/// currentChainIndex is the next position in that chain to match.
		/// </summary>
		int currentChainID = -1;
		int currentChainIndex = 0;

		int currentLevel = 1;

		public StageSetting stageTable = null;

		bool Quit = false;

		public FlowMain(LP02MiniGameMain main) : base(main) {
			
		}
		public override void Dispose() {
			foreach (KeyValuePair<int, VoiceCh> vc in voiceCh) {
				vc.Value.Dispose();
			}
			voiceCh.Clear();
			SingletonMonoBehaviour<AudioManager>.Instance.CloseAll();
		}

		public override void Start() {
			pythonInstance = mainGame.pythonInstance;
			scriptParam = mainGame.scriptParam;
			// Flagging the table as changed makes LoadStageTable read it now, which
			// SetCurrentScriptParam below needs for its point lookup.
			scriptParam.stageTable = mainGame.stageSetting.StageTable;
			scriptParam.isChangeStageTable = true;
			LoadStageTable();
			currentScriptBlock = mainGame.startBlock;
			currentImage = scriptParam.image;
			currentClickableMap = scriptParam.clickableMap;
			inputWaitCounter = 0;
			inputPress = false;
			inputPressCounter = 0;
			inputPressID = -1;
			Quit = false;
			//chain関連初期化
			ResetChain(true);
			//レベル初期化
			currentLevel = 1;
			scriptParam.currentLevel = currentLevel;


			//時間初期化
			allTime = mainGame.stageSetting.PlayTime;

			//爆弾フラグ
			enableBom = false;

			//最初のscript実行
			SetCurrentScriptParam(-1, false);

			//デバッグ用
			mainGame.testCurrentBlock = currentScriptBlock;
			mainGame.listScore.Clear();
			for (int i = 0; i < 6; i++) {
				mainGame.listScore.Add(new LP02MiniGameMain.Score());
			}

			currentTime = 0;

			uiManager.PlayMain();
		}

		public override void Update(float deltaTime) {

			// Returns on the first channel still playing, so exitFlow is set only once no channel
			// reports playing.
			if (Quit) {
				foreach (VoiceCh vc in voiceCh.Values) {
					vc.Update(deltaTime);
					if (vc.IsPlay()) {
						return;
					}
				}
				exitFlow = true;
				return;
			}
			if (enableBom && uiManager.IsPlayBomb()) {
				SetCurrentScriptParam(300, false);
				PlayBomb();
				enableBom = false;
				scriptParam.enableBom = 0;
				uiManager.EnableBomb(false);
				uiManager.ClearPlayBomb();
			}

			//時間終了
			if (allTime > 0 && mainGame.testEnableTimer) {
				if(!UpdateTime(deltaTime)) {
					foreach (VoiceCh vc in voiceCh.Values) {
						vc.Fade();
						vc.Update(deltaTime);
					}
					// Final rank is 4 minus the script's rank, clamped to 0..4; e.g. rank 1 gives
					// 3, rank 6 gives -2 and clamps to 0.
					mainGame.finalRank = 4 - scriptParam.currentRank;
					if (mainGame.finalRank < 0) {
						mainGame.finalRank = 0;
					}
					if (mainGame.finalRank > 4) {
						mainGame.finalRank = 4;
					}
					if(miniGameTest != null) {
						miniGameTest.Sleep();
					}
					Quit = true;
					return;
				}
			}
			
			// The wait counter runs down before input is read, so a tap in the frame where it
			// reaches zero can already hit.
			if (layerInput != null) {
				if (inputWaitCounter > 0) {
					inputWaitCounter -= Time.deltaTime;
					if (inputWaitCounter < 0) {
						inputWaitCounter = 0;
					}
				}
				layerInput.Reset();
				CheckInput(deltaTime);
			}

			//画像変更チェック
			if(currentImage != scriptParam.image) {
				currentImage = scriptParam.image;
				uiManager.ChangeMainVisualImage(currentImage, true);
			}

			//クリッカブルマップ変更チェック
			if (currentClickableMap != scriptParam.clickableMap) {
				currentClickableMap = scriptParam.clickableMap;
				uiManager.ChangeClickableMap(currentClickableMap);
			}

			//ステージ情報
			LoadStageTable();

			foreach (KeyValuePair<int, VoiceCh> vc in voiceCh) {
				vc.Value.Update(deltaTime);
			}

			//voice再生
			if (scriptParam.playVoiceID != -1) {
				PlayVoice(scriptParam.playVoiceID);
				scriptParam.playVoiceID = -1;
			}
		}

		/// <summary>
		/// While the touch is down and no hold has fired, time accumulates, and 0.5 s over one part
		/// fires a press hit unless it completes a chain. Moving to a different part cancels the
		/// hold until release. On release without a fired hold, a tap goes through chain matching,
		/// then hits if the wait has expired, or only shows a mark over a part. Every frame without
		/// a touch down resets the hold state.
		/// </summary>
		void CheckInput(float deltaTime) {
			Vector2 mousePos = mainGame.GetMousePos();
			if (!uiManager.IsOnCursor(mousePos)) {
				if (layerInput.IsTouchDown()) {
					if (!inputPress) {
						int partsID = uiManager.GetPartsID(mousePos);
						if(inputPressID != -1 && inputPressID != partsID) {
							inputPress = true;
							inputPressCounter = 0f;
							inputPressID = -1;
							return;
						}
						inputPressID = partsID;
						// Time also builds up over empty space, so a hold begun off any part can
						// fire as soon as it reaches one.
						inputPressCounter += deltaTime;
						if (inputPressCounter >= pressInputTime && partsID != -1) {
							//押し
							if (!checkChain(partsID, true)) {
								Hit(partsID, mousePos, true);
							}
							inputPress = true;
							inputPressCounter = 0f;
							inputPressID = -1;
							inputWaitCounter = nextInputWaitTime;
						}
					}
				} else {
					if (layerInput.IsTouchUp() && !inputPress) {
						//決定
						int partsID = uiManager.GetPartsID(mousePos);
						if (!checkChain(partsID, false)) {
							if (inputWaitCounter <= 0) {
								if (partsID != -1) {
									Hit(partsID, mousePos, false);
								} else {
									Hit(-1, mousePos, false);
								}
								inputWaitCounter = nextInputWaitTime;
							} else {
								if (partsID != -1) {
									//入力がまだ無効
									HitMark(mousePos);
								}
							}
						}
					}
					inputPress = false;
					inputPressCounter = 0f;
					inputPressID = -1;
				}
			}
		}
		void ResetChain(bool resetall) {
			currentChainID = -1;
			currentChainIndex = 0;
			if (resetall) {
				uiManager.SetChain(0, 0);
			}
		}

		/// <summary>
		/// Chains are sequences ending in -1; a press is offset by 10 as in SetCurrentScriptParam.
		/// With none active, the first chain starting with id becomes active at index 1. With one
		/// active, a match advances it, and reaching -1 fires a hit with the chain key as ID and
		/// returns true so the caller skips its own hit. A mismatch resets and retries id as a new
		/// chain start.
		/// </summary>
		bool checkChain(int id, bool press) {
			bool ret = false;
			if (press) {
				id += 10;
			}
			if (currentChainID == -1) {
				foreach (KeyValuePair<int, StageSetting.ChainTable> c in stageTable.chainMap) {
					if (c.Value.Chain[0] == id) {
						uiManager.SetChain(0, 0);
						currentChainID = c.Key;
						currentChainIndex = 1;
						uiManager.SetChain(c.Value.count, currentChainIndex);
						break;
					}
				}
			} else {
				StageSetting.ChainTable chain = stageTable.chainMap[currentChainID];
				if (chain.Chain[currentChainIndex] == id) {
					currentChainIndex++;
					uiManager.SetChain(chain.count, currentChainIndex);
					if (chain.Chain[currentChainIndex] == -1) {
						//終了判定
						Vector2 mousePos = mainGame.GetMousePos();
						Hit(currentChainID, mousePos, false);
						Debug.Log(string.Format("chain OK {0}",currentChainID));
						ResetChain(false);
						ret = true;
					}
				} else {
					ResetChain(true);
					// press is false here because id already carries the +10 offset.
					checkChain(id, false);
				}
			}
			return ret;
		}

		/// <summary>
		/// Sends the remaining time as a ratio; e.g. with allTime 30 and 15 s elapsed the UI gets
		/// 0.5. Returns false once the ratio reaches 0.
		/// </summary>
		bool UpdateTime(float deltaTime) {
			bool ret = true;
			currentTime += deltaTime;
			float time = 1.0f - currentTime / allTime;
			if (time <= 0) {
				time = 0;
				ret = false;
			}
			uiManager.SetTime(time);
			return ret;
		}

		void Hit(int id, Vector2 pos, bool press) {
			SetCurrentScriptParam(id, press);
			CallCurrentScriptBlock();
			AfterHit(pos);
		}
		/// <summary>
		/// The UI action code comes from hitID: 300 gives 10, 200 gives -1, 100 to 199 give 1,
		/// anything else 0, so a held part 3 (hitID 13) gives 0. Scores are tallied only for
		/// hitLevel within the list Start built.
		/// </summary>
		void AfterHit(Vector2 pos) {
			uiManager.AddTension(scriptParam.tension);
			int eid = 0;
			if(scriptParam.hitID == 300) {
				//Bom
				eid = 10;
			}
			if (scriptParam.hitID == 200) {
				//失敗
				eid = -1;
			} else if (scriptParam.hitID >= 100 && scriptParam.hitID < 200) {
				eid = 1;
			}
			uiManager.Action(eid, pos, scriptParam.point, scriptParam.mission);
			if (!enableBom && scriptParam.enableBom != 0) {
				enableBom = true;
				uiManager.EnableBomb(true);
			}
			if (scriptParam.point > 0) {
				//デバッグ
				int level = scriptParam.hitLevel;
				if (level >= 0 && level < mainGame.listScore.Count) {
					mainGame.listScore[level].count++;
					mainGame.listScore[level].totalpoint += scriptParam.point;
				}
			}
			if(scriptParam.currentLevel != currentLevel) {
				currentLevel = scriptParam.currentLevel;
				uiManager.ChangeLevel(currentLevel);
			}
		}

		void HitMark(Vector2 pos) {
			uiManager.Action(0, pos, 0, 0);
		}


		/// <summary>
		/// Resets each field the script may write back and looks up point, tension, pleasure and
		/// love for the hit ID; a press adds 10, so part 3 held becomes 13.
		/// </summary>
		void SetCurrentScriptParam(int hitid, bool press) {
			scriptParam.timeCurrent = currentTime;
			scriptParam.timeRemain = allTime - currentTime;
			scriptParam.timeRatio = 1.0f - currentTime / allTime;
			scriptParam.hitID = hitid;
			if (press) {
				scriptParam.hitID += 10;
			}
			StageSetting.PointTable pointTable = stageTable.Find(scriptParam.hitID);
			scriptParam.point = pointTable.Point;
			scriptParam.tension = pointTable.Tension;
			scriptParam.mission = 0;
			scriptParam.pleasure = pointTable.Pleasure;
			scriptParam.love = pointTable.Love;
			scriptParam.currentScore = (int)uiManager.GetScore();
			scriptParam.currentMission = (int)uiManager.GetMission();
			scriptParam.currentTension = uiManager.GetTension();
			scriptParam.press = press;
			scriptParam.image = currentImage;
			scriptParam.clickableMap = currentClickableMap;
			scriptParam.nextBlock = "";
			scriptParam.hitLevel = 0;
			scriptParam.currentLevel = currentLevel;
		}

		void CallCurrentScriptBlock() {
			pythonInstance.CallAction(currentScriptBlock);
			if (!String.IsNullOrEmpty(scriptParam.nextBlock)) {
				currentScriptBlock = scriptParam.nextBlock;
				scriptParam.nextBlock = "";
				//デバッグ用
				mainGame.testCurrentBlock = currentScriptBlock;
			}
			if(scriptParam.log != null) {
				mainGame.testLog = scriptParam.log;
			}
		}

		/// <summary>
		/// Runs the block named by pushBom instead of the current one, applies its results, then
		/// zeroes tension; a nextBlock it sets becomes current.
		/// </summary>
		void PlayBomb() {
			//bomb スクリプト呼び出し
			//押し用ブロック呼び出し
			pythonInstance.CallAction(scriptParam.pushBom);
			AfterHit(Vector2.zero);
			scriptParam.tension = 0;
			uiManager.ClearTension();
			if (!String.IsNullOrEmpty(scriptParam.nextBlock)) {
				currentScriptBlock = scriptParam.nextBlock;
				scriptParam.nextBlock = "";
			}
			
		}
		/// <summary>
		/// Unknown IDs are ignored; voices of the same Type share one channel, created on first
		/// use.
		/// </summary>
		void PlayVoice(int id) {
			if (mainGame.voiceSetting.voiceMap.ContainsKey(id)) {
				VoiceSetting.VoiceTable vt = mainGame.voiceSetting.voiceMap[id];
				int type = vt.Type;
				if (!voiceCh.ContainsKey(type)) {
					voiceCh.Add(type, new VoiceCh(type));
				}
				voiceCh[type].Play(vt.Filename, vt.Fade, vt.Priority, vt.Wait);
			}
		}

		/// <summary>
		/// Reloads only when Start or a script sets isChangeStageTable, reading table/ plus the
		/// name from the package. A missing file keeps the old table, and the flag is cleared
		/// either way.
		/// </summary>
		void LoadStageTable() {

			if (scriptParam.isChangeStageTable) {
				using (global::DalraDor.File.File f = SingletonClass<global::DalraDor.File.PackageManager>.Instance.SearchFile("table/" + scriptParam.stageTable, true)) {
					if (f != null) {
						string json = f.ReadString();
						if(json != null) {
							stageTable = JsonUtility.FromJson<global::DalraDor.AddOn.MiniGameLP02.StageSetting>(json);
						}
					}
				}                
				scriptParam.isChangeStageTable = false;
			}
		}
	}

}
