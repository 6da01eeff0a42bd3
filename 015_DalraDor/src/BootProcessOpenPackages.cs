/*
 * A boot step that opens the game's packages while it plays a logo sequence. Initialize opens the
 * boot and config packages synchronously, queues the rest, reads the folder table and the logo
 * script, and loads the boot image set. Each Update then starts at most one asynchronous open from
 * the queue and advances the logo script, which holds "command parameter" lines (cg, fadein,
 * fadeout, wait) run against a frame countdown. The Skip input can end a wait early. The step ends
 * only once the queue has drained and the script has run out.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using DalraDor.Input;
using DalraDor.File;

namespace DalraDor
{
    // 起動処理(パッケージ展開)
    public class BootProcessOpenPackages : BootProcess
    {
        /// <summary>
        /// Both the package queue and the logo script must be finished.
        /// </summary>
        public override bool IsEnd { get { return	IsEndOpenPackage && IsEndLogoProcess; } }

        public override void Dispose()
		{
			ClearImage();
			layerInput?.Dispose();
			layerInput = null;
		}
        
        public override void Initialize()
		{
			string	gamePath = DalraDor.Instance.GetCurrentDataPath();
			string	password = "<package-password>";
			// configファイルだけの暗号ファイルを最初に開く
			InitializePackage("", gamePath, password);
        }
        
        public override void InitializeInput()
		{
			//初期ボタンを割り当てる(0 : Skip)
			layerInput = new LayerInput(InputLayerType.System, 0);
			layerInput.Assign((int)InputButtonCode.Skip, SkipButtons);
		}
		
        public override void Start()
        {
        }

        public override void Update()
        {
			//起動処理が終わっている?
			if (IsEnd == true)
			{
				return;
			}

			//パッケージオープン処理
			UpdatePackageProcess();

			//ロゴ処理
			UpdateLogoProcess();
        }

		//----------------------------------------------------
		//	パッケージオープン処理
		//	非同期でパッケージを開き終わるまで終了しない
		//----------------------------------------------------
		private void UpdatePackageProcess()
		{
			//終了している
			if (IsEndOpenPackage == true)
			{
				return;
			}

			//パッケージを開いている途中
			if (IsLoadingPackage == true)
			{
				// Packages open one at a time; the callback clears this flag.
				return;
			}

			//終了しているか?
			if (packageQueue.Count == 0)
			{
				// Once the queue is empty, the packages are sorted and the folder table is read
				// again, now with every package open.
				IsEndOpenPackage = true;

				//文字コード順に並び替える
				packageManager.SortPackages();

				//ロードが終わったら、フォルダ一覧をロードする(フォルダ一覧データは開始時点で必須)
				SingletonClass<FileManager>.Instance.ReadInfoTable("config/folder.json");
				return;
			}
			// Set before starting so that later Updates wait; the callback clears it whatever its
			// bool result.
			IsLoadingPackage = true;
			string	file = packageQueue.Dequeue();
			OpenPackage(file, (bool uniTask) =>
			{
				IsLoadingPackage = false;
			});
		}

		//外部からパッケージファイルを開くの呼び出す
		//folder == ""でなければ basePath + "folder/"フォルダ以下の"*.irsysPack"  basePath + "plugin/folder/"フォルダ以下の"*.dll"
		//folder == ""ならば basePath + "*.irsysPack"  basePath + "plugin/"フォルダ以下の"*.dll"
		//文字コード順で開く
		public void InitializePackage(string folder, string basePath, string password)
		{
			// Only the first call does anything.
			if (packageManager != null)
			{
				return;
			}
			packageManager = SingletonClass<PackageManager>.Instance;
			packagePassword = password;
			foreach (string packageFile in packageManager.GetPackages(folder, basePath ,password))
			{
				// Boot and config packages open now so the folder table, script and images can be
				// read; the rest are queued in listing order.
				if (IsInitialPackage(packageFile))
				{
					OpenPackage(packageFile);
				}
				else
				{
					packageQueue.Enqueue(packageFile);
				}
			}
			//ここで文字コード順に並び替える
			packageManager.SortPackages();

			//ロードが終わったら、フォルダ一覧をロードする(フォルダ一覧データは開始時点で必須)
			SingletonClass<FileManager>.Instance.ReadInfoTable("config/folder.json");

			//ロゴ用スクリプトを開く
			string	script = new FileTag("CONFIG", "").ReadFile(BootScriptPath);
			// If the script file cannot be read, the built-in BootScript list is kept.
			if (script != null)
			{
				List<string> strings = new List<string>();
				using (StringReader reader = new StringReader(script))
				{
					while (true)
					{
						// Blank lines are kept here and skipped when the script runs.
						string	data = reader.ReadLine();
						if (data == null)
						{
							break;
						}
						strings.Add(data);
					}
				}
				BootScript = strings.ToArray();
			}

			//ブート画像関係を生成する
			InitializeImages();
		}


        //----------------------------------------------------
        //configファイル、ブートファイルだけ入っているかどうか
        //----------------------------------------------------
        private bool IsInitialPackage(string file)
		{
			// Strips any directory and lowercases the name; it matches names starting with boot,
			// or a name equal to config.
			int	index = file.LastIndexOf('/');
			if (index >= 0)
			{
				file = file.Substring(index + 1);
			}
			file = file.ToLower();

			//boot から始まる
			if (file.StartsWith("boot"))
			{
				return	true;
			}

			//config.irsysPackのみ
			if (file == "config")
			{
				return	true;
			}

			return	false;
		}

		//----------------------------------------------------
		//	アーカイブファイルを同期で開く
		//----------------------------------------------------
		private void OpenPackage(string file)
		{
			packageManager.OpenPackage(file, "", false, packagePassword);
		}

		//----------------------------------------------------
		//	アーカイブファイルを非同期で開く
		//----------------------------------------------------
		private void OpenPackage(string file, Action<bool> callback)
		{
			packageManager.OpenPackageCallback(callback,file, "", false, packagePassword);
		}

		//----------------------------------------------------
		//	ロゴ起動処理
		//	ブート用画CGを用意した領域で表示
		//	スキップ操作が可能
		//	ロゴ終了時にタイトルへ移行
		//----------------------------------------------------
		private void UpdateLogoProcess()
		{
			if (IsEndLogoProcess == true)
			{
				return;
			}

			//フェード処理
			FadeProcess();

			//スキップ可能か
			if (IsEnableSkip == true && layerInput[(int)InputButtonCode.Skip].Down() == true)
			{
				// Zeroing the wait lets the decrement below end it on this Update.
				currentWaitTime = 0;
			}

			//待ち時間中
			if (--currentWaitTime > 0)
			{
				// Countdown: a value of 120 set during one Update lets the command on the 120th
				// following Update go ahead.
				return;
			}

			//フェード終了処理
			FadeEnd();

			//終了か
			if (currentScriptLine >= BootScript.Length)
			{
				IsEndLogoProcess = true;
				return;
			}

			//画像処理チェック
			if (BootPlane == null)
			{
				//ブート画像を表示するプレーンがない
				CreateLogoPlane();
				// The plane is created on the first pass, and commands start on the next Update.
				return;
			}

			//コマンド解釈
			string	inputCommand = null;
			// Skips blank lines; every command is lowercased, parameters included.
			while (currentScriptLine < BootScript.Length)
			{
				//次のコマンドを取得
				inputCommand = BootScript[currentScriptLine++].ToLower();
				//コマンドが設定されてないならスキップ
				if (string.IsNullOrWhiteSpace(inputCommand) == false)
				{
					break;
				}
			}
			if (string.IsNullOrWhiteSpace(inputCommand))
			{
				// Only blank lines were left, so nothing runs.
				return;
			}

			//スペースで分ける
			string[]	commandDatas = inputCommand.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
			//コマンド+パラメータがなければ失敗
			if (commandDatas.Length < 2)
			{
				// Single-word lines are used up and ignored.
				return;
			}

			//[0]がコマンド, [1]がパラメータになる
			string	command = commandDatas[0];
			string	param = commandDatas[1];

			//ここからコマンドを解釈する

			//コマンドを実行するときに待てる状態かを判定する
			IsEnableSkip = false;
			if (command == "cg")
			{
				//cg(bg)読み込み、パラメータにはファイル名を指定
				CommandCG(param);
			}
			else if (command == "fadein")
			{
				//フェードイン、パラメータに時間を指定
				CommandFadeIn(param);
			}
			else if (command == "fadeout")
			{
				//フェードアウト、パラメータに時間を指定
				CommandFadeOut(param);
			}
			else if (command == "wait")
			{
				//指定したフレーム分待つ
				//①マウスでクリック、ボタンを押すとスキップ可能
				//②キーでクリック、ボタンでもスキップ可能
				CommandWait(param);
			}
		}


		//----------------------------------------------------
		//	cg(bg)読み込み
		//----------------------------------------------------
		private void CommandCG(string file)
		{
			//指定した画像を読み込んで表示する
			BootPlane.SetStatusDisplay(false);
			// Hidden until a later fadein shows it; the lowercased name is looked up in the
			// current image set.
			SetImage(file);
		}

		//----------------------------------------------------
		//	フェードイン
		//不透明度が1～255になるまで
		//	ピッ　と切り替わるのではなくじわっとフェードする
		//----------------------------------------------------
		private void CommandFadeIn(string param)
		{
			int	time = GetTime(param);

			//フェード処理の設定
			FadeSpeed = 256.0f / time;
			IsFade = true;
			BootPlane.SetStatusDisplay(true);
		}

		//----------------------------------------------------
		//	フェードアウト
		//不透明度が255～1になるまで
		//ピッ　と切り替わるのではなくじわっとフェードする
		//	黒色(ロゴがなく真っ暗になる)
		//	真っ暗になるとバックバッファの色が表示される
		//----------------------------------------------------
		private void CommandFadeOut(string param)
		{
			int	time = GetTime(param);

			//フェード処理の設定
			FadeSpeed = -(256.0f / time);
			IsFade = true;
		}

		//----------------------------------------------------
		//	ウェイト
		//指定した時間(フレーム)だけ待つ
		//----------------------------------------------------
		private void CommandWait(string param)
		{
			int	time = GetTime(param);
			// GetTime has already set the countdown; this only enables skipping.
			IsEnableSkip = true;
		}

		//----------------------------------------------------
		//	ロゴ起動処理用のウェイト時間獲得処理
		//----------------------------------------------------
		private int GetTime(string param)
		{
			int	time = 0;
			// A non-numeric value becomes 1, and anything below 1 is raised to 1, which also keeps
			// the fade divisions away from zero.
			if (int.TryParse(param, out time) == false)
			{
				time = 1;
			}

			time = Math.Max(1, time);
			// The countdown is set here, so fade commands also wait for their own duration.
			currentWaitTime = time;
			return	time;
		}

		//----------------------------------------------------
		//	ロゴ起動処理用のフェードイン/フェードアウト
		//----------------------------------------------------
		private void FadeProcess()
		{
			// FadeSpeed is not reset when a limit is reached, so later calls keep clamping and
			// reapplying the same color.
			if (FadeSpeed == 0.0f)
			{
				return;
			}

			FadeLevel += FadeSpeed;

			// The level is floored, then clamped to 0 to 255 below.
			int	level = (int)Mathf.Floor(FadeLevel);

			if (level <= 0)
			{
				IsFade = false;
				FadeLevel = 0;
				level = 0;
			}
			if (level >= 255)
			{
				IsFade = false;
				FadeLevel = 255;
				level = 255;
			}
			
			// Only the alpha changes; the tint stays white.
			Color32	color = new Color32(255, 255, 255, (byte)level);
			BootPlane.SetStatusColor(color);
		}

		//----------------------------------------------------
		//	フェード終了処理
		//----------------------------------------------------
		private void FadeEnd()
		{
			if (IsFade == false)
			{
				return;
			}

			// ±255 pushes the next step to the limit from any level, and FadeSpeed stays at that
			// value afterwards.
			FadeSpeed = FadeSpeed < 0.0f ? -255 : 255;
			FadeProcess();
		}
		
		//----------------------------------------------------
		//	イメージ初期化
		//----------------------------------------------------
		private void InitializeImages()
		{
			// The single image set from which cg commands pick images by name.
			LoadImage("boot_images");
		}
		
		//----------------------------------------------------
		//	イメージクリア
		//----------------------------------------------------
		private void ClearImage()
		{
			BootPlane?.Dispose();
			BootPlane = null;

			// Every loaded image set is disposed along with the plane.
			foreach (var pair in AtxImages)
			{
				pair.Value.Dispose();
			}
			AtxImages.Clear();
		}
		
		//----------------------------------------------------
		//	イメージロード
		//----------------------------------------------------
		private void LoadImage(string filename)
		{
			// Keys are lowercase; a set already loaded is skipped, and CurrentAtxImage names the
			// last set that loaded.
			filename = filename.ToLower();

			if (AtxImages.ContainsKey(filename) == true)
			{
				return;
			}

			AtxImage image = SingletonClass<FileManager>.Instance.ReadAtxImage("IMAGE", filename, false);
			if (image != null)
			{
				AtxImages[filename] = image;
				CurrentAtxImage = filename;
			}
		}
		
		//----------------------------------------------------
		//	ロゴ表示用のプレーンを生成する
		//----------------------------------------------------
		private void CreateLogoPlane()
		{
			CsImagePlane	csImagePlane = new CsImagePlane();
			Visual2DLayerSet	visual2DLayerSet = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet;
			csImagePlane.SetParentLayer(visual2DLayerSet.RootLayer);
			// The plane starts as transparent black and hidden, until cg and fadein are used.
			csImagePlane.SetStatusColor(new Color32(0, 0, 0, 0));
			csImagePlane.SetStatusDisplay(false);
			BootPlane = csImagePlane;
		}

		//----------------------------------------------------
		//	ロゴ表示用の画像をセットする
		//----------------------------------------------------
		private void SetImage(string imageName, int id = 0)
		{
			// If no image set is loaded, the request is ignored.
			if (AtxImages.TryGetValue(CurrentAtxImage, out AtxImage image) == false)
			{
				return;
			}

			BootPlane.ReadFile(image, imageName, id);
		}
		
		//****************************************************
		// メンバー変数
		//****************************************************

        enum InputButtonCode
        {
            Skip,
        }
		/// <summary>
		/// Left mouse button, gamepad south button, Space and Enter all act as Skip.
		/// </summary>
		object[] SkipButtons =
		{
			InputMouseButton.Left,
			InputGamepadButton.South,
			Key.Space,
			Key.Enter,
		};

		/// <summary>
		/// Packages waiting for an asynchronous open, in listing order.
		/// </summary>
		Queue<string>			packageQueue = new Queue<string>();
		bool					IsEndOpenPackage;				//パッケージ読み込み終了フラグ
		bool					IsEndLogoProcess;				//ロゴ起動処理終了フラグ
		bool					IsLoadingPackage;				//パッケージ読み込み中...

		/// <summary>
		/// Read through the CONFIG file tag; it replaces the built-in script when found.
		/// </summary>
		string					BootScriptPath = "BootScript.txt";

		//----------------------------------------------------
		//ロゴ起動処理用スクリプト

		//fadein         : フェードイン、不透明度が1～255になるまで
		//                 ピッ　と切り替わるのではなくじわっとフェードする
		//fadeout        : フェードアウト、不透明度が255～1になるまで
		//                 ピッ　と切り替わるのではなくじわっとフェードする
		//                 黒色(ロゴがなく真っ暗になる)
		//                 真っ暗になるとバックバッファの色が表示される
		//cg             : 指定した画像を読み込んで表示する
		//wait           : 指定したフレーム分待つ
		//----------------------------------------------------
		string[]		BootScript =
		{
			"cg logo",
			"fadein 30",
			"wait 120",
			"fadeout 30",
			"cg warning",
			"fadein 30",
			"wait 120",
			"fadeout 30",
			"cg trial",
			"fadein 30",
			"wait 120",
			"fadeout 30",
		};

		//ロゴ起動処理用のウェイト
		int			currentWaitTime;

		//現在処理しているスクリプト
		int			currentScriptLine;

		//スキップ可能か
		bool		IsEnableSkip;

		//フェード処理中か
		bool		IsFade;

		//フェード処理用の変数
		float		FadeLevel;

		//0.0f : フェード処理しない
		//正の値 : フェードイン速度
		//負の値 : フェードアウト速度
		float		FadeSpeed;

		//描画領域
		CsImagePlane		BootPlane;

		//アーカイブファイル管理
		PackageManager	packageManager = null;
		private string	packagePassword = null;

		//atx
		private Dictionary<string, AtxImage>	AtxImages = new Dictionary<string, AtxImage>();
		/// <summary>
		/// Key in AtxImages of the set that SetImage reads from.
		/// </summary>
		string									CurrentAtxImage;
		
		//入力
		LayerInput								layerInput;
	}
}
