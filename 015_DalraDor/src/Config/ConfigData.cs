/*
 * Builds the game's configuration once at startup and writes the player-editable part back on
 * request. Initialize reads packaged JSON under config/ through PackageManager for fixed data. It
 * then opens the system-setting save store for reading. For graphics, text and effects, it pairs a
 * packaged default object with the player's saved copy, falling back to a fresh object reset from
 * that default. Save reverses this second half, serializing the same sections under the same file
 * names into the store opened for writing. The save folder path is expanded from %...% macros,
 * some of which read GameInformation.
 */
using System;
using UnityEngine;
using DalraDor.Config;
using DalraDor.Save;
using DalraDor.File;
using DalraDor.Controller;

namespace DalraDor.Config
{
	/// <summary>
	/// 設定データ
	/// </summary>
	public class ConfigData : SingletonClass<ConfigData>
	{
		/// <summary>
		/// システム基礎データ
		/// </summary>
		public GameInformation GameInformation;

		/// <summary>
		/// システム拡張設定データ
		/// </summary>
		public SystemSetting SystemSetting;

		/// <summary>
		/// サウンドアニメーションデータ
		/// </summary>
		public SoundAnimation SoundAnimation;

		/// <summary>
		/// ゲーム設定データ
		/// </summary>
		public GameSetting GameSetting;

		/// <summary>
		/// 言語設定
		/// </summary>
		public Language Language;

		/// <summary>
		/// グラフィック設定
		/// </summary>
		public GraphicConfig Graphic;

		/// <summary>
		/// サウンド設定
		/// </summary>
		public SoundConfig Sound;

		/// <summary>
		/// テキスト設定
		/// </summary>
		public TextConfig Text;

		/// <summary>
		/// 演出設定
		/// </summary>
		public EffectConfig Effect;

		/// <summary>
		/// 規定値
		/// </summary>
		public GraphicConfig DefaultGraphic;
		/// <summary>
		/// Like DefaultGraphic, these hold the packaged values, and the live Text and Effect
		/// objects are linked to them through SetDefault so that their Reset has a source.
		/// </summary>
		public TextConfig DefaultText;
		public EffectConfig DefaultEffect;

		/// <summary>
		/// セーブデータを格納するフォルダ
		/// </summary>
		public string SaveFolder{ get; private set; }

		/// <summary>
		/// セーブ情報設定
		/// </summary>
		public SaveConfig SaveInfo;

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// Order matters here. InitializeSave expands macros that read GameInformation, and
			// InitializeGraphic below divides by SystemSetting's screen size, so both of those
			// must be loaded before them.
			InitializeGemeInformation();

			InitializeSystemSetting();

			InitializeGameSetting();

			InitializeSoundAnimation();

			InitializeSave();

			InitializeLanguageSetting();

			// One read session serves all five per-user sections and is disposed when the block
			// ends, so every method that reads the store must be called inside it.
			using (var io = SaveIO.Create(SaveIO.GetSystemSettingName(), SaveIO.AccessMode.Read))
			{
				InitializeGraphic(io);

				InitializeText(io);

				InitializeEffect(io);

				InitializeSound(io);

				InitializeLanguages(io);
			}
		}

