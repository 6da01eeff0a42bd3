/*
 * Macro stage for FeScript. Expand blanks out comments and collects name-value pairs from lines
 * inside #MACRO blocks. It then replaces each name throughout every line, the definition lines
 * included, and passes the result on as expanded text. The inMacro flag carries block state from
 * one CheckMacro call to the next, so lines must be checked in order.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Script
{
	public class MacroFeScript : Macro
	{
		public MacroFeScript()
		{
			Name = "CS2FeScript";
		}

		bool inMacro = false;

		protected override bool Expand()
		{
			List<string> text = SourceText.GetLines(0, SourceText.TextCount);

			/* コメントの削除 */
			DeleteComment(text);

			/* マクロ辞書生成 */
			Dictionary<string, string> map = new Dictionary<string, string>();
			for (int i = 0; i < text.Count; i++)
			{
				string[] macroLine = CheckMacro(text[i]);
				if (macroLine != null)
				{
					// A definition needs a name and a value; for a repeated name the first
					// definition is kept.
					if (macroLine.Length < 2)
						continue;

					if (map.ContainsKey(macroLine[0]) == false)
						map.Add(macroLine[0], macroLine[1]);
				}
			}

			/* マクロ名の最長文字数リスト生成 */
			List<string> sortMacro = new List<string>(map.Keys);
			// Longest names go first, so with names AB and A the text AB is replaced whole before
			// A can alter part of it.
			sortMacro.Sort((a, b) => { return b.Length - a.Length; });

			/* マクロの置換処理 */
			ProcessMacro(text, map, sortMacro);

			/* 処理済みテキスト追加 */
			ExpandedText.AddProcessingText(text, 0);
			return true;
		}

		/* コメント部を空の文字に置き換え
		   この時点で処理済みとなる予定
		 */
		void DeleteComment(List<string> text)
		{
			// Lines are shortened or emptied, never removed, so the list keeps its count.
			bool comment = false;
			for (int i = 0; i < text.Count; i++)
			{
				bool multiStart = false;

				if (comment == false)
				{
					int multi = text[i].IndexOf("/*");
					int single = text[i].IndexOf("//");
					if (multi >= 0 && single >= 0)
					{
						if (single < multi)
						{
							text[i] = text[i].Remove(single);
						}
						else
						{
							multiStart = true;
						}
					}
					else if (multi >= 0)
					{
						multiStart = true;
					}
					else if (single >= 0)
					{
						text[i] = text[i].Remove(single);
					}

					if (multiStart)
					{
						int end = text[i].IndexOf("*/");
						if (end < 0)
						{
							text[i] = text[i].Remove(multi);
							comment = true;
						}
						else
						{
							text[i] = text[i].Remove(multi, end - multi + 2);
							i--;
							continue;
						}
					}
				}
				else
				{
					int multiEnd = text[i].IndexOf("*/");
					if (multiEnd < 0)
					{
						text[i] = "";
					}
					else
					{
						text[i] = text[i].Substring(multiEnd + 2);
						comment = false;
						i--;
						continue;
					}

				}
			}
		}

		public void Reset()
		{
			
		}

		static char[] SplitChar = new char[] { ' ', '\t' };

		/* マクロ行かを判定
		 * マクロ行であればsplitした文字列を返す
		   #MACRO ... #MACROEND間のみマクロ行として認識
		 */
		protected string[] CheckMacro(string text)
		{
			if (text == null)
				return null;

			// 半角スペースに置き換えておく と 正規表現不要で処理できる
			string replace = text.Replace('\t', ' ');
			string[] rowLine = replace.Split(SplitChar, StringSplitOptions.RemoveEmptyEntries);

			if (rowLine.Length < 1)
				return null;

			if (inMacro)
			{
				// Inside a block, a line whose first word starts with # ends the block unless it
				// is #MACRO itself; any other line returns its words as a definition.
				if (rowLine[0][0] == '#')
				{
					if (rowLine[0] != "#MACRO")
					{
						inMacro = false;
						return null;
					}
				}
			}
			else
			{
				if (rowLine[0] == "#MACRO")
				{
					inMacro = true;
				}
				return null;
			}

			return rowLine;
		}

		/* マクロ置換処理 */
		void ProcessMacro(List<string> textFile, Dictionary<string, string> mapMacro, List<string> sortMacro)
		{
			for (int line = 0; line < textFile.Count; line++)
			{
				foreach (string word in sortMacro)
				{
					textFile[line] = textFile[line].Replace(word, mapMacro[word]);
				}
			}
		}
	}
}
