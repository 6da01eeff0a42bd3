/*
 * Expands a macro language in script text. A line starting with '%' defines a macro, "%name param1
 * param2", whose body is the following whitespace-indented lines of the same block. An indented
 * line whose first non-blank character is '%' calls a macro, with arguments either in parentheses
 * and comma-separated or separated by blanks. Body lines are parsed into literal and parameter
 * blocks, and a call substitutes arguments or defaults and records the resulting lines in
 * ExpandedText. Runs of other lines are recorded as plain ranges. Because MacroDefines fills as
 * lines are read, a macro must be defined above its calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DalraDor.Utility;
using DalraDor.Value;

namespace DalraDor.Script
{
	public class MacroDalraDor : Macro
	{
		/// <summary>
		/// Defined macros by name, reset on each Expand; a later definition with the same name
		/// replaces the earlier one.
		/// </summary>
		Dictionary<string, MacroDefine> MacroDefines;

		/// <summary>
		/// The last parsed definition or call line. Element 0 is the macro name (still with its '%'
		/// for definitions), and the rest are parameter names or arguments.
		/// </summary>
		string[] Param;


		/// <summary>
		/// One piece of a body line: either literal text, or a reference to a call argument
		/// position with a default used when that argument is missing or empty.
		/// </summary>
		public class MacroBlock
		{
			public bool IsParam { get; private set; }

			public int ParamIndex { get; private set; }
			public string Value { get; private set; }

			public MacroBlock(int paramIndex, string defaultValue)
			{
				IsParam = true;
				ParamIndex = paramIndex;
				Value = defaultValue;
			}

			public MacroBlock(string text)
			{
				IsParam = false;
				ParamIndex = -1;
				Value = text;
			}
		}

		public class MacroLine
		{
			List<MacroBlock> blocks;

			public IReadOnlyList<MacroBlock> Blocks => blocks;
			public int Count => blocks.Count;
			/// <summary>
			/// Out-of-range indexes give null rather than an exception.
			/// </summary>
			public MacroBlock this[int index]
			{
				get
				{
					if (!(0 <= index && index < blocks.Count))
					{
						return null;
					}

					return blocks[index];
				}
			}

			public MacroLine()
			{
				blocks = new List<MacroBlock>();
			}

			public void AddBlock(MacroBlock block)
			{
				blocks.Add(block);
			}
		}

		/// <summary>
		/// マクロブロック
		/// </summary>
		public class MacroDefine
		{
			public string Name { get; private set; }
			public int DefineLine { get; private set; }

			private Dictionary<string, int> paramIndexes;
			/// <summary>
			/// Declared parameters are numbered from 1 because element 0 of a call's argument array
			/// is the macro name, so the first declared parameter takes the first argument.
			/// </summary>
			private int paramIndex = 1;
			private List<MacroLine> Lines;

			public MacroDefine(string name, int defineLine)
			{
				Name = name;
				DefineLine = defineLine;

				paramIndexes = new Dictionary<string, int>();
				Lines = new List<MacroLine>();
			}

			public string AddParam(string paramName)
			{
				if (paramIndexes.ContainsKey(paramName))
				{
					return "パラメータ " + paramName + " が重複使用されています";
				}

				paramIndexes[paramName] = paramIndex++;

				return null;
			}

			/// <summary>
			/// Each output line starts with one space, followed by the blocks in order. Example:
			/// body "\tHi %who[world]" called as "%greet" gives param ["greet"]; index 1 is not
			/// below n = 1, so the default is used and the line is " \tHi world".
			/// </summary>
			public List<string> Expand(string[] param)
			{
				var list = new List<string>();

				int n = 0;
				n = param.Length;

				// 行ごとに展開
				foreach (var macroLine in Lines)
				{
					StringBuilder sb = new StringBuilder(" ");
					foreach (var block in macroLine.Blocks)
					{
						if (block.IsParam)
						{
							var index = block.ParamIndex;
							if ((index < n) && (param[index].Length > 0))
							{
								sb.Append(param[index]);
							}
							else
							{
								sb.Append(block.Value);
							}
						}
						else
						{
							sb.Append(block.Value);
						}
					}

					list.Add(sb.ToString());
				}

				return list;
			}

			// マクロ中のパラメータ設定文字列解析
			private MacroLine macroLine;
			private StringUtility Text;
			private bool IsParam;

			public string AddLine(string text)
			{
				if (string.IsNullOrEmpty(text))
				{
					return null;
				}

				macroLine = new MacroLine();

				string error = null;

				Text = new StringUtility(text);

				IsParam = (Text.CurrentChar == '%');

				while (error == null && !Text.IsEnd)
				{
					// A '%' counts as a reference only when a letter or digit follows it;
					// otherwise it stays literal text, so "100% done" is kept whole.
					if (IsParam)
					{
						Text.Skip(1);
						if (Text.IsEnd)
						{
							IsParam = false;
						}
						else
						{
							if (!char.IsLetterOrDigit(Text.CurrentChar))
							{
								IsParam = false;
							}
						}
						Text.Skip(-1);
					}

					if (IsParam)
					{
						error = SetParam();
					}
					else
					{
						SetPlainText();
					}
				}

				// On any error the whole line is kept as one literal block, so it appears
				// unexpanded.
				if (error != null)
				{
					macroLine = new MacroLine();
					macroLine.AddBlock(new MacroBlock(text));
				}

				Lines.Add(macroLine);

				return error;
			}

			/// <summary>
			/// Copies text from the current position up to the next '%' or the line end. Stepping
			/// forward before the search keeps a literal '%' under the reader from being found
			/// again.
			/// </summary>
			private void SetPlainText()
			{
				// ％以外
				Text.Skip(1);

				// where is "％"
				int maxIndex = Text.FindChar('%');

				Text.Skip(-1);

				if (maxIndex < 0)
				{
					// 見つからないので最後
					maxIndex = Text.Length;
				}
				else
				{
					IsParam = true;
				}

				int length = maxIndex - Text.CurrentIndex;

				if (length > 0)
				{
					var block = new MacroBlock(Text.GetString(length));
					macroLine.AddBlock(block);
				}
			}


			/// <summary>
			/// Reads a name of letters and digits and an optional "[default]". A declared name maps
			/// to its number; an undeclared one is accepted only as a number from 1 to 9, so "%2"
			/// takes the second argument. Afterwards IsParam is set again if another '%' follows
			/// directly.
			/// </summary>
			private string SetParam()
			{
				string defaultValue = "";

				Text.Skip(1);
				// check value
				string pName = Text.GetLetterOrDigit();

				if (string.IsNullOrEmpty(pName))
				{
					return "パラメータ名がありません : " + Text.Text;
				}
				else
				{
					// デフォルト値を指定しているか
					if (Text.CurrentChar == '[')
					{
						Text.Skip(1);

						defaultValue = Text.FindCharAndGet(']');
						if (defaultValue == null)
						{
							return "パラメータのデフォルト値が ] で閉じられていません : " + Text.Text;
						}

						Text.Skip(1);
					}

					if (!paramIndexes.TryGetValue(pName, out int pIndex))
					{
						if (!int.TryParse(pName, out pIndex))
						{
							return "パラメータ \"" + pName + "\" は未定義です";
						}

						if (!(0 < pIndex && pIndex < 10))
						{
							return "パラメータの範囲が無効です";
						}
					}

					var block = new MacroBlock(pIndex, defaultValue);
					macroLine.AddBlock(block);

					IsParam = (Text.CurrentChar == '%');

					return null;
				}
			}
		}


		public MacroDalraDor()
		{
			Name = "DalraDor";
		}


		private const string messageMacroNameEmpty = "マクロ名が空です";
		private const string messageMacroNameIlligal = "マクロ名に無効な文字が使用されています";
		private const string messageMacroNameFirst = "マクロ名の先頭文字がアルファベットではありません";
		private const string messageMacroParamIlligal = "マクロパラメータ名に無効な文字列が使用されています";
		private const string messageMacroNameNotExist = "定義していないマクロ名が使用されています";

		/// <summary>
		/// Shared cursor: IsMacroExpand leaves it on the call's '%', where MacroSetParam continues,
		/// so the two must run in that order on the same line.
		/// </summary>
		LineReadHelper lineReader = new LineReadHelper();

		private char[] spaceSeparator = new char[] { ' ', '\t' };

		protected override bool Expand()
		{
			ClearError();

			MacroDefines = new Dictionary<string, MacroDefine>();

			SourceText.Seek(0);

			// 行の列挙
			while (SourceText.GetLine(out var line))
			{
				// コメントがあったら削除
				int comment = line.IndexOf("//");
				if (comment >= 0)
				{
					line = line.Substring(0, comment);
				}

				// '%'始まりの行はマクロ定義コマンド
				if (IsMacroDefine(line))
				{
					// Split on blanks with empty parts removed, so "%greet  who" gives ["%greet",
					// "who"].
					Param = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries);
					SetMacroDefine();
				}
				// 行頭から最初のブロックが'%'はマクロ参照コマンド
				else if (IsMacroExpand(line))
				{
					// A call line that fails to parse is skipped, so it is neither expanded nor
					// copied.
					if (!MacroSetParam(line))
					{
						// エラー行は読み飛ばす（同じ行を読み続けない）
						SourceText.StepLine();
						continue;
					}

					ExpandMacroText(Param[0]);
				}
				else
				{
					// それ以外は無視して文章をそのままコピー
					// % から始まる行があった場合はコマンドとして処理
					ExpandPlainText();
				}
			}

			return !IsError;
		}

		private bool IsMacroDefine(string text)
		{
			lineReader.SetupString(text);
			return (lineReader.CurrentChar == '%');
		}

		private bool IsMacroExpand(string text)
		{
			// 文字列の先頭空白は無視する
			lineReader.SetupString(text);
			// Call lines must be indented; a line with '%' in the first column was already taken
			// as a definition.
			if (!lineReader.IsSpace)
			{
				return false;
			}
			lineReader.SkipSpace();
			// 判定
			return (lineReader.CurrentChar == '%');
		}

		/// <summary>
		/// Builds Param as [name, arg1, arg2, ...]. With parentheses, "%say(Tom, hi)" gives ["say",
		/// "Tom", "hi"], "%m(a,,b)" gives ["m", "a", "", "b"], and "%m(a,)" stops at ')' after the
		/// comma, giving ["m", "a"]. Without parentheses, blank-separated words up to the line end
		/// become arguments.
		/// </summary>
		private bool MacroSetParam(string text)
		{
			// 最初の%文字を飛ばす
			lineReader.SkipChar();

			// マクロ名を取る
			var macroName = lineReader.ReadString((ch) => (ch == '_' || char.IsLetterOrDigit(ch)));
			if (macroName == null)
			{
				// マクロ名無し
				return false;
			}

			// 不要な空白を飛ばす
			lineReader.SkipSpace();

			// マクロ呼び出し引数を分解する
			List<string> macroParams = new List<string>();
			macroParams.Add(macroName.ToString());


			char end = '\0';

			// 引数がある
			if (lineReader.CurrentChar == '(')
			{
				// 最初の括弧を飛ばす
				lineReader.SkipChar();

				while (true)
				{
					// 不要な空白を飛ばす
					lineReader.SkipSpace();

					end = lineReader.CurrentChar;
					// 行末チェック
					if (lineReader.IsLineEnd || end == ')')
					{
						break;
					}

					// 引数区切りを検出して空引数チェック
					if (end == ',')
					{
						lineReader.SkipChar();
						// 空引数の時は空文字を格納する
						macroParams.Add("");
						continue;
					}

					// 引数を解析
					var param = lineReader.ReadString((ch) => (ch != '\0' && ch != ')' && ch != ',' && !lineReader.IsSpace));
					if (param != null)
					{
						// 引数をストック
						macroParams.Add(param.ToString());

						// 不要な空白を飛ばす
						lineReader.SkipSpace();

						end = lineReader.CurrentChar;
						// 区切りチェック
						if (end == ',')
						{
							// 飛ばして次のループへ
							lineReader.SkipChar();
							continue;
						}
						// 行末もしくは閉じ括弧チェック
						if (lineReader.IsLineEnd || end == ')')
						{
							// 引数を抜けて後処理へ
							break;
						}
					}

					AddError("マクロの引数が不正です");
					return false;
				}

				if (end != ')')
				{
					AddError("マクロの引数に閉じ括弧がありません");
					return false;
				}

				// 飛ばしておく
				lineReader.SkipChar();
			}
			else
			{
				// 空白区切りで文字列を列挙
				// 行末まで列挙する
				// "　"は区切り文字として扱わない
				while (!lineReader.IsLineEnd)
				{
					var param = lineReader.ReadString((ch) => (ch != 0 && !lineReader.IsSpace));
					macroParams.Add(param.ToString());

					lineReader.SkipSpace();
				}
			}

			Param = macroParams.ToArray();

			return true;
		}

		// 次のマクロ行まで
		private void ExpandPlainText()
		{
			// Advances over consecutive lines until a definition or call line, and records them as
			// one plain range starting at the line Expand was on.
			var firstLine = SourceText.CurrentLine;

			while (SourceText.GetLine(out var line))
			{
				// マクロ定義行？
				if (IsMacroDefine(line))
				{
					break;
				}

				// マクロ参照行？
				if (IsMacroExpand(line))
				{
					break;
				}

				SourceText.StepLine();
			}

			int length = SourceText.CurrentLine - firstLine;
			if (length > 0)
			{
				ExpandedText.AddPlainText(firstLine, length);
			}
		}

		private void ExpandMacroText(string macroName)
		{
			bool ok = ErrorCheckExpandMacroName(ref macroName);

			// Param still holds the arguments that MacroSetParam parsed for this line.
			var macroParam = Param;

			var currentLine = SourceText.CurrentLine;

			if (ok)
			{
				var define = MacroDefines[macroName];

				List<string> text = define.Expand(macroParam);
				ExpandedText.AddMacroText(currentLine, define.DefineLine, text);
			}
			else
			{
				// エラーの時は一行文章として扱っています
				ExpandedText.AddPlainText(currentLine, 1);
			}

			// Exactly one source line is consumed whether or not the call expanded.
			SourceText.StepLine();
		}

		private void SetMacroDefine()
		{
			bool check = false;

			var currentLine = SourceText.CurrentLine;

			// マクロ名の設定
			// 一行目の先頭にある%をスキップ
			string macroName = Param[0].Substring(1);

			// Name errors are recorded, but the definition is still built and stored.
			if (!ErrorCheckMacroName(ref macroName))
			{
				check = true;
			}

			MacroDefine define = new MacroDefine(macroName, currentLine);

			// パラメータ名を列挙

			for (int i = 1; i < Param.Length; i++)
			{
				string pName = Param[i];

				if (!ErrorCheckParamName(ref pName))
				{
					check = true;
				}

				string errorMessage = define.AddParam(pName);
				if (errorMessage != null)
				{
					check = true;

					AddError(errorMessage);
				}
			}

			// ブロックが続く限り定義の後に続けて列挙する

			int blockIndex = SourceText.CurrentBlockIndex;
			int blockLine = SourceText.CurrentBlockLine;

			// Body lines are the following lines in the same source block. Lines that are empty
			// after removing a comment are skipped, and the first line not starting with a space
			// or tab ends the body and is left for the main loop.
			while (SourceText.StepLine())
			{
				if (SourceText.CurrentBlockIndex != blockIndex || !SourceText.GetLine(out var line))
				{
					break;
				}

				int comment = line.IndexOf("//");
				if (comment >= 0)
				{
					line = line.Substring(0, comment);
				}

				var param = line.Split(spaceSeparator);

				if (param.Length == 0 || (param.Length == 1 && param[0] == ""))
				{
					continue;
				}

				// 最初の文字が空白以外はブロック終了
				if ("\t ".IndexOf(line[0]) < 0)
				{
					break;
				}

				string errorMessage = define.AddLine(line);

				if (errorMessage != null)
				{
					check = true;

					AddError(errorMessage);
				}
			}

			// Counts the definition line and every body line consumed. When at least one line was
			// consumed, the macro is stored and that range is marked as a definition in
			// ExpandedText.
			int expandLine = SourceText.CurrentLine - currentLine;

			if (expandLine > 0)
			{
				MacroDefines[macroName] = define;

				ExpandedText.AddDefineMacro(currentLine, expandLine);
			}
		}


		private void IfNotNullErrorMessage(string message)
		{
			if (message != null)
			{
				AddError(message);
			}
		}


		/// <summary>
		/// Names may use letters, digits, '_' and '+', and must start with a letter: "a_1" passes,
		/// "1a" fails the first-letter check, and "a-b" fails the character check. Each failure
		/// adds one error.
		/// </summary>
		private bool ErrorCheckMacroName(ref string name)
		{
			// 文字数チェック
			if (name.Length == 0)
			{
				AddError(messageMacroNameEmpty);
				return false;
			}

			// 使える文字かチェック
			bool check = true;
			foreach (var c in name)
			{
				if (char.IsLetterOrDigit(c))
				{
					continue;
				}

				if ("_+".Contains(c))
				{
					continue;
				}

				check = false;
				break;
			}

			if (!check)
			{
				AddError(messageMacroNameIlligal);
			}
			else
			{
				// 先頭が文字かチェック
				if (!char.IsLetter(name[0]))
				{
					AddError(messageMacroNameFirst);
					check = false;
				}
			}

			return check;
		}

		/// <summary>
		/// Accepts any parameter name.
		/// </summary>
		private bool ErrorCheckParamName(ref string name)
		{
			// 文字数に制限はないので特に何だろチェックしない
			bool ok = true;

			return ok;
		}

		/// <summary>
		/// マクロ名の指定をチェック
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private bool ErrorCheckExpandMacroName(ref string name)
		{
			bool ok = true;

			// 文字数チェック
			if (string.IsNullOrEmpty(name))
			{
				AddError(messageMacroNameEmpty);
				return false;
			}

			if (!MacroDefines.ContainsKey(name))
			{
				// 定義していない名前を使っている
				AddError("定義していないマクロ名が使用されています : %" + name);
				return false;
			}

			return ok;
		}

	}
}
