/*
 * Loads one LanguageScene for each needed language of the current scene and keeps each language's
 * texts for the current step, which GetText reads. SetLanguages picks the languages, SetScene the
 * scene and SetStep the step. Each of them refreshes CurrentStepTexts, and scenes already loaded
 * under the same scene name are kept. Envea is never loaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using DalraDor.Localize;

namespace DalraDor
{
	/// <summary>
	/// ローカライズシーンマネージャー
	/// シーン単位でテキストを必要な言語で取得する
	/// </summary>
	public class LocalizeSceneManager : SingletonClass<LocalizeSceneManager>
	{
		/// <summary>
		/// 必要な言語のタイプ
		/// </summary>
		public LanguageType[] Languages { get; private set; } = new LanguageType[0];
		/// <summary>
		/// 開かれているシーン名
		/// </summary>
		public string CurrentSceneName { get; private set; } = "";
		/// <summary>
		/// 現在のステップ数
		/// </summary>
		public int CurrentStep { get; private set; }
		/// <summary>
		/// テキストのステップ配列
		/// </summary>
		public StepTexts[] CurrentStepTexts { get; private set; }

		private Dictionary<string, LanguageScene> LanguageScenes = new Dictionary<string, LanguageScene>();
		/// <summary>
		/// Keyed by the language's text, the same key LanguageScenes uses.
		/// </summary>
		private Dictionary<string, LanguageType> NeedLanguages = new Dictionary<string, LanguageType>();
		private LanguageFileScene fileLoader = new LanguageFileScene();

		protected override void _Initialize()
		{
			// Starts with no languages, so CurrentStepTexts stays empty until SetLanguages is
			// called.
			var languages = new List<LanguageType>();

			SetLanguages(languages.ToArray());
		}

		/// <summary>
		/// 必要なデータの言語タイプをセットする
		/// </summary>
		/// <param name="languages">言語タイプリスト</param>
		public void SetLanguages(params LanguageType[] languages)
		{
			NeedLanguages.Clear();
			foreach (var lang in languages)
			{
				if (lang == LanguageType.Envea) continue;

				var langText = lang.ToText();
				NeedLanguages[langText] = lang;
			}

			// Languages keeps any Envea entries, so CurrentStepTexts can have more slots than
			// there are loaded languages.
			Languages = languages.ToArray();
			CurrentStepTexts = new StepTexts[Languages.Length];

			LoadLanguageScenes();
			SetStep(CurrentStep);
		}

		/// <summary>
		/// 読み出すシーンの定義をセットする
		/// </summary>
		/// <param name="sceneName">ファイル名から取得できる文字列</param>
		public void SetScene(string sceneName)
		{
			CurrentStep = 0;

			// A blank name unloads every scene but leaves the step texts as they were.
			if (string.IsNullOrWhiteSpace(sceneName))
			{
				CurrentSceneName = "";
				LanguageScenes.Clear();
				return;
			}

			sceneName = NormalizeSceneName(sceneName);
			// Names are compared uppercased. Setting the same scene again keeps its loaded
			// languages, and only the missing ones are loaded.
			if (CurrentSceneName != sceneName)
				LanguageScenes.Clear();

			CurrentSceneName = sceneName;

			LoadLanguageScenes();
			// Step 0 takes its texts here, before NovelCommand sets the step of the scene's first label (s01.1).
			SetStep(CurrentStep);
		}

		/// <summary>
		/// テキスト取得のステップを変更する
		/// </summary>
		/// <param name="step">ステップ</param>
		/// <returns>取得に成功したらtrue</returns>
		public bool SetStep(int step)
		{
			CurrentStep = step;
			bool result = true;

			int index = 0;
			foreach (var language in Languages)
			{
				// Envea does not advance index, so the slots count only non-Envea languages. For
				// Envea then Japanese, Japanese fills slot 0 and slot 1 stays null.
				if (language == LanguageType.Envea) continue;

				if (!LanguageScenes.TryGetValue(language.ToText(), out LanguageScene scene)) {
					result = false;
					// A language whose scene is not loaded gets null and makes the result false,
					// while the other languages still update.
					CurrentStepTexts[index++] = null;
				}
				else
				{
					CurrentStepTexts[index++] = scene[step];
				}
			}

			return result;
		}

		/// <summary>
		/// 取得対象とする言語のインデックスを指定して、テキストを返す
		/// </summary>
		/// <param name="textIndex">使用済みのindexをスルーして指定する</param>
		/// <param name="langIndex">Languagesでのindexを指定する</param>
		/// <returns>文字列</returns>
		public string GetText(int textIndex, int langIndex = 0)
		{
			// The uint cast also puts negative indexes out of range, so they give null.
			var step = (uint)langIndex < CurrentStepTexts.Length ? CurrentStepTexts[langIndex] : null;
			if (null == step) return null;

			// textIndex 0 gives the name text, and n from 1 up gives Texts[n-1], so 1 gives
			// Texts[0]. An index past the end gives an empty string.
			if ((textIndex -= 1) < 0) return step.NameText;

			if (textIndex >= step.TextCount) return "";

			return step.Texts[textIndex];
		}

		/// <summary>
		/// DEBUG用 ローカライズテキストのステップ数が合っているかチェックする
		/// </summary>
		/// <param name="label">対象の表示ラベル</param>
		public void CheckScene(string label, int stepLimit)
		{
			// The compared count is one less than stepLimit: for 10 steps, each scene must report
			// TextsCount 9.
			stepLimit -= 1;
			foreach (var languageScene in LanguageScenes)
			{
				var scene = languageScene.Value;
				if (scene.TextsCount == stepLimit) continue;

				var fileLang = languageScene.Key;

				var log = new System.Text.StringBuilder();
				log.AppendLine("ローカライズテキストのステップ数が異なっています");
				log.Append(string.Format("{0} : [{1}] {2} / [original] {3}", label, fileLang, scene.TextsCount, stepLimit));

				DalraDor.Log(log.ToString());
			}
		}

		private string NormalizeSceneName(string sceneName)
		{
			return sceneName.ToUpper();
		}

		private void LoadLanguageScenes()
		{
			if (string.IsNullOrWhiteSpace(CurrentSceneName)) return;

			foreach (var pair in NeedLanguages)
			{
				string langText = pair.Key;
				if (LanguageScenes.ContainsKey(langText))
					continue;

				var scene = LoadLanguageScene(pair.Value);
				// Failed loads are not stored, so the next call tries them again.
				if (null != scene)
					LanguageScenes[langText] = scene;
			}
		}

		private LanguageScene LoadLanguageScene(LanguageType language)
		{
			return fileLoader.Load(CurrentSceneName, language);
		}
	}
}