		/// <summary>
		/// システム初期データ
		/// </summary>
		private void InitializeGemeInformation()
		{
			// A missing file or a null read leaves GameInformation as it was, and the fallback
			// below then ensures a non-null object with the class's built-in values.
			using (var file = PackageManager.Instance.SearchFile("config/GameInfo.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.GameInformation = JsonUtility.FromJson<GameInformation>(json);
					}
				}
			}
			//フェールセーフ
			if (this.GameInformation == null)
			{
				this.GameInformation = new GameInformation();
			}
		}

		private void InitializeSystemSetting()
		{
			// Same pattern as game information: the packaged JSON if present, otherwise a
			// default-constructed SystemSetting, whose screen size the graphics clamp later
			// divides by.
			using (var file = PackageManager.Instance.SearchFile("config/SystemSetting.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.SystemSetting = JsonUtility.FromJson<SystemSetting>(json);
					}
				}
			}
			//フェールセーフ
			if (this.SystemSetting == null)
			{
				this.SystemSetting = new SystemSetting();
			}
		}

		/// <summary>
		/// グラフィック初期設定と、拡張設定
		/// </summary>
		private void InitializeGraphic(SaveIO saveIO)
		{
			// Two layers are involved: the packaged file supplies DefaultGraphic, and the save
			// store's GraphicConfig.json supplies the player's Graphic.
			using (var file = PackageManager.Instance.SearchFile("config/GraphicConfig.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.DefaultGraphic = JsonUtility.FromJson<GraphicConfig>(json);
					}
				}
			}
			if (this.DefaultGraphic == null)
			{
				this.DefaultGraphic = new GraphicConfig();
			}

			var filename = "GraphicConfig.json";
			if (saveIO.IsExist(filename))
			{
				var json = saveIO.ReadString(filename);
				this.Graphic = JsonUtility.FromJson<GraphicConfig>(json);
			}
			// With no saved copy, the new object is linked to the defaults and Reset copies the
			// default window size into it. A loaded copy is only linked, so its saved values
			// survive until something calls Reset.
			if (this.Graphic == null)
			{
				this.Graphic = new GraphicConfig();

				this.Graphic.SetDefault(this.DefaultGraphic);
				this.Graphic.Reset();
			}
			else
			{
				this.Graphic.SetDefault(this.DefaultGraphic);
			}

			//無理な値なら補正する
			if (Screen.currentResolution.width < this.Graphic.WindowWidth ||
				Screen.currentResolution.height < this.Graphic.WindowHeight)
			{
				var scrAspect = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;

				var gfAspectX = (float)this.SystemSetting.ScreenWidth / (float)(this.SystemSetting.ScreenHeight);

				if (scrAspect > gfAspectX)
				{
					//height最大
					this.Graphic.WindowHeight = Screen.currentResolution.height;
					//widthを出す
					this.Graphic.WindowWidth = (int)((Screen.currentResolution.height * gfAspectX) + 0.5f);
				}
				else
				{
					//width最大
					this.Graphic.WindowWidth = Screen.currentResolution.width;
					//heightを出す
					this.Graphic.WindowHeight = (int)((Screen.currentResolution.width / gfAspectX) + 0.5f);
				}

				// WindowSize is not serialized, so it has to be kept in step by hand after the
				// width and height change.
				this.Graphic.WindowSize.x = this.Graphic.WindowWidth;
				this.Graphic.WindowSize.y = this.Graphic.WindowHeight;

			}
		}

		/// <summary>
		/// テキスト初期設定
		/// </summary>
		private void InitializeText(SaveIO saveIO)
		{
			using (var file = PackageManager.Instance.SearchFile("config/TextConfig.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.DefaultText = JsonUtility.FromJson<TextConfig>(json);
					}
				}
			}
			if (this.DefaultText == null)
			{
				this.DefaultText = new TextConfig();
			}

			var filename = "TextConfig.json";
			if (saveIO.IsExist(filename))
			{
				var json = saveIO.ReadString(filename);
				this.Text = JsonUtility.FromJson<TextConfig>(json);
			}
			// Same default-then-saved layering as graphics, without any resolution clamping.
			if (this.Text == null)
			{
				this.Text = new TextConfig();
				this.Text.SetDefault(this.DefaultText);
				this.Text.Reset();
			}
			else
			{
				this.Text.SetDefault(this.DefaultText);
			}
		}

		/// <summary>
		/// 演出初期設定
		/// </summary>
		private void InitializeEffect(SaveIO saveIO)
		{
			using (var file = PackageManager.Instance.SearchFile("config/EffectConfig.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.DefaultEffect = JsonUtility.FromJson<EffectConfig>(json);
					}
				}
			}
			if (this.DefaultEffect == null)
			{
				this.DefaultEffect = new EffectConfig();
			}

			var filename = "EffectConfig.json";
			if (saveIO.IsExist(filename))
			{
				var json = saveIO.ReadString(filename);
				this.Effect = JsonUtility.FromJson<EffectConfig>(json);
			}
			if (this.Effect == null)
			{
				this.Effect = new EffectConfig();
				this.Effect.SetDefault(this.DefaultEffect);
				this.Effect.Reset();
			}
			else
			{
				this.Effect.SetDefault(this.DefaultEffect);
			}
		}

		/// <summary>
		/// サウンド初期設定
		/// </summary>
		private void InitializeSound(SaveIO saveIO)
		{
			// Sound loading is handed to the SoundConfig constructor, which receives the open read
			// store.
			this.Sound = new SoundConfig(saveIO);
		}

		/// <summary>
		/// サウンドアニメーション初期データ
		/// </summary>
		private void InitializeSoundAnimation()
		{
			// Unlike the loaders above there is no fallback, so SoundAnimation keeps its previous
			// value, null on first run, when the file is missing.
			using (var file = PackageManager.Instance.SearchFile("config/sndanm.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.SoundAnimation = JsonUtility.FromJson<SoundAnimation>(json);
					}
				}
			}
		}

		/// <summary>
		/// ゲーム設定初期データ
		/// </summary>
		private void InitializeGameSetting()
		{
			// As with sound animation there is no fallback, so GameSetting may stay null.
			using (var file = PackageManager.Instance.SearchFile("config/GameSetting.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.GameSetting = JsonUtility.FromJson<GameSetting>(json);
					}
				}
			}
		}

		/// <summary>
		/// セーブ情報設定
		/// </summary>
		private void InitializeSave()
		{
			using (var file = PackageManager.Instance.SearchFile("config/SaveConfig.json"))
			{
				if (file != null)
				{
					var json = file.ReadString();
					if (json != null)
					{
						this.SaveInfo = JsonUtility.FromJson<SaveConfig>(json);
					}
				}
			}

			// A missing or unreadable SaveConfig.json falls back to a new object on which
			// Default() is called before its SavePath is expanded.
			if (this.SaveInfo == null)
			{
				this.SaveInfo = new SaveConfig();
				this.SaveInfo.Default();
			}

			this.SaveFolder = this.ExpandPathMacro(this.SaveInfo.SavePath);
		}

		/// <summary>
		/// 言語初期設定
		/// </summary>
		private void InitializeLanguageSetting()
		{
			// Language is created only when absent, so a repeated Initialize reuses the existing
			// object and only reloads its setting file.
			if (this.Language == null)
			{
				this.Language = new Language();
			}

			this.Language.LoadLanguageSetting("config/Language.json");
		}

		/// <summary>
		/// 言語初期設定
		/// </summary>
		private void InitializeLanguages(SaveIO saveIO)
		{
			// This runs inside the read session, and the null check matches the one in Save.
			if (this.Language != null)
			{
				this.Language.LoadLanguageConfig(saveIO);
			}
		}


		/// <summary>
		/// コンフィグデータを保存
		/// </summary>
		public void Save()
		{
			// The live fullscreen state and, when the main camera carries an AspectCamera, its
			// window size are copied into Graphic first, so the file reflects the window as it is
			// now rather than as it was loaded.
			this.Graphic.FullScreen = Screen.fullScreen;

			var aspect = Camera.main.GetComponent<AspectCamera>();
			if(aspect != null)
			{
				var size = aspect.GetWindowSize();

				Graphic.WindowWidth = size.x;
				Graphic.WindowHeight = size.y;

				Graphic.WindowSize = size;
			}

			// Each section is written under the same name that Initialize reads, so the two lists
			// must stay paired.
			using (var io = global::DalraDor.Save.SaveIO.Create(SaveIO.GetSystemSettingName(), SaveIO.AccessMode.Write))
			{
				this.SaveGraphic(io);

				this.SaveText(io);

				this.SaveEffect(io);

				this.SaveSound(io);

				if(Language != null)
					Language.SaveLanguageConfig(io);
			}
		}

		private void SaveGraphic(SaveIO saveIO)
		{
			var json = JsonUtility.ToJson(this.Graphic);
			saveIO.WriteString("GraphicConfig.json", json);
		}

		private void SaveText(SaveIO saveIO)
		{
			var json = JsonUtility.ToJson(this.Text);
			saveIO.WriteString("TextConfig.json", json);
		}

		private void SaveEffect(SaveIO saveIO)
		{
			var json = JsonUtility.ToJson(this.Effect);
			saveIO.WriteString("EffectConfig.json", json);
		}

		private void SaveSound(SaveIO saveIO)
		{
			this.Sound.Save(saveIO);
		}

		/// <summary>
		/// 絶対パスに置き換えた文字列を返す
		/// </summary>
		public string ExpandPathMacro(string src)
		{
			// Replaces each %NAME% pair with GetPathMacro's value and copies the text between
			// pairs. Example: for "%APPDATA%/%Brand%/save", the first pair closes at index 8 and
			// its value is appended, with offset set to 9. Then "/" is copied, "%Brand%" at 10 to
			// 16 is expanded, and the tail "/save" is appended after the loop.
			if (src == null)
				return "";

			var len = src.Length;
			// st is the index of an opening '%' that is not yet closed, or -1 when none is open;
			// offset is where the text not yet copied into ret begins.
			var st = -1;
			var offset = 0;
			var ret = "";
			for (var index = 0; index < len; ++index)
			{
				if (src[index] == '%')
				{
					if (st == -1)
					{
						st = index;

						if (index != offset)
							ret += src.Substring(offset, index - offset);
					}
					else
					{
						var rp = src.Substring(st, index - st + 1);

						ret += this.GetPathMacro(rp);

						offset = index + 1;
						st = -1;
					}
				}
			}
			if (offset < len)
				ret += src.Substring(offset, len - offset);

			return ret;
		}

		/// <summary>
		/// 置き換え文字列を返す
		/// </summary>
		private string GetPathMacro(string macro)
		{
			// Unknown macros fall through and come back unchanged, percent signs included.
			var retPath = macro;
			switch (macro)
			{
				//引数なし
				case "%Brand%":
					retPath = GameInformation.Brand;
					break;
				case "%Title%":
					retPath = GameInformation.Title;
					break;
				case "%APP%":
					// These cut Unity's path at its last '/', giving its parent folder:
					// "C:/Game/Game_Data" becomes "C:/Game".
					retPath = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/'));
					break;
				case "%APPDATA%":
					retPath = Application.persistentDataPath.Substring(0, Application.persistentDataPath.LastIndexOf('/'));
					break;
				case "%APPLOCAL%":
					retPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
					break;
			}
			return retPath;
		}
	}



}
