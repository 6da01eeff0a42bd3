/*
 * Preprocessor for FeScript. ProcessFile first walks the current file and collects the names
 * listed after a #INCLUDE line. It then rewinds and rewrites the file's lines in place: $
 * variables, if conditions, and #( and \( index brackets. Next it loads each listed file, last
 * first, applies the variable and if rewrites, and includes it. The inInclude and inMultiComment
 * flags carry state between lines, so calls must follow line order, and Reset clears both.
 */
using System;
using System.Text;

namespace DalraDor.Script
{
	public class PreProcessFeScript : PreProcess
	{
		bool inInclude = false;
		bool inMultiComment = false;

		public PreProcessFeScript()
		{
		}

		static char[] SplitChar = new char[] { ' ', '\t' };
		static char[] paramSeparater = new char[] { ' ' };

		/* ファイルの情報処理
		 * 特定のプロセスであれば true を返す
		 */
		protected override bool ProcessFile()
		{
			bool loadSucceeded = true;

			// 現在のファイルで#includeされているファイルをリストに加える
			var includeList = new System.Collections.Generic.List<string>();

			var defineDict = new System.Collections.Generic.Dictionary<string, string>();

			// コメント初期化
			inMultiComment = false;

			string include;
			do
			{
				// #includeに記述されたファイル名を読み込み
				include = CheckInclude();
				if (include != null)
				{
					// Names are lower-cased and lose everything from the last .txt on, so
					// Common.TXT becomes common.
					string fileName = include.ToLower();
					int index = fileName.LastIndexOf(".txt");
					if (index >= 0)
					{
						fileName = fileName.Substring(0, index);
					}
					includeList.Add(fileName);
				}
			}
			while (includedText.StepLine(1));

			includedText.Seek(0);

			inMultiComment = false;
			WritableTextFile textFile = includedText.CurrentTextFile as WritableTextFile;
			ProcessVariable(textFile);
			ProcessIf(textFile);
			ProcessVarIndex(textFile);

			// A listed file that does not load as a WritableTextFile is passed over.
			int incIndex = includeList.Count - 1;
			while (incIndex >= 0)
			{
				WritableTextFile includeFile = scriptLoader.LoadText(includeList[incIndex]) as WritableTextFile;
				if (includeFile != null)
				{
					ProcessVariable(includeFile);
					ProcessIf(includeFile);
					includedText.IncludeText(includeFile, false);
				}
				incIndex--;
			}

			return loadSucceeded;
		}

		protected override string CheckInclude()
		{
			string line = includedText.GetLine();
			if (line == null)
				return null;

			line = DeleteComment(line);

			// 半角スペースに置き換えておく と 正規表現不要で処理できる
			string replace = line.Replace('\t', ' ');
			string[] rowLine = replace.Split(SplitChar, StringSplitOptions.RemoveEmptyEntries);

			if (rowLine.Length < 1)
				return null;

			if (inInclude)
			{
				// The list ends at the first line whose first word starts with #, and that line
				// gives no name. Every line before it gives its first word; empty or comment-only
				// lines give none.
				if (rowLine[0][0] == '#')
				{
					inInclude = false;
					return null;
				}
			}
			else
			{
				if (rowLine[0] == "#INCLUDE")
				{
					inInclude = true;
				}
				return null;
			}

			return rowLine[0];
		}

		string DeleteComment(string text)
		{
			string head = "";
			if (inMultiComment == false)
			{
				int multiStart = text.IndexOf("/*");
				if (multiStart >= 0)
				{
					// The end mark is searched after "/*", so a comment closed on the same line ends here.
					head = text.Substring(0, multiStart);
					text = text.Substring(multiStart + 2);
					inMultiComment = true;
				}
			}

			if (inMultiComment == true)
			{
				int multiEnd = text.IndexOf("*/");
				if (multiEnd >= 0)
				{
					multiEnd += 2;
					text = head + text.Substring(multiEnd, text.Length - multiEnd);
					inMultiComment = false;
				}
				else
				{
					return head;
				}
			}

			int i = text.IndexOf("//");
			if (i >= 0)
			{
				text = text.Substring(0, i);
			}

			return text;
		}

