/*
 * Expands #include directives. ProcessFile walks every line of an IncludedSourceText built from
 * the file, and for each "#include name" line it loads the named file through the ScriptLoader and
 * splices it in with IncludeText. ReadFileWithoutInclude instead blanks each include line in a
 * writable copy. An unreadable include adds an error, and a failed run with no recorded error gets
 * a generic one.
 */
using System;
using DalraDor.Value;

namespace DalraDor.Script
{
	public class PreProcess : CompilerBase
	{
		protected ScriptLoader scriptLoader;
		protected IncludedSourceText includedText;

		public string Name { get; protected set; }

		private char[] SplitChar = new char[] { ' ', '\t' };

		public PreProcess()
		{
			Name = "default";
		}

		public virtual IncludedSourceText ProcessFile(ScriptLoader loader, TextFile textFile)
		{
			scriptLoader = loader;
			includedText = new IncludedSourceText(textFile);
			SourceText = includedText;

			ClearError();

			if (!ProcessFile())
			{
				if (ErrorCount == 0)
				{
					// 何かエラーが出たら全部取る
					AddError("未定義のエラーが発生しました");
				}
			}

			return includedText;
		}

		protected virtual bool ProcessFile()
		{
			bool ok = true;

			do
			{
				// CheckInclude inspects the current line before StepLine moves on, so the first
				// line is checked too.
				string fileName = CheckInclude();
				if (fileName != null)
				{
					// The name is lowercased and cut at the last ".txt", so "Intro.TXT" becomes
					// "intro".
					string fileNameLower = fileName.ToLower();
					int dot = fileNameLower.LastIndexOf(".txt");
					if (dot >= 0)
					{
						fileNameLower = fileNameLower.Substring(0, dot);
					}


					TextFile file = scriptLoader.LoadText(fileNameLower);
					if (file != null)
					{
						includedText.IncludeText(file, true);
					}
					else
					{
						AddError("インクルードファイル \"" + fileName + "\" が読めません");
						ok = false;
					}
				}
			} while (includedText.StepLine());

			return ok;
		}


		// #include "file"
		// でファイルパスを返す
		protected virtual string CheckInclude()
		{
			// The directive must start the line. Because empty split parts are kept, a second
			// blank before the name leaves param[1] empty. `#include "common.txt"` returns
			// common.txt.
			string line = includedText.GetLine();
			if (line == null)
			{
				return null;
			}

			int comment = line.IndexOf("//");
			if (comment >= 0)
			{
				line = line.Substring(0, comment);
			}

			var param = line.Split(SplitChar);
			if (param.Length < 2)
			{
				return null;
			}

			if (param[0] != "#include")
			{
				return null;
			}

			return param[1].Trim('"');
		}

		public IncludedSourceText ReadFileWithoutInclude(ScriptLoader loader, TextFile textFile)
		{
			var checkFile = new WritableTextFile(textFile);
			scriptLoader = loader;
			includedText = new IncludedSourceText(checkFile);
			SourceText = includedText;

			ClearError();

			do
			{
				string fileName = CheckInclude();
				if (fileName != null)
				{
					// The include line becomes empty rather than removed, so later line numbers do
					// not shift.
					checkFile[includedText.CurrentLine] = "";
				}

			} while (includedText.StepLine());

			return includedText;
		}

	}
}
