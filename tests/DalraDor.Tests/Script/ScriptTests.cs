using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalraDor.File;
using DalraDor.Module.DalraDor2;
using DalraDor.Module.FeScript;
using DalraDor.Script;
using DalraDor.Tests.FileSystem;
using Xunit;

namespace DalraDor.Tests.Script
{
	[Collection("PackageManager")]
	public class ScriptTests
	{
		readonly DataRoot root;
		public ScriptTests(DataRoot root) { this.root = root; }

		// Each model registers its name once per process, and its file tag keeps the folder of the
		// table read before it was made, so every test of a model uses the same folder name.
		static ScriptModelCs2Scene Cs2 => (ScriptModelManager.Instance[ScriptModelCs2Scene.ScriptModelName] as ScriptModelCs2Scene) ?? new ScriptModelCs2Scene();
		static ScriptModelFeScript Fes => (ScriptModelManager.Instance[ScriptModelFeScript.ScriptModelName] as ScriptModelFeScript) ?? new ScriptModelFeScript();

		[Fact]
		public void Cs2SceneLoadsFromLabelWithMacroIncludeAndLabelCache()
		{
			using var d = new ScriptData(root, "stcs2");
			d.Write("scene/&macro.txt", "%bg name  pos\t// name, position\n\tbg %name %pos[center]\n\tfade 10\n");
			// The include is on the last line, with no line end after it.
			d.Write("scene/s01.txt", "#s01\n太郎 こんにちは\n\t%bg(room,)\n\n\tそれから\n#s01.sub\n\t%bg(yard, left)\n次郎 やあ\\@\n\tまた\n#include \"common\"");
			d.Write("scene/common.txt", "#common\n\tこちらは共通\n");
			d.Write("scene/s01ex.txt", "#s01.ex\n\t外の章\n");
			var model = Cs2;
			Assert.True(model.EnumerateLabels());

			var task = model.AddTaskFromLabel("s01");
			Assert.NotNull(task);
			var blocks = task.LabelBlocks;
			Assert.Equal(new[] { "common.1", "s01.1", "s01.2", "s01.sub.1" }, blocks.EnumerateLabels());
			Assert.Equal("s01.1", blocks.CurrentBlockName);
			Assert.Equal(new[] { " \tbg room center", " \tfade 10", "", "\tそれから" }, blocks.GetBlockText("s01.2"));
			Assert.Equal(new[] { " \tbg yard left", " \tfade 10", "次郎 やあ\\@", "\tまた" }, blocks.GetBlockText("s01.sub.1"));
			Assert.Equal(new[] { "\tこちらは共通" }, blocks.GetBlockText("common.1"));
			Assert.True(System.IO.File.Exists(Path.Combine(d.Dir, "scene", "s01.cstx")));

			// A sub-label defined in another file loads that file.
			var ex = model.AddTaskFromLabel("s01.ex");
			Assert.Equal(new[] { "\t外の章" }, ex.LabelBlocks.GetBlockText());

			var labels = model.LoaderModel.GetLabels();
			Assert.Equal(new[] { "common", "s01" }, labels.Keys.OrderBy(k => k));
			Assert.Equal(new[] { "ex", "sub" }, labels["s01"].subLabels.Keys.OrderBy(k => k));

			// The scan writes @Labels.cslb; a new manager reads the table back from it.
			var cached = new LabelManager(new FileTag("SCENE"));
			Assert.True(SpinWait.SpinUntil(() => cached.Load(), 5000));
			Assert.Equal("s01ex", Path.GetFileNameWithoutExtension(cached.FindLabel("s01.ex").FilePath));
			Assert.Equal("s01", Path.GetFileNameWithoutExtension(cached.FindLabel("s01.sub").FilePath));
			Assert.Null(cached.FindLabel("s02"));
		}

		[Fact]
		public void Cs2SceneErrorsForMissingLabelUnknownIncludeAndBadMacroCall()
		{
			using var d = new ScriptData(root, "stcs2");
			d.Write("scene/badinc.txt", "#bi\n#include \"nothere\"\n");
			d.Write("scene/badmacro.txt", "#bm\n\t%bg(room\n\tあ\n");
			var model = Cs2;

			Assert.Null(model.AddTaskFromLabel("nolabel"));
			Assert.Contains("Label [nolabel] not found in ...", model.Errors);

			Assert.Null(model.Load("badinc", false));
			Assert.Equal(new[] { "badinc.txt(2) : インクルードファイル \"nothere\" が読めません" }, model.Errors);

			// An unclosed call is reported and the expansion goes on past it.
			Assert.Null(model.Load("badmacro", false));
			Assert.Equal(new[] { "badmacro.txt(2) : マクロの引数に閉じ括弧がありません" }, model.Errors);
		}

		[Fact]
		public void FeScriptIsPreprocessedWithIncludeMacroAndComments()
		{
			using var d = new ScriptData(root);
			d.Write("fes/main.fes", "/* header */\n#INCLUDE\ncommon // shared\n#MACRO\nWIDTH 640\n#MAIN\n\t$a = WIDTH // set\n\tif( $a == 640 ) goto END\n\t$str1 = $(2)\n/* a\n b */\n#END\n");
			d.Write("fes/common.fes", "#COMMON\n\t$b = 1\n");
			var model = Fes;
			model.ResetSetting();

			var blocks = model.Load("main", false);
			Assert.False(model.IsError);
			Assert.Equal(new[] { "COMMON.0", "INCLUDE.0", "MACRO.0", "MAIN.0" }, blocks.EnumerateLabels());
			Assert.Equal(new[] { "\t#b = 1" }, blocks.GetBlockText("COMMON.0"));
			Assert.Equal(new[] { "\t#a = 640 ", "if (#a==640)  goto END", "\t$str1 = #[2]" }, blocks.GetBlockText("MAIN.0"));
		}

		[Fact]
		public void CompiledLabelBlocksKeepTheHighestStepAfterReload()
		{
			var text = new MacroExpandedText((IncludedSourceText)null);
			text.AddProcessingText(new[] { "\tあ" }, 0);
			var blocks = new LabelBlocks(text);
			Assert.True(blocks.SetBlock(new[] { "s01", "9" }, 0, 1));
			Assert.True(blocks.SetBlock(new[] { "s01", "10" }, 0, 1));
			// As a scene read back from its .cstx: "s01.9" sorts after "s01.10" as text.
			var loaded = new LabelBlocks(blocks.Save());
			Assert.True(loaded.TryGetLastLabel("s01", out int last));
			Assert.Equal(10, last);
		}
	}
}
