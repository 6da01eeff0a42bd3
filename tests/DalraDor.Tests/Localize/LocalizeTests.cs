/*
 * Writes path maps and scene texts for two languages into a ScriptData folder and reads them
 * through the LOCALIZE tag. LocalizePath maps names without regard to case and returns unknown
 * names lowercased. GetDifferencePaths lists names mapped differently or mapped in one language
 * only. LanguageFileScene splits scene files into steps with a name and text lines. A missing
 * language and a malformed path file must both report messages.
 */
using System.Linq;
using DalraDor.File;
using DalraDor.Localize;
using DalraDor.Tests.FileSystem;
using DalraDor.Tests.Script;
using Xunit;

namespace DalraDor.Tests.Localize
{
	/// <summary>
	/// The PackageManager collection supplies the DataRoot that the constructor receives.
	/// </summary>
	[Collection("PackageManager")]
	public class LocalizeTests
	{
		readonly DataRoot root;
		public LocalizeTests(DataRoot root) { this.root = root; }

		[Fact]
		public void PathsAndSceneTextsResolvePerLanguage()
		{
			using var d = new ScriptData(root);
			d.Write("loc/path_JP.txt", "bg01\n\tbg01_jp\nlogo\n\tlogo_jp\n");
			d.Write("loc/path_EN.txt", "BG01\n\tbg01_en\n// 共通\nlogo\n\tlogo_jp\nse1\n\tse1_en\n");
			// Unindented first lines are names; a step with no name starts indented.
			d.Write("loc/jp_op01.txt", "// 1\n太郎\n\tこんにちは\n\n// 2\n\t地の文\n\t二行目\n");
			// This file has no comment lines and two blank lines between steps, yet it must yield
			// the same two steps as the Japanese file.
			d.Write("loc/en_op01.txt", "Taro\n\tHello\n\n\n\tNarration\n\tLine two\n");

			// Read through the LOCALIZE tag as LocalizePathManager does.
			var tag = new FileTag("LOCALIZE");
			var jp = new LocalizePath(LanguageType.JP);
			var en = new LocalizePath(LanguageType.EN);
			Assert.True(jp.SetupFromFile(tag.ReadFile("path_" + LanguageType.JP.ToText())));
			Assert.True(en.SetupFromFile(tag.ReadFile("path_" + LanguageType.EN.ToText())));
			Assert.Equal("bg01_jp", jp.ConvertPath("BG01"));
			Assert.Equal("bg01_en", en.ConvertPath("bg01"));
			Assert.Equal("other", en.ConvertPath("Other"));
			// Only paths that differ between the languages: logo maps the same in both.
			Assert.Equal(new[] { "bg01", "se1" }, en.GetDifferencePaths(jp));

			var file = new LanguageFileScene();
			var jpScene = file.Load("Op01", LanguageType.JP);
			var enScene = file.Load("op01", LanguageType.EN);
			Assert.Equal(new[] { "太郎:こんにちは", ":地の文+二行目" }, jpScene.Select(s => s.NameText + ":" + string.Join("+", s.Texts)));
			Assert.Equal(new[] { "Taro:Hello", ":Narration+Line two" }, enScene.Select(s => s.NameText + ":" + string.Join("+", s.Texts)));
			Assert.Equal(LanguageType.EN, enScene.Language);

			// No CN file was written, so Load gives null, and the error names CN_OP01 in capitals.
			Assert.Null(file.Load("op01", LanguageType.CN));
			Assert.Equal(new[] { "言語テキスト CN_OP01 がロード出来ませんでした" }, file.Errors);
		}

		[Fact]
		public void PathFileErrorsAreReportedPerLine()
		{
			var paths = new LocalizePath(LanguageType.EN);
			// The first line is indented with no name before it, and the second has extra
			// characters after bg. Each message starts with a bracketed position, line number
			// first.
			Assert.False(paths.SetupFromFile("\tx\nbg/01\n"));
			Assert.Equal(new[] { "(1,2) : 元ファイル名が定義されていません", "(2,2) : 行末に余分な文字があります : /01" }, paths.ErrorMessage.Errors);
		}
	}
}