		void ProcessVariable(WritableTextFile textFile)
		{
			for (int i = 0; i < textFile.TextCount; i++)
			{
				// Every $ becomes #, then any #str is turned back, so $str1 = $x becomes $str1 =
				// #x.
				textFile[i] = textFile[i].Replace('$', '#');
				textFile[i] = textFile[i].Replace("#str", "$str");
			}
		}

		void ProcessIf(WritableTextFile textFile)
		{
			for (int i = 0; i < textFile.TextCount; i++)
			{
				textFile[i] = textFile[i].Replace("if(", "if (");
				textFile[i] = JoinConditionalExpression(textFile[i]);
			}
		}

		void ProcessVarIndex(WritableTextFile textFile)
		{
			for (int i = 0; i < textFile.TextCount; i++)
			{
				while (true)
				{
					// The pattern is a backslash followed by (. That ( and its matching ), found
					// by counting nested parentheses, become [ and ], so \(a(b)) becomes \[a(b)].
					// This repeats until no such pattern is left on the line.
					int typeIndex = textFile[i].IndexOf("\\(");
					if (typeIndex < 0)
						break;

					char[] charLine = textFile[i].ToCharArray();
					typeIndex++;
					charLine[typeIndex] = '[';

					int open = 0;
					for (int k = typeIndex + 1; k < textFile[i].Length; k++)
					{
						if (charLine[k] == ')')
						{
							if (open == 0)
							{
								charLine[k] = ']';
								break;
							}
							else
							{
								open--;
							}
						}

						if (charLine[k] == '(')
							open++;
					}
					textFile[i] = new string(charLine);
				}

				while (true)
				{
					// ProcessVariable has already run, so this also catches variables first
					// written with $: $(3) ends as #[3].
					int typeIndex = textFile[i].IndexOf("#(");
					if (typeIndex < 0)
						break;

					char[] charLine = textFile[i].ToCharArray();
					typeIndex++;
					charLine[typeIndex] = '[';

					int open = 0;
					for (int k = typeIndex + 1; k < textFile[i].Length; k++)
					{
						if (charLine[k] == ')')
						{
							if (open == 0)
							{
								charLine[k] = ']';
								break;
							}
							else
							{
								open--;
							}
						}

						if (charLine[k] == '(')
							open++;
					}
					textFile[i] = new string(charLine);
				}

				textFile[i] = JoinConditionalExpression(textFile[i]);
			}
		}

		/// <summary>
		/// Only a line whose first word is if and whose second starts with ( is changed: its
		/// condition, up to the matching ), loses its spaces. For example, if ( a == b ) goto X
		/// becomes if (a==b)  goto X, with the body keeping its leading space.
		/// </summary>
		string JoinConditionalExpression(string line)
		{
			string[] rowLine = line.Split(SplitChar, StringSplitOptions.RemoveEmptyEntries);

			if (rowLine.Length < 2)
				return line;

			if (rowLine[0] != "if")
				return line;

			if (rowLine[1][0] != '(')
				return line;

			line = string.Join(" ", rowLine, 1, rowLine.Length - 1);

			int index;
			int open = 0;
			StringBuilder condition = new StringBuilder();
			for (index = 0; index < line.Length; index++)
			{
				if (line[index] != ' ')
					condition.Append(line[index]);

				if (line[index] == '(')
				{
					open++;
				}
				else if (line[index] == ')')
				{
					open--;
					if (open <= 0)
					{
						index++;
						break;
					}
				}
			}

			string body = line.Substring(index);

			StringBuilder finalCondition = new StringBuilder();
			finalCondition.Append(rowLine[0]);
			finalCondition.Append(' ');
			finalCondition.Append(condition);
			finalCondition.Append(' ');
			finalCondition.Append(body);

			return finalCondition.ToString();
		}

		public void Reset()
		{
			inInclude = false;
			inMultiComment = false;
		}
	}
}
