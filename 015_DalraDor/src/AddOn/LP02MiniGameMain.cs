/*
 * Runs one mini-game stage as a chain of flow objects. Initialize places the object at the camera,
 * loads game and voice settings from JSON tables, and creates the UI manager, input layer and a
 * Python script that sees its parameters as "mg". It runs the script once to get the start block,
 * image and clickable map. Update advances the current flow; when it reports exitFlow it is
 * disposed and the next starts: Opening, Main, Result, Ending, or Opening again on a retry. After
 * Ending, EndGame is called on the parent and updates stop.
 */
using System;
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Input;
using DalraDor.Script;
using UnityEngine;

using DalraDor.AddOn.MiniGameLP02;

namespace DalraDor.AddOn
{
	public class LP02MiniGameMain : MonoBehaviour
	{
		public UIManager uiManager { get; private set; }

		public LayerInputWrapper layerInput { get; private set; }

		public PythonInstance pythonInstance { get; private set; }

		public ScriptParam scriptParam { get; private set; }

		/// <summary>
		/// Base indexes into the global int variables; the stage number is added, so stage 2 uses
		/// 632 for its high score and 642 for its rank.
		/// </summary>
		private const int HiScoreVar = 630;

		private const int HiRankVar = 640;

		/// <summary>
		/// Returned by GetMousePos when there is no input layer or mouse data, so callers can test
		/// for (-1, -1).
		/// </summary>
		public Vector2 emptyMousePosition { get; private set; } = new Vector2(-1f, -1f);

		/// <summary>
		/// Default start block, overwritten by the script's nextBlock when the script file is read.
		/// </summary>
		public string startBlock { get; private set; } = "block001";

		private enum Flow
		{
			Opening,
			Main,
			Result,
			Ending
		}

		private Flow currentFlow;

		private FlowBase flowBase;

		public GameSetting gameSetting;

		public GameSetting.Setting stageSetting;

		public VoiceSetting voiceSetting;

		public string initImage;

		public string initClickableMap;

		private int BgmID;

		private bool enableHideCursor = true;

		private bool endBgm;

		private float endBgmFrame;

		public bool isRetry;

		private bool isExit;

		public List<Score> listScore = new List<Score>();

		public class Score
		{
			public int count;

			public int totalpoint;
		}

		public int finalRank;

		private void Start()
		{
		}

		private void Update()
		{
			// Set once the Ending flow finishes; from then on nothing runs, including the UI
			// update and the BGM fade.
			if (isExit)
			{
				return;
			}
			flowBase.Update(UnityEngine.Time.deltaTime);
			if (flowBase.exitFlow)
			{
				if (currentFlow == Flow.Ending)
				{
					LP02MiniGameObject lP02MiniGameObject = base.transform.parent.gameObject.GetComponent<LP02MiniGameObject>();
					if (lP02MiniGameObject != null)
					{
						SingletonClass<GlobalData>.Instance.baseImage.Create();
						lP02MiniGameObject.EndGame();
					}
					if (layerInput != null)
					{
						layerInput.Dispose();
						layerInput = null;
					}
					isExit = true;
					return;
				}
				// A retry resets UI and script state, then re-executes the script to refill
				// scriptParam; point, tension and enableBom are zeroed after that run, so the
				// script cannot leave them nonzero.
				if (currentFlow == Flow.Result && isRetry)
				{
					uiManager.Reset();
					scriptParam.Reset();
					pythonInstance.Execute();
					scriptParam.point = 0;
					scriptParam.tension = 0;
					scriptParam.enableBom = 0;
					currentFlow = Flow.Opening;
				}
				else
				{
					// Relies on the enum order Opening, Main, Result, Ending.
					currentFlow++;
				}
				// The finished flow is disposed before its successor is built and started.
				flowBase.Dispose();
				switch (currentFlow)
				{
				case Flow.Opening:
					flowBase = new FlowOpening(this);
					break;
				case Flow.Main:
					flowBase = new FlowMain(this);
					break;
				case Flow.Result:
					flowBase = new FlowResult(this);
					break;
				case Flow.Ending:
					flowBase = new FlowEnding(this);
					break;
				}
				flowBase.Start();
			}
			// The BGM fades linearly over 0.5 seconds: at 0.2 s the volume is 1 - 0.2 / 0.5 = 0.6,
			// and once 0.5 s is reached the track is stopped.
			if (endBgm)
			{
				float num = 0.5f;
				endBgmFrame += UnityEngine.Time.deltaTime;
				if (endBgmFrame >= num)
				{
					SingletonMonoBehaviour<AudioManager>.Instance.Stop(BgmID);
					endBgm = false;
				}
				else
				{
					float volumeScale = 1f - endBgmFrame / num;
					SingletonMonoBehaviour<AudioManager>.Instance.SetVolume(BgmID, volumeScale);
				}
			}
			if (uiManager != null)
			{
				uiManager.Update(UnityEngine.Time.deltaTime);
			}
		}

