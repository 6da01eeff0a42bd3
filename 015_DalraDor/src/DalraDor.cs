/*
 * Scene singleton that boots the engine and drives every frame. Awake registers the package data
 * path and the main camera and removes duplicate instances. Start writes bundled resources to
 * disk, then initializes the file system, configuration, system data, layer sets, resources and
 * developer tools in a fixed order. Script setup and module loading follow immediately, or are
 * deferred until a boot process finishes. Update runs window-size tracking, input, timers, the
 * boot process, scripts, VRAM and debug updates. FixedUpdate does queued main-thread file work,
 * destroys queued image objects and calls the modules' BeforeUpdate once after each Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using DalraDor.Controller;
using DalraDor.Develop;
using DalraDor.File;
using DalraDor.Input;
using DalraDor.Module;
using DalraDor.Motion;
using DalraDor.Save;
using DalraDor.Script;
using DalraDor.UI;
using DalraDor.Video;
using DalraDor.Utility;
using DalraDor.Config;
using DalraDor.Value;
using DalraDor.Emote;
using UnityEngine.UI;

namespace DalraDor
{
	public class DalraDor : SingletonMonoBehaviour<DalraDor>
	{
		/// <summary>
		/// Makes the first Update report zero delta time and apply the Fes layer transform once.
		/// </summary>
		private bool isFirstUpdate = true;

		// 正規のインストールかどうか
		private bool isGenuine = true;

		// イベント管理クラス
		public DalraDorEvent DalraDorEvent = SingletonClass<DalraDorEvent>.Instance;

		// モジュール管理クラス
		public ModuleManager moduleManager = SingletonClass<ModuleManager>.Instance;

		public const string PackagePassword = "PACKAGE_PASSWORD_PLACEHOLDER";

		public Dictionary<string, Camera> Cameras { get; private set; } = new Dictionary<string, Camera>();

		public GameObject LayerSetGameObject { get; private set; }
		
		public GameObject VramGameObject { get; private set; }

		public GameObject ReuseObject { get; private set; }

		public global::DalraDor.Config.ConfigData ConfigData;

		public SystemData SystemData;

		public GlobalData GlobalData;

		public SystemResource Resource;

		public VariableData VariableData;

		public MessageManager MessageManager;

		public AudioManager SoundManager;

		public GameObject SceneSelectObject;

		public GameObject VisualStatusViewObject;

		public GameObject MessageLogViewObject;

		public Camera MainCamera	{ get; private set; }

		public bool returnTitle;

		public FpsTimer FpsTimer;

		/// <summary>
		/// Set by SelectScene and consumed at the end of the next Update by CheckChangeScene.
		/// </summary>
		private LabelInfo SelectedLabel = null;

		/// <summary>
		/// Set at the end of Update and cleared by FixedUpdate, so BeforeUpdate runs at most once
		/// per rendered frame, however many fixed steps follow.
		/// </summary>
		private bool isUpdate = false;

		private BootProcess bootProcess;

		public ModuleDalraDor2 moduleDalraDor2;

		public bool IsPauseScript = false;

		/// <summary>
		/// デバッグ機能.
		/// </summary>
		public DevelopBase Develop { get; private set; }

		public float DeltaTime { get; private set; }

		/// <summary>
		/// Last recorded screen size, compared each frame to detect resizes.
		/// </summary>
		private Vector2Int nowScreenSize;

		/// <summary>
		/// Fullscreen state as of the last detected size change.
		/// </summary>
		private bool beforeScreenMode = false;

        public bool isModuleInitialized { get; private set; }

        /// <summary>
        /// Empties AtxImage.DestroyQueue, destroying each queued object here on the main thread
        /// until TryDequeue reports the queue is empty.
        /// </summary>
        private void DestroyBufferdObject()
        {
	        while (true)
	        {
				if ( !AtxImage.DestroyQueue.TryDequeue(out var destroyObject) )
		        {
			        break;//全てDestroyしたらループを抜ける
		        }

				Destroy(destroyObject);
			}
        }

		// ログ出力
		public static void Log( string msg )
		{
			Debug.Log(msg);
		}

		/// <summary>
		/// Prefixes the message with the frame counter, for example "[120] : loaded" at frame 120.
		/// </summary>
		public static void LogWithFrameCount(string msg)
		{
			var frameCount = SingletonMonoBehaviour<DalraDor>.Instance.FrameCount;
			Log($"[{frameCount}] : {msg}");
		}
		
		private void Awake()
		{
			// The package manager is given the data path before anything else runs.
			PackageManager.InitializeInstance(GetCurrentDataPath());
			
			AspectCamera camera = FindObjectOfType<AspectCamera>();
			// Without an AspectCamera, Awake returns before the duplicate-instance check.
			if ( camera == null ) { return; }
			
			MainCamera = camera.GetCamera();

			// チェック
			if (SingletonMonoBehaviour<DalraDor>.Instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
		}

		// Start is called before the first frame update
		void Start()
		{
			// Bundled files are written to the data folder before the file system opens packages
			// from it.
			CopyResourcePackage();
			InitializeDalraDor();

			// With no boot process, modules are initialized here. Otherwise UpdateBootProcess
			// initializes them when the boot ends.
			if (bootProcess == null && isModuleInitialized == false)
			{
				ModuleInitialize();
			}

			PlaneManager.Instance.Invalidate();

			StoreWindowSize();
		}

		private void ModuleInitialize()
		{
			moduleManager.Initialize();
			isModuleInitialized = true;
		}
		
		public uint FrameCount { get; private set; }

		// Update is called once per frame
		void Update()
		{
			// Nothing runs each frame when the install is not genuine.
			if (isGenuine == false)
				return;

			CheckChangeWindowSize();


			DeltaTime = Time.deltaTime;
			if (isFirstUpdate == true)
			{
				// The first frame gets zero delta time. The Fes root layer is then scaled and
				// shifted from the system settings; for example, FesScreenScale 0.5 with shift
				// (10, -20) gives scale (0.5, 0.5, 1) and position (10, -20, 0).
				DeltaTime = 0;
				isFirstUpdate = false;
				// FesLayerを初期化する
				var fesRootLayer = LayerSetManager.Instance.DefaultFesLayerSet.RootLayer;
				var fesRect = fesRootLayer.LayerGameObject.transform;
				fesRect.localScale = new Vector3(ConfigData.SystemSetting.FesScreenScale,
					ConfigData.SystemSetting.FesScreenScale, 1);
				fesRect.localPosition = new Vector3(ConfigData.SystemSetting.FesScreenPositionShift[0],
					ConfigData.SystemSetting.FesScreenPositionShift[1], 0);
			}


            FpsTimer.Update();

			// フォーカスの状態を確認
			if (SystemData != null )
			{
				// Layer input is processed only while the window has focus, which
				// OnApplicationFocus records.
				if ( SystemData.IsFocus == true )
				{
					LayerInputManager.Instance.Update();
				}
			}
	
			// 時間管理を更新する.
			if (GlobalData != null)
			{
				GlobalData.Update();
			}
			
			RelativeStatusManager.Instance.Update();
			
			UpdateBootProcess();

			// スクリプト部分の更新
			UpdateScript();

			// バッファ更新.
			VramManager.Instance.Update();
			
			// デバッグ情報.
			DevelopManager.Instance.Update();
			Develop.Update(DeltaTime);

			isUpdate = true;

			// Scene selection is applied after the scripts and debug tools have updated for this
			// frame.
			CheckChangeScene();
			FrameCount++;
		}

		void UpdateBootProcess()
		{
			// ブート中の処理更新
			if (bootProcess != null)
			{
				// When the boot process reports it has ended, it is disposed and the
				// package-dependent initialization runs. Modules are initialized if they are not
				// already, and scripts are unpaused.
				bootProcess.Update();

				// 終了処理
				if (bootProcess.IsEnd == true)
				{
					bootProcess.Dispose();
					bootProcess = null;

					Debug.Log("BootProcess End");
					// スクリプト、プラグインの初期化処理を改めて行う
					InitializeDalraDorPackageLoaded();

					if (isModuleInitialized == false)
					{
						ModuleInitialize();
					}

					// スクリプトを動かす
					IsPauseScript = false;
				}
			}
		}

		void UpdateScript()
		{
			// While paused, modules, UI and scripts are all skipped.
			if (IsPauseScript == false)
			{
				moduleManager.Update(DeltaTime);

				// スクリプトの読み込み(主にUI処理)
				UIManager.Process.PrepareUpdate();
				FileCacheManager fileCacheManager = SingletonClass<FileCacheManager>.Instance;
				if (fileCacheManager.IsLoadReady())
				{
					// On a frame with pending main-thread file cache work, that work runs instead
					// of the script model and Lua updates. Those updates resume once nothing is
					// pending.
					if (fileCacheManager.IsWaitMainThreadProcess())
					{
						fileCacheManager.MainThreadProcess();
						Log("FileCashe : MainThreadProcess");
					}
					else
					{
						SingletonClass<ScriptModelManager>.Instance.Update(DeltaTime);
						SingletonClass<LuaManager>.Instance.Update(DeltaTime);
					}
				}

				// UI preparation runs before the script updates and the UI update after them, so
				// the UI sees this frame's script changes.
				UIManager.Process.Update();
			}
		}
		// A FixedUpdate using the default value for Time.fixedTime
		void FixedUpdate()
		{
			// fileCacheManagerを、メインスレッドで行いたい処理を行う
			SingletonClass<FileCacheManager>.Instance.CallFromMainThread();
			
			// 破壊予約のオブジェクトを破壊してみる
			DestroyBufferdObject();

            if (isUpdate == true)
			{
				moduleManager.BeforeUpdate();
				isUpdate = false;
			}
		}

		/// <summary>
		/// Forwards pause and resume to the DalraDor2 player when that module is loaded. Both
		/// null-conditionals allow it to be absent.
		/// </summary>
		void OnApplicationPause(bool pause) 
		{
			// The pause flag is recorded before the DalraDor2 player is notified.
			global::SingletonClass<SystemData>.Instance.IsPause = pause;

			if(pause)
			{
				ModuleDalraDor2? cs = moduleManager.GetModule<ModuleDalraDor2>();
				cs?.cs2Player?.OnPauseSystem();
			}
			else
			{
				ModuleDalraDor2? cs = moduleManager.GetModule<ModuleDalraDor2>();
				cs?.cs2Player?.OnResumeSystem();
			}
		}
		
		void OnApplicationFocus(bool focus) 
		{
			// Read by Update to decide whether layer input is processed.
			global::SingletonClass<SystemData>.Instance.IsFocus = focus;
		}
		
		void OnApplicationQuit()
		{
			if ( SystemData.IsQuit == false ) { return; }
			
			Log("OnApplicationQuit");
	
			// Saves system data and releases save and debug resources.
			if (SystemData != null)
			{
				SystemData.SaveSystemData();
				SystemData.IsQuit = true;
			}
		
			// セーブ等の処理の後始末を行う
			SaveIO.DestroyApplication();
		
			DevelopManager.Instance.End();
			Develop.EndDebug();
		}

		private void StoreWindowSize()
		{
			// Only windowed sizes are stored, so the remembered window resolution is never the
			// fullscreen size.
			if (Screen.fullScreen == false)
			{
				nowScreenSize = new Vector2Int(Screen.width, Screen.height);
				SystemData.WindowResolution = nowScreenSize;
			}
		}

		private void CheckChangeWindowSize()
		{
			if (SystemData == null )
			{
				return;
			}

			// An unchanged size does nothing. Any change raises a resolution event carrying the
			// previous size.
			if (nowScreenSize.x == Screen.width && nowScreenSize.y == Screen.height)
			{
				return;
			}

			Vector2Int beforeScreenSize = nowScreenSize;
			// 保存しておいた画面サイズに切り替える.
			if (beforeScreenMode == true && Screen.fullScreen == false)
			{
				Screen.SetResolution((int)SystemData.WindowResolution.x, (int)SystemData.WindowResolution.y, false);
			}
			else
			{
				StoreWindowSize();
			}

			beforeScreenMode = Screen.fullScreen;

			ResolutionEventArgs e = new ResolutionEventArgs(nowScreenSize, beforeScreenSize);
			DalraDorEvent.CallResolutionEvent(this, e);
		}

		public void ChangeWindowResolution( Vector2 windowResolution, bool fullScreen = false )
		{
			// Returns without doing anything when the requested window size and screen mode equal the current ones.
			if ( SystemData.WindowResolution == windowResolution && Screen.fullScreen == fullScreen ) { return; }

			Vector2 screenResolution = SystemData.ScreenResolution;

			ChangeResolution(screenResolution, windowResolution, fullScreen);
		}
		
		public void ChangeResolution( Vector2 screenResolution, Vector2 windowResolution, bool fullscreen)
		{
			// The logical screen resolution is always applied to the layer sets, even on platforms
			// where the window itself is not resized.
			SystemData.ScreenResolution	= screenResolution;

			// フルスクリーン切り替え時は変更しない
			if (fullscreen == false)
				SystemData.WindowResolution = windowResolution;
			
			LayerSetManager layerSetManager = KeyManager<LayerSetManager, CsLayerSet>.Instance;
			layerSetManager.ChangeResolution(screenResolution);
			
			// エディタやWEBGLでは動作を行わない.
			if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
			{
				if (fullscreen == false)
					SystemData.WindowResolution = windowResolution;

				Vector2 res = windowResolution;
				
				// フルスクリーン時のサイズを出力解像度に変更する
				if (fullscreen == true)
				{
					res.x = Screen.currentResolution.width;
					res.y = Screen.currentResolution.height;
				}

		        Screen.SetResolution((int)res.x, (int)res.y, fullscreen);
			}
		}
		
		public Vector2 GetResolution()
		{
			// Screen.currentResolution is the display's mode, not the window size.
			return new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
		}

		/// <summary>
		/// ウインドウを常に上に表示するかを切り替える
		/// </summary>
		/// <param name="topmost"></param>
		public void SetWindowTopmost( bool topmost )
		{
			SingletonClass<WinAPI>.Instance.SetWindowTopmost( ConfigData.Graphic.WindowTopmost );
		}
		
		/// <summary>
		/// 非アクティブ時にも動作する（=>バックグラウンド運転）に切り替える
		/// </summary>
		/// <param name="operate"></param>
		public void OperateInactive( bool operate )
		{
			Application.runInBackground = operate;
		}

		public void PreventScreensaver(bool prevent)
		{
			if (prevent == true)
			{
				// NeverSleep keeps the screen awake; SystemSetting restores the OS behaviour.
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}
			else
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}

		public void SetSelectScriptModel( ScriptModel scriptModel )
		{
			Develop.SetSelectScriptModel(scriptModel);
			DevelopManager.Instance.DisplayLabel();
		}

		// プラットフォームの設定
		void InitializePlatform()
		{
			// Platformを読み込む
			Platform.Set(Platform.platform.windows64);
		}

		/// <summary>
		/// Returns the folder containing the data path with "DalraDor" appended. For example,
		/// "C:\Game\Game_Data" becomes "C:/Game/DalraDor".
		/// </summary>
		public String GetCurrentDataPath()
		{
			string dataPath = Application.dataPath;

			dataPath = DalraDorBoot.GetBootPath(dataPath);

			dataPath = dataPath.Replace('\\', '/');
			int lastIndex = dataPath.LastIndexOf('/');

			return dataPath.Substring(0, lastIndex + 1) + "DalraDor";
		}

		// DalraDorの初期化
		void InitializeDalraDor()
		{
			// ゲームオブジェクトを検索する
			FindGameObjects();

			// プラットフォーム関連の初期化
			InitializePlatform();

			// ファイルシステムの初期化
			InitializeFileSystem();

			// Variableの初期化
			VariableData = VariableData.Instance;
			VariableData.Initialize();

			// LocalizePath
			SingletonClass<LocalizePathManager>.Instance.Setup();

			// Configの初期化
			ConfigData = global::DalraDor.Config.ConfigData.Instance;
			ConfigData.Initialize();

			// SystemDataの初期化
			SystemData = SystemData.Instance;
			SystemData.Initialize();

			// GlobalDataの初期化
			GlobalData = GlobalData.Instance;
			GlobalData.Initialize();

			// サウンド、ムービー再生用コンポーネントの初期化
			AudioManager.Instance.Initialize();

			// レイヤーセット用のゲームオブジェクトを作成する
			LayerSetGameObject = gameObject.CreateChild("LayerSet");
			VramGameObject = gameObject.CreateChild("VRAM");
			ReuseObject = gameObject.CreateChild("ReuseObjects");
			// Kept inactive so that objects parked under it are not rendered or updated.
			ReuseObject.SetActive(false);

			CsLayerSet[] layerSets = FindObjectsOfType<CsLayerSet>();
			KeyManager<LayerSetManager, CsLayerSet>.Instance.Initialize(layerSets);
			// 定位置LayerSetを作成する
			CreateLayerSet();

			// ビデオプレイヤーの初期化
			VideoPlayerManager.Instance.Initialize();

			// FPS計算用オブジェクトを作成する
			FpsTimer = new FpsTimer();

			// MessageManagerを取得する
			MessageManager = MessageManager.Instance;

			// SoundManagerを取得する
			SoundManager = AudioManager.Instance;

			// SaveTimeの初期化
			SingletonClass<SaveTime>.Instance.Initialize();

			// プレーン制御の初期化
			SingletonClass<PlaneController>.Instance.Initialize();

			// グラフィック制御の初期化
			SingletonClass<GraphicController>.Instance.Initialize();

			// システムが使用するリソースの初期化(Scriptの読み込み)
			Resource = SystemResource.Instance;
			Resource.Initialize();

			// モーションファイルのリストの読み込み
            MotionTable.Instance.Initialize();

			// 開発用ツールの初期化
			InitializeDevelopTool();

			// Layerの初期化
			CreateLayer();

			// bootProcessがない場合はBootライクな処理を呼ぶ
            if (bootProcess == null)
            {
                // Without a boot process, the package-loaded setup runs immediately. Otherwise
                // only boot input is set up, and UpdateBootProcess finishes the rest.
                InitializeDalraDorPackageLoaded();
            }
            else
            {
                bootProcess.InitializeInput();
            }
        }

		/// <summary>
		/// Runs once packages are available: scripts first, then modules, then the CursorManager
		/// singleton. Creating the singleton reads cursor.xml and shows the default cursor.
		/// </summary>
		void InitializeDalraDorPackageLoaded()
		{
            // スクリプトの初期化
            InitializeScript();

			// プラグインのロード
			ModuleLoad();

			//カーソルを使ってもいいように
			CursorManager cursorManager = global::SingletonClass<CursorManager>.Instance;

			// 絵文字の初期化
			EmojiManager.Instance.Initialize();

			SoundManager.LoadLoopPointTable();

			SingletonClass<GlobalData>.Instance.emoteManager = new EmoteManager();
		}

		void DebugQuit( DevelopEventArgs e )
		{
			if ( SystemData.IsQuit ) { return; }

			Application.Quit();
		}

		/// <summary>
		/// Creates each default layer set that the scene did not supply. The 2D, novel and Fes sets
		/// use the 2D offset, the 3D set uses the 3D offset, and the UI set gets no offset.
		/// </summary>
		void CreateLayerSet()
		{
			LayerSetManager layerSetManager = KeyManager<LayerSetManager, CsLayerSet>.Instance;
			if ( layerSetManager.DefaultVisual2DLayerSet == null )
			{
				// 2D用プレーンを定位置にして作成する
				Visual2DLayerSet layerSet = gameObject.CreateChild("VisualLayerSet2D").AddComponent<Visual2DLayerSet>();
				layerSet.SetOffsetWorldPosition( SystemData.PositionOffset2D );
				
				layerSetManager.SetDefaultLayerSet(layerSet, true);
			}
			
			if ( layerSetManager.DefaultVisual3DLayerSet == null )
			{
				// 3D用プレーンを定位置にして作成する
				Visual3DLayerSet layerSet = gameObject.CreateChild("VisualLayerSet3D").AddComponent<Visual3DLayerSet>();
				layerSet.SetOffsetWorldPosition( SystemData.PositionOffset3D );
				layerSetManager.SetDefaultLayerSet(layerSet, true);
			}
			
			if ( layerSetManager.DefaultNovelLayerSet == null )
			{
				// ノベル用プレーンを定位置にして作成する
				NovelLayerSet layerSet = gameObject.CreateChild("NovelLayerSet").AddComponent<NovelLayerSet>();
				layerSet.SetOffsetWorldPosition( SystemData.PositionOffset2D );
				layerSetManager.SetDefaultLayerSet(layerSet, true);
			}
			
			if ( layerSetManager.DefaultUILayerSet == null )
			{
				// UI用プレーンを定位置にして作成する
				UILayerSet layerSet = gameObject.CreateChild("UILayerSet").AddComponent<UILayerSet>();
				layerSetManager.SetDefaultLayerSet(layerSet, true);
			}

			if (layerSetManager.DefaultFesLayerSet == null)
			{
				// Fes用プレーンを定位置にして作成する
				FesLayerSet layerSet = gameObject.CreateChild("FesLayerSet2D").AddComponent<FesLayerSet>();
				layerSet.SetOffsetWorldPosition(SystemData.PositionOffset2D);
				layerSetManager.SetDefaultLayerSet(layerSet, true);

			}
		}

		// プレーンを作成する
		void CreateLayer()
		{
			if ( SystemData == null  || KeyManager<LayerSetManager, CsLayerSet>.Instance == null )
			{
				return;
			}
		}

		public void CheckChangeScene()
		{
			if (SelectedLabel != null)
			{
				Develop.CallEventSelectScene(SelectedLabel);
				SelectedLabel = null;
			}
		}

		/// <summary>
		/// Only the last label selected before the next Update's end is applied.
		/// </summary>
		public void SelectScene(LabelInfo label)
		{
			SelectedLabel = label;
		}
		
		public void SetSceneName(string sceneName,ScriptTask task = null)
		{
			DevelopManager.Instance.DebugInfo?.SetScriptScene(sceneName,task);
		}
		
		bool CheckInstall()
		{
			return InstallCode.CheckGenuineInstall("DalraDorGenuineKey");
		}

		// ファイルシステムの初期化
		void InitializeFileSystem()
		{
			var installPath = GetCurrentDataPath();
			
			// パッケージファイルを開く
			SingletonClass<PackageManager>.Instance.OpenPackages("", GetCurrentDataPath(), PackagePassword);
			
			// ディレクトリ階層リストの読み込み
			SingletonClass<FileManager>.Instance.ReadInfoTable("config/folder.json");
			
			File.File.RegistExpansionTextureLoader(new File.File.ExpansionTextureLoader(LoaderWebP.Loader));
		}

		// スクリプトの初期化
		void InitializeScript()
		{
			SingletonClass<ScriptModelManager>.Instance.Initialize();
			new ScriptSetup();
		}

		// プラグインのロード
		void ModuleLoad()
		{
			moduleManager.Setup();
		}

		// ゲームオブジェクトを検索する
		void FindGameObjects()
		{
			// Looks up objects named "Camera2D" and "Camera3D". A missing camera is stored as null
			// under its key.
			string[] cameraTypes = new string[] { "2D", "3D" };
			foreach (var cameraType in cameraTypes)
			{
				Camera camera = GameObject.Find("Camera" + cameraType)?.GetComponent<Camera>();
				Cameras[cameraType] = camera;
			}


			if (Cameras == null)
			{
				return;
			}
		}

		void CopyResourcePackage()
		{
			string dataPath = GetCurrentDataPath();

			{
				string[] FileNames = new string[] { "config.dat" };
				foreach (var FileName in FileNames)
				{
					// Files not found in Resources are skipped. Found ones are written to the data
					// folder under the same name.
					TextAsset asset = global::UnityEngine.Resources.Load<TextAsset>(FileName);
					if (asset == null)
						continue;
					
					string path = Path.Combine(dataPath, FileName);

					new BinaryFile(path).Save(asset.bytes);
				}
			}
		}

		// デバッグ用ツールの初期化
		void InitializeDevelopTool()
		{
			// Subscribes to the static debug events for quitting and scene selection.
			// EventSelectScene resets the novel layer set to hide the name and message.
			Develop = new DevelopBase();

			// イベントの登録
			DevelopBase.EventQuitSystem += new DevelopBase.DevelopEventHandler(DebugQuit);
			DevelopBase.EventSelectScene += new DevelopBase.DevelopEventHandler(EventSelectScene);

			DevelopManager.Instance.Initialize(Develop);
		}

		void EventSelectScene(DevelopEventArgs e)
		{
			// 名前とメッセージを非表示状態にする
			LayerSetManager.Instance.DefaultNovelLayerSet.Reset();
		}
	}
}
