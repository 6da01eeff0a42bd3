/*
 * Reads a subset of YAML into the Node tree by recursive descent over one shared cursor. pos walks
 * the text and lineStart marks where its line begins, so Column gives indentation. Block picks a
 * sequence, flow collection, mapping or scalar, and Mapping and Sequence loop while the next line
 * sits at their own column. Errors are FormatExceptions carrying a line number, which ParseString
 * turns into null and ParseYaml logs.
 */
using System;
using System.Text;
using DalraDor.JsonDictionary;

namespace DalraDor.Utility
{
	/// <summary>
	/// 設定ファイル用の YAML を Node のツリーにする。
	/// インデントによるマッピング・シーケンス、フロー形式の [..] {..}、引用符付き/なしのスカラー、# コメントを読む。
	/// アンカー・タグ・ブロックスカラー (| >) は扱わない。
	/// 引用符なしのスカラーは true/false が NodeBoolValue、数値が NodeNumberValue、null と ~ が null、それ以外は NodeStringValue。
	/// </summary>
	public class ParserYaml
	{
		private string text;
		private string name;
		private int pos;
		private int lineStart;

		/// <summary>
		/// ルートのノードを返す。空の文書や書式エラーの場合は null
		/// </summary>
		public NodeToken ParseString(string text)
		{
			try
			{
				return Parse(text);
			}
			catch (FormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// ルートがマッピングの文書を読む。空の文書は空のオブジェクト。
		/// 書式エラーやルートがマッピングでない場合は name (ファイル名、null 可) と行番号を付けたエラーをログに出し、空のオブジェクト
		/// </summary>
		public static NodeObject ParseYaml(string text, string name)
		{
			var parser = new ParserYaml { name = name };
			try
			{
				var root = parser.Parse(text);
				if (root == null) return new NodeObject();
				// A root that is a sequence or a scalar, such as the text "- a", is reported here;
				// pos is then at the end, so the line is counted there.
				return root as NodeObject ?? throw parser.Error("ルートがマッピングではありません");
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.Message);
				return new NodeObject();
			}
		}

		private NodeToken Parse(string text)
		{
			this.text = text;
			// A leading U+FEFF byte order mark is skipped, and lineStart moves with pos so that
			// columns on the first line count from after it.
			pos = lineStart = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
			NextContent();
			if (At("---"))
			{
				pos += 3;
				NextContent();
			}
			var root = AtEnd || At("...") ? null : Block();
			NextContent();
			if (At("..."))
			{
				pos += 3;
				NextContent();
			}
			if (!AtEnd) throw Error("余分な記述があります");
			return root;
		}

		private FormatException Error(string message)
		{
			var line = text.AsSpan(0, Math.Min(pos, text.Length)).Count('\n') + 1;
			return new FormatException($"{name ?? "YAML"}({line}): {message}");
		}

		private char Peek(int offset = 0) => pos + offset < text.Length ? text[pos + offset] : '\0';

		private bool AtEnd => pos >= text.Length;

		private int Column => pos - lineStart;

		private static bool IsBlank(char c) => c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\0';

		private bool IsSequenceEntry => Peek() == '-' && IsBlank(Peek(1));

		/// <summary>
		/// 文書の区切り (--- / ...) が行頭にあるか
		/// </summary>
		private bool At(string marker) => Column == 0 && string.CompareOrdinal(text, pos, marker, 0, 3) == 0 && IsBlank(Peek(3));

		/// <summary>
		/// 行内の空白とコメントを飛ばす。行末に来たら true
		/// </summary>
		private bool SkipInline()
		{
			while (Peek() == ' ' || Peek() == '\t' || Peek() == '\r') pos++;
			if (Peek() == '#')
			{
				while (!AtEnd && Peek() != '\n') pos++;
			}
			return AtEnd || Peek() == '\n';
		}

		/// <summary>
		/// 空行とコメントを飛ばして次の記述まで進む
		/// </summary>
		private void NextContent()
		{
			// Each pass consumes one newline and starts the next line there, so it stops with pos
			// on the first non-blank character of a line with content, or at the end; tabs count
			// as columns.
			while (SkipInline() && !AtEnd)
			{
				lineStart = ++pos;
			}
		}

		/// <summary>
		/// ブロック形式のノード。今の位置の桁がそのマッピング・シーケンスのインデントになる
		/// </summary>
		private NodeToken Block()
		{
			// Column need not be a line start: in "- a: 1", Sequence calls Block after the "- ",
			// at column 2, so the mapping's later keys must line up under a.
			var column = Column;
			if (IsSequenceEntry) return Sequence(column);
			if (Peek() == '[' || Peek() == '{') return Flow();

			var (start, startLine) = (pos, lineStart);
			var value = Scalar(false, out var quoted);
			if (Peek() == ':' && IsBlank(Peek(1)))
			{
				(pos, lineStart) = (start, startLine);
				return Mapping(column);
			}
			return Typed(value, quoted);
		}

		private NodeObject Mapping(int column)
		{
			var obj = new NodeObject();
			while (true)
			{
				if (IsSequenceEntry || Peek() == '[' || Peek() == '{') throw Error("キーがありません");
				var key = Scalar(false, out _);
				if (Peek() != ':' || !IsBlank(Peek(1))) throw Error("':' がありません");
				pos++;

				NodeToken value = null;
				if (SkipInline())
				{
					// 値は次の行から。キーと同じ桁の "- " も値のシーケンスになる
					NextContent();
					// For "a:" followed by a "- 1" line at a's column, a gets the sequence; a line
					// at or left of the key's column leaves the value null.
					if (!AtEnd && (Column > column || Column == column && IsSequenceEntry)) value = Block();
				}
				else
				{
					value = Inline();
					if (!SkipInline()) throw Error("行末に余分な記述があります");
				}
				obj.Set(key, value);

				NextContent();
				if (AtEnd || Column < column || At("...")) return obj;
				if (Column > column) throw Error("インデントが不正です");
			}
		}

		private NodeArray Sequence(int column)
		{
			var array = new NodeArray();
			while (true)
			{
				pos++;
				NodeToken item = null;
				if (SkipInline())
				{
					NextContent();
					if (!AtEnd && Column > column) item = Block();
				}
				else
				{
					item = Block();
				}
				array.Collection.Add(item);

				NextContent();
				if (AtEnd || Column != column || !IsSequenceEntry) return array;
			}
		}

		/// <summary>
		/// 1行に収まる値 (フロー形式かスカラー)
		/// </summary>
		private NodeToken Inline()
		{
			if (Peek() == '[' || Peek() == '{') return Flow();
			if (IsSequenceEntry) throw Error("ここにシーケンスは書けません");
			var value = Scalar(false, out var quoted);
			return Typed(value, quoted);
		}

		/// <summary>
		/// [a, b] と {key: value}。改行を挟んでもよい
		/// </summary>
		private NodeToken Flow()
		{
			var close = text[pos++] == '[' ? ']' : '}';
			var array = close == ']' ? new NodeArray() : null;
			var obj = close == '}' ? new NodeObject() : null;
			// count makes FlowNext require a comma between entries but accept one before the
			// close: "[1, 2,]" reads two items, and "[]" reads none.
			var count = 0;
			while (FlowNext(close, ref count))
			{
				if (array != null)
				{
					array.Collection.Add(FlowValue());
					continue;
				}

				var key = Scalar(true, out _);
				NextContent();
				NodeToken value = null;
				// A key with no ':' gets null, as does one whose ':' is followed straight by ','
				// or the close: "{a, b:}" sets both to null.
				if (Peek() == ':')
				{
					pos++;
					NextContent();
					if (Peek() != ',' && Peek() != close) value = FlowValue();
				}
				obj.Set(key, value);
			}
			return (NodeToken)array ?? obj;
		}

		/// <summary>
		/// 要素の前の ',' を読む。閉じ括弧まで来たら false
		/// </summary>
		private bool FlowNext(char close, ref int count)
		{
			NextContent();
			if (count++ > 0)
			{
				if (Peek() == ',')
				{
					pos++;
					NextContent();
				}
				else if (Peek() != close)
				{
					throw Error("',' がありません");
				}
			}

			if (Peek() != close) return true;
			pos++;
			return false;
		}

		private NodeToken FlowValue()
		{
			if (Peek() == '[' || Peek() == '{') return Flow();
			var value = Scalar(true, out var quoted);
			return Typed(value, quoted);
		}

		private string Scalar(bool flow, out bool quoted)
		{
			var c = Peek();
			quoted = c == '"' || c == '\'';
			if (quoted) return Quoted(c);
			if ("&*!|>%@`".IndexOf(c) >= 0) throw Error($"'{c}' には対応していません");

			var start = pos;
			while (!AtEnd)
			{
				c = Peek();
				if (c == '\n' || c == '\r') break;
				// A ':' ends the scalar only before a blank, or in flow before punctuation, so a:b
				// stays one value; '#' starts a comment only after a space or tab.
				if (c == ':' && (IsBlank(Peek(1)) || flow && ",[]{}".IndexOf(Peek(1)) >= 0)) break;
				if (c == '#' && (text[pos - 1] == ' ' || text[pos - 1] == '\t')) break;
				if (flow && ",[]{}".IndexOf(c) >= 0) break;
				pos++;
			}
			var value = text.Substring(start, pos - start).TrimEnd();
			if (value.Length == 0) throw Error("値がありません");
			return value;
		}

		/// <summary>
		/// '..' は '' で ' を表す。".." は \ のエスケープを使える
		/// </summary>
		private string Quoted(char quote)
		{
			var sb = new StringBuilder();
			pos++;
			while (true)
			{
				if (AtEnd) throw Error("引用符が閉じていません");
				var c = text[pos++];
				if (c == quote)
				{
					// In single quotes a doubled quote stands for one, so 'it''s' reads it's; a
					// double quote always closes at its first unescaped match.
					if (quote == '"' || Peek() != '\'') return sb.ToString();
					pos++;
				}
				else if (c == '\\' && quote == '"')
				{
					c = JsonReader.Unescape(text, ref pos);
				}
				else if (c == '\n')
				{
					lineStart = pos;
				}
				sb.Append(c);
			}
		}

		private static NodeToken Typed(string value, bool quoted)
		{
			// Quoting keeps a string, so "true" in quotes is text; unquoted, only these spellings
			// become null or bool (yes stays a string), then anything JsonReader.Number reads
			// becomes a number.
			if (quoted) return new NodeStringValue(value);
			switch (value)
			{
				case "~": case "null": case "Null": case "NULL":
					return null;
				case "true": case "True": case "TRUE":
					return new NodeBoolValue(true);
				case "false": case "False": case "FALSE":
					return new NodeBoolValue(false);
			}
			return JsonReader.Number(value) is double d ? new NodeNumberValue(d) : new NodeStringValue(value);
		}
	}
}
