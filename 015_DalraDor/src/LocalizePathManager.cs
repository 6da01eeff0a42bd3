/*
 * Holds one path-replacement table per language, which Setup reads from files named "path_" plus
 * each language's text. Resource file names are converted through the current language's table.
 * SetLanguage switches tables, works out which paths differ between the old and new tables, and
 * reports them to ChangeLanguage subscribers and to the caller. With no current table, paths pass
 * through unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DalraDor.Localize;

namespace DalraDor
{
	public class ChangeLanguageEventArgs : EventArgs
	{
		/// <summary>
		/// 新しいタイプ
		/// </summary>
		public Localize.LanguageType Language { get; set; }
		/// <summary>
		/// 古いタイプ
		/// </summary>
		public Localize.LanguageType OldLanguage { get; set; }
		/// <summary>
		/// 新しいパス配列
		/// </summary>
		public string[] Paths { get; set; }
	}

	/// <summary>
	/// ローカライズパス管理クラス
	/// </summary>
	public class LocalizePathManager : SingletonClass<LocalizePathManager>
	{
		/// <summary>
		/// リソースのタイプ
		/// </summary>
		public Localize.LanguageType Language { get; private set; }

		/// <summary>
		/// リソースのタイプ変更が起こった際に呼ばれる処理
		/// </summary>
		public EventHandler<ChangeLanguageEventArgs> ChangeLanguage;

		protected override void _Initialize()
		{
		}

		/// <summary>
		/// 言語を指定の種類に変更する
		/// </summary>
		/// <param name="language"></param>
		/// <returns>変更後のパスとなるリストを返す</returns>
		public string[] SetLanguage(Localize.LanguageType language)
		{
			// Choosing the current language again changes nothing and reports no paths.
			if (Language == language) return new string[0];

			// A language without a loaded table gives null here, and the difference then covers
			// every path of the other table.
			LocalizePaths.TryGetValue(Language, out Localize.LocalizePath old);
			LocalizePaths.TryGetValue(language, out Localize.LocalizePath current);
			string[] paths = GetDifferencePaths(current, old).ToArray();

			// The args are built before Language changes, so OldLanguage holds the previous value.
			// The event fires after the update, so handlers already see the new table.
			var e = new ChangeLanguageEventArgs() {
				Language = language,
				OldLanguage = Language,
				Paths =paths
			};

			Language = language;
			CurrentLocalizePath = current;

			ChangeLanguage?.Invoke(this, e);
			return paths;
		}

		/// <summary>
		/// 引数で指定されたパスをローカライズ用の物へ変換して返す
		/// </summary>
		/// <param name="path">元になるパス名</param>
		/// <returns>変換後のパス名</returns>
		public string ConvertPath(string path)
		{
			if (null == CurrentLocalizePath) return path;

			return CurrentLocalizePath.ConvertPath(path);
		}

		/// <summary>
		/// 初期化用 ファイルなどから置き換えリストを読み込む
		/// </summary>
		public void Setup()
		{
			// All tables are read through this tag, so it must be set before ParseFile runs.
			fileTag = new File.FileTag("LOCALIZE", ".e.");
			foreach (Localize.LanguageType val in Enum.GetValues(typeof(Localize.LanguageType)))
			{
				// Envea gets no table of its own.
				if (val == Localize.LanguageType.Envea) continue;

				var file = "path_" + val.ToText();
				var paths = ParseFile(val, file);
				// A file that is missing, empty or fails to parse leaves its language without a
				// table.
				if (null != paths)
				{
					LocalizePaths[val] = paths;
				}
			}
		}

		/// <summary>
		/// 指定の言語で初期化する
		/// </summary>
		/// <param name="language"></param>
		void InitializeLanguage(Localize.LanguageType language)
		{
			// A language without a table is ignored, and the current one stays.
			if (!LocalizePaths.TryGetValue(language, out Localize.LocalizePath localizePath)) return;

			Language = language;
			CurrentLocalizePath = localizePath;
		}

		/// <summary>
		/// 対象名をローカライズパスにあったものに変換する
		/// </summary>
		/// <param name="src">変換対象</param>
		/// <returns>変換できたもの</returns>
		public string ConvertFileName(string src)
		{
			string path;
			// For comma-separated input, only the first field is converted, first by the
			// configured language and then by the path table. For example, "a,b" becomes the
			// converted "a" followed by ",b".
			if (src.Contains(','))
			{
				var words = src.Split(',');
				var pathname = Config.ConfigData.Instance.Language.Convert(words[0]);
				pathname = ConvertPath(pathname);
				words[0] = pathname;

				path = string.Join(',', words);
			}
			else
			{
				path = Config.ConfigData.Instance.Language.Convert(src);
				path = ConvertPath(path);
			}

			return path;
		}

		private IEnumerable<string> GetDifferencePaths(Localize.LocalizePath newPaths, Localize.LocalizePath oldPaths)
		{
			// Both null yields no paths; SetLanguage calls this whenever the two languages differ.
			if (null == oldPaths && null == newPaths) return Enumerable.Empty<string>();
			if (null == oldPaths) return newPaths.ConvertPaths.Keys;
			if (null == newPaths) return oldPaths.ConvertPaths.Keys;

			return newPaths.GetDifferencePaths(oldPaths);
		}

		private Localize.LocalizePath ParseFile(Localize.LanguageType language, string path)
		{
			string result = fileTag.ReadFile(path);
			if (string.IsNullOrEmpty(result)) return null;

			var paths = new Localize.LocalizePath(language);
			if (paths.SetupFromFile(result)) return paths;

			// On a parse failure, each error message is logged under the file name before null is
			// returned.
			var errors = paths.ErrorMessage.Errors;
			var log = new System.Text.StringBuilder();
			log.AppendLine(path + " ファイルの定義内容にエラーがあります");
			foreach (string message in errors)
			{
				log.AppendLine(message);
			}
			DalraDor.Log(log.ToString());
			return null;
		}

		private Dictionary<Localize.LanguageType, Localize.LocalizePath> LocalizePaths = new Dictionary<Localize.LanguageType, Localize.LocalizePath>();
		private Localize.LocalizePath CurrentLocalizePath;

		private File.FileTag fileTag;
	}
}
