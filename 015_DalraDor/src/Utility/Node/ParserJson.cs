using System;
using System.Globalization;
using System.Text;

namespace DalraDor.Utility
{
	/// <summary>
	/// JSON を Node のツリーにする。.jsonc の // と /* */ のコメント、末尾のカンマも読める。
	/// </summary>
	public class ParserJson
	{
		private readonly string text;
		private int pos;

		private ParserJson(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// 書式エラー、またはルートがオブジェクトでない場合は null
		/// </summary>
		public static NodeObject ParseJson(string text)
		{
			if (text == null) return null;

			var parser = new ParserJson(text);
			try
			{
				var root = parser.ParseValue();
				parser.SkipSpace();
				return parser.pos == text.Length ? root as NodeObject : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private char Peek => pos < text.Length ? text[pos] : '\0';

		private bool At(string s) => string.CompareOrdinal(text, pos, s, 0, s.Length) == 0;

		private void SkipSpace()
		{
			while (pos < text.Length)
			{
				if (char.IsWhiteSpace(text[pos]) || text[pos] == '\uFEFF')
				{
					pos++;
				}
				else if (At("//"))
				{
					while (pos < text.Length && text[pos] != '\n') pos++;
				}
				else if (At("/*"))
				{
					var end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
					if (end < 0) throw new FormatException("コメントが閉じていません");
					pos = end + 2;
				}
				else
				{
					break;
				}
			}
		}

		private NodeToken ParseValue()
		{
			SkipSpace();
			var count = 0;
			switch (Peek)
			{
				case '{':
					pos++;
					var obj = new NodeObject();
					while (Next('}', ref count))
					{
						if (Peek != '"') throw new FormatException("キーがありません");
						var key = ParseString();
						SkipSpace();
						if (Peek != ':') throw new FormatException("':' がありません");
						pos++;
						obj.Set(key, ParseValue());
					}
					return obj;

				case '[':
					pos++;
					var array = new NodeArray();
					while (Next(']', ref count))
					{
						array.Collection.Add(ParseValue());
					}
					return array;

				case '"':
					return new NodeStringValue(ParseString());
			}

			var start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '-' || text[pos] == '+' || text[pos] == '.')) pos++;
			var word = text.Substring(start, pos - start);
			switch (word)
			{
				case "true": return new NodeBoolValue(true);
				case "false": return new NodeBoolValue(false);
				case "null": return null;
			}
			return Number(word) ?? throw new FormatException("値が不正です : " + word);
		}

		/// <summary>
		/// 要素の前の ',' を読む。閉じ括弧まで来たら false
		/// </summary>
		private bool Next(char close, ref int count)
		{
			SkipSpace();
			if (count++ > 0)
			{
				if (Peek == ',')
				{
					pos++;
					SkipSpace();
				}
				else if (Peek != close)
				{
					throw new FormatException("',' がありません");
				}
			}

			if (Peek != close) return true;
			pos++;
			return false;
		}

		private string ParseString()
		{
			var sb = new StringBuilder();
			pos++;
			while (true)
			{
				if (pos >= text.Length) throw new FormatException("文字列が閉じていません");
				var c = text[pos++];
				if (c == '"') return sb.ToString();
				sb.Append(c == '\\' ? Unescape(text, ref pos) : c);
			}
		}

		/// <summary>
		/// '\' の次の文字から読む (ParserYaml と共用)
		/// </summary>
		internal static char Unescape(string text, ref int pos)
		{
			if (pos >= text.Length) throw new FormatException("エスケープが不正です");
			var c = text[pos++];
			switch (c)
			{
				case 'n': return '\n';
				case 't': return '\t';
				case 'r': return '\r';
				case 'b': return '\b';
				case 'f': return '\f';
				case '0': return '\0';
				case 'x': return Hex(text, ref pos, 2);
				case 'u': return Hex(text, ref pos, 4);
			}
			return c;
		}

		private static char Hex(string text, ref int pos, int length)
		{
			if (pos + length > text.Length
				|| !int.TryParse(text.AsSpan(pos, length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var code))
			{
				throw new FormatException("エスケープが不正です");
			}
			pos += length;
			return (char)code;
		}

		/// <summary>
		/// 数値として読めなければ null (ParserYaml と共用)
		/// </summary>
		internal static NodeNumberValue Number(string word)
		{
			if (word.Length > 0 && (char.IsAsciiDigit(word[0]) || "+-.".IndexOf(word[0]) >= 0) && char.IsAsciiDigit(word[^1])
				&& double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
			{
				return new NodeNumberValue(value);
			}
			return null;
		}
	}
}