		public void Initialize(string stageName)
		{
			// Places the root at the main camera plus the resolution offset, with z forced to 0.
			Vector3 position = UnityEngine.Camera.main.transform.position;
			position.x += SingletonClass<SystemData>.Instance.ResolutionOffset.x;
			position.y += SingletonClass<SystemData>.Instance.ResolutionOffset.y;
			position.z = 0f;
			base.transform.position = position;
			Resources.UnloadUnusedAssets();
			GC.Collect();
			LoadSetting(stageName);
			// Without a stage setting nothing else is created and no flow is started.
			if (stageSetting == null)
			{
				return;
			}
			uiManager = new UIManager();
			uiManager.Initialize(this);
			layerInput = new LayerInputWrapper(InputLayerType.UserInterface, 4);
			pythonInstance = new PythonInstance();
			scriptParam = new ScriptParam();
			pythonInstance.Scope.SetVariable("mg", scriptParam);
			// If the script file cannot be read, startBlock, initImage and initClickableMap keep
			// their defaults.
			string text = SingletonClass<FileManager>.Instance.ReadString("PYTHON", stageSetting.Script);
			if (text != null)
			{
				pythonInstance.LoadSource(text);
				pythonInstance.Execute();
				startBlock = scriptParam.nextBlock;
				initImage = scriptParam.image;
				initClickableMap = scriptParam.clickableMap;
			}
			if (SingletonMonoBehaviour<Cs2InputManager>.Instance != null)
			{
				enableHideCursor = SingletonMonoBehaviour<Cs2InputManager>.Instance.IsEnableHideCursor();
				SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableHideCursor(false);
			}
			currentFlow = Flow.Opening;
			flowBase = new FlowOpening(this);
			flowBase.Start();
		}

		public Vector2 GetMousePos()
		{
			if (layerInput == null)
			{
				return emptyMousePosition;
			}
			if (layerInput.MouseMove == null)
			{
				return emptyMousePosition;
			}
			return layerInput.MouseMove.NowPosition;
		}

		/// <summary>
		/// Reads table/minigame.json; a null or empty stage name falls back to TestStage, and the
		/// voice table named by the stage setting is then loaded from the table folder.
		/// </summary>
		private void LoadSetting(string stageName)
		{
			using (File.File file = SingletonClass<PackageManager>.Instance.SearchFile("table/minigame.json", true))
			{
				if (file != null)
				{
					string json = file.ReadString();
					if (json != null)
					{
						gameSetting = JsonUtility.FromJson<GameSetting>(json);
					}
				}
			}
			if (string.IsNullOrEmpty(stageName))
			{
				stageName = gameSetting.TestStage;
			}
			if (gameSetting != null)
			{
				stageSetting = gameSetting.FindSetting(stageName);
			}
			using (File.File file2 = SingletonClass<PackageManager>.Instance.SearchFile("table/" + stageSetting.VoiceTable, true))
			{
				if (file2 != null)
				{
					string json2 = file2.ReadString();
					if (json2 != null)
					{
						voiceSetting = JsonUtility.FromJson<VoiceSetting>(json2);
					}
				}
			}
		}

		public void PlayBGM()
		{
			BgmID = SingletonMonoBehaviour<AudioManager>.Instance.Open("bgm", stageSetting.BGM, "bgmfes", true);
			SingletonMonoBehaviour<AudioManager>.Instance.ApplyConfigVolume();
			SingletonMonoBehaviour<AudioManager>.Instance.SetVolume(BgmID, 1f);
			SingletonMonoBehaviour<AudioManager>.Instance.Play(BgmID, true);
		}

		public void EndBGM()
		{
			endBgm = true;
			endBgmFrame = 0f;
		}

		public int GetHiScore()
		{
			int stageNo = stageSetting.StageNo;
			return SingletonClass<GlobalData>.Instance.globalVariableSet.intVariable[HiScoreVar + stageNo];
		}

		public void SetHiScore(int score)
		{
			int stageNo = stageSetting.StageNo;
			SingletonClass<GlobalData>.Instance.globalVariableSet.intVariable[HiScoreVar + stageNo] = score;
		}

		public int GetHiRank()
		{
			int stageNo = stageSetting.StageNo;
			// Rank is stored plus one, so a stored 0 reads back as -1; SetHiRank adds the one
			// again.
			return SingletonClass<GlobalData>.Instance.globalVariableSet.intVariable[HiRankVar + stageNo] - 1;
		}

		public void SetHiRank(int rank)
		{
			int stageNo = stageSetting.StageNo;
			SingletonClass<GlobalData>.Instance.globalVariableSet.intVariable[HiRankVar + stageNo] = rank + 1;
		}

		public bool testEnableTimer = true;

		public string testCurrentBlock = "";

		public string testLog = "";

		public void TestEnableTimer(bool enable)
		{
			testEnableTimer = enable;
		}

		public void TestChangeCurrentBlock(string block)
		{
			testCurrentBlock = block;
		}
	}
}
