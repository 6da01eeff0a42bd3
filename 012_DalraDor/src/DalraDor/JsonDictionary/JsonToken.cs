/*
 * Parses JSON text into a tree of JsonToken nodes and writes such a tree back out as compact JSON
 * text. JsonReader.Read walks the text once with a single cursor. ReadValue dispatches on the next
 * character and recurses for objects and arrays. Any FormatException thrown anywhere in that walk
 * turns into a null result. Strings, doubles and booleans all become JsonValue, and null becomes
 * JsonNullValue. Writing goes the other way: each node's Write appends itself to one shared
 * StringBuilder, and containers call Write on their children, so ToString on the root yields the
 * whole document.
 */
namespace DalraDor.JsonDictionary
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text;

  /// <summary>Json.ParseJson が作るツリーの要素。ToString は値そのもの (オブジェクト・配列は JSON テキスト)</summary>
  public abstract class JsonToken
  {
    internal abstract void Write(StringBuilder sb);

    public override string ToString()
    {
      var sb = new StringBuilder();
      Write(sb);
      return sb.ToString();
    }
  }

  public class JsonNullValue : JsonToken
  {
    internal override void Write(StringBuilder sb) => sb.Append("null");
  }

  /// <summary>文字列・数値 (double)・真偽値</summary>
  public class JsonValue : JsonToken
  {
    private readonly object value;

    internal JsonValue(object value)
    {
      this.value = value;
    }

    /// <summary>string・double・bool</summary>
    public object Value => value;

    /// <summary>
    /// Gives bare text with no quotes or escapes, which Write uses for numbers and booleans.
    /// InvariantCulture keeps a double such as 1.5 as "1.5" whatever the current culture is.
    /// </summary>
    public override string ToString() => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

    internal override void Write(StringBuilder sb)
    {
      // Only strings are quoted and escaped; every other value is written through ToString.
      if (!(value is string s))
      {
        sb.Append(ToString());
        return;
      }

      sb.Append('"');
      foreach (var c in s)
      {
        switch (c)
        {
          case '"': sb.Append("\\\""); break;
          case '\\': sb.Append("\\\\"); break;
          case '\n': sb.Append("\\n"); break;
          case '\r': sb.Append("\\r"); break;
          case '\t': sb.Append("\\t"); break;
          default:
            if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
            break;
        }
      }
      sb.Append('"');
    }
  }

  public class JsonArray : JsonToken
  {
    public readonly List<JsonToken> Items = new List<JsonToken>();

    internal override void Write(StringBuilder sb)
    {
      sb.Append('[');
      for (int i = 0; i < Items.Count; i++)
      {
        if (i > 0) sb.Append(',');
        Items[i].Write(sb);
      }
      sb.Append(']');
    }
  }

  public class JsonObject : JsonToken
  {
    private readonly Dictionary<string, JsonToken> values = new Dictionary<string, JsonToken>();

    /// <summary>書かれた順 (同じキーは最初の位置)</summary>
    public IEnumerable<KeyValuePair<string, JsonToken>> Pairs => values;

    /// <summary>無いキーは null</summary>
    public JsonToken this[string key] => values.TryGetValue(key, out var value) ? value : null;

    /// <summary>同じキーがあれば置き換える</summary>
    public void Add(string key, JsonToken value)
    {
      values[key] = value;
    }

    /// <summary>"/" 区切りのパス (例 "ConfigFiles/a.json/list/0") で値を探す。配列は番号で引く。見つからなければ null</summary>
    public JsonToken Find(string path)
    {
      JsonToken token = this;
      // Empty segments are dropped, so "a//b" finds the same value as "a/b", and an empty path
      // returns this object. Each step must fit the current node: a name on an object, or an
      // in-range index on an array. A step on a leaf value, or a miss, ends the search with null.
      foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
      {
        if (token is JsonObject obj) token = obj[name];
        else if (token is JsonArray array && int.TryParse(name, out var index) && index >= 0 && index < array.Items.Count) token = array.Items[index];
        else token = null;

        if (token == null) return null;
      }
      return token;
    }

    internal override void Write(StringBuilder sb)
    {
      sb.Append('{');
      var first = true;
      foreach (var pair in values)
      {
        if (!first) sb.Append(',');
        first = false;
        // Keys go through the same quoting and escaping as string values.
        new JsonValue(pair.Key).Write(sb);
        sb.Append(':');
        pair.Value.Write(sb);
      }
      sb.Append('}');
    }
  }

  /// <summary>JSON テキストを JsonToken のツリーにする。// と /* */ のコメント、末尾のカンマも読める (ParserJson と共用)</summary>
  public class JsonReader
  {
    private readonly string text;
    private int pos;

    private JsonReader(string text)
    {
      this.text = text;
    }

    /// <summary>書式エラーの場合は null</summary>
    public static JsonToken Read(string text)
    {
      if (text == null) return null;

      var reader = new JsonReader(text);
      try
      {
        var root = reader.ReadValue();
        reader.SkipSpace();
        // Anything after the root value other than whitespace or comments, such as the second
        // number in "1 2", makes the whole read fail.
        return reader.pos == text.Length ? root : null;
      }
      catch (FormatException)
      {
        return null;
      }
    }

    /// <summary>
    /// '\0' marks the end of the text. It matches no case in ReadValue and no close bracket in
    /// Next, so a document that is cut off ends in a FormatException.
    /// </summary>
    private char Peek => pos < text.Length ? text[pos] : '\0';

    /// <summary>
    /// CompareOrdinal compares only the part of the text that is left, so a pattern longer than the
    /// remaining text simply fails to match.
    /// </summary>
    private bool At(string s) => string.CompareOrdinal(text, pos, s, 0, s.Length) == 0;

    private void SkipSpace()
    {
      while (pos < text.Length)
      {
        // A byte order mark is skipped like whitespace, both here and between any tokens. A line
        // comment runs up to the newline, and the next pass skips that newline.
        if (char.IsWhiteSpace(text[pos]) || text[pos] == '\uFEFF') pos++;
        else if (At("//")) { while (pos < text.Length && text[pos] != '\n') pos++; }
        else if (At("/*"))
        {
          var end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
          // An unclosed block comment makes the whole text unreadable.
          if (end < 0) throw new FormatException();
          pos = end + 2;
        }
        else break;
      }
    }

    private JsonToken ReadValue()
    {
      SkipSpace();
      // count is passed to Next in the loops below, so Next can tell the first element from later
      // ones.
      var count = 0;
      switch (Peek)
      {
        case '{':
          pos++;
          var obj = new JsonObject();
          while (Next('}', ref count))
          {
            if (Peek != '"') throw new FormatException();
            var key = ReadString();
            SkipSpace();
            if (Peek != ':') throw new FormatException();
            pos++;
            obj.Add(key, ReadValue());
          }
          return obj;

        case '[':
          pos++;
          var array = new JsonArray();
          while (Next(']', ref count)) array.Items.Add(ReadValue());
          return array;

        case '"':
          return new JsonValue(ReadString());
      }

      // Anything else is read as one word made of letters, digits, signs and dots. An empty word,
      // such as the one at a stray ',' or '}', throws. So does a word that is neither a keyword
      // nor a number.
      var start = pos;
      while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '-' || text[pos] == '+' || text[pos] == '.')) pos++;
      var word = text.Substring(start, pos - start);
      switch (word)
      {
        case "true": return new JsonValue(true);
        case "false": return new JsonValue(false);
        case "null": return new JsonNullValue();
      }
      return new JsonValue(Number(word) ?? throw new FormatException());
    }

    /// <summary>数値として読めなければ null (ParserYaml と共用)</summary>
    public static double? Number(string word)
    {
      // The first character must be a digit, sign or dot, and the last must be a digit. So "1e5"
      // and "-.5" pass, but "1.", "NaN" and "Infinity" do not.
      if (word.Length > 0 && (char.IsAsciiDigit(word[0]) || "+-.".IndexOf(word[0]) >= 0) && char.IsAsciiDigit(word[^1])
        && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
      {
        return number;
      }
      return null;
    }

    /// <summary>要素の前の ',' を読む。閉じ括弧まで来たら false</summary>
    private bool Next(char close, ref int count)
    {
      SkipSpace();
      // From the second element on, a comma must come first. A comma followed directly by the
      // close bracket is accepted, so "[1,]" reads as one element.
      if (count++ > 0)
      {
        if (Peek == ',')
        {
          pos++;
          SkipSpace();
        }
        else if (Peek != close)
        {
          throw new FormatException();
        }
      }

      if (Peek != close) return true;
      pos++;
      return false;
    }

    private string ReadString()
    {
      var sb = new StringBuilder();
      // Skips the opening quote. The string runs to the next unescaped quote, and raw line breaks
      // inside it are kept as they are.
      pos++;
      while (true)
      {
        if (pos >= text.Length) throw new FormatException();
        var c = text[pos++];
        if (c == '"') return sb.ToString();
        sb.Append(c == '\\' ? Unescape(text, ref pos) : c);
      }
    }

    /// <summary>'\' の次の文字から読む (ParserYaml と共用)</summary>
    public static char Unescape(string text, ref int pos)
    {
      if (pos >= text.Length) throw new FormatException();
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
      // Any other escaped character stands for itself, which covers \", \\ and \/.
      return c;
    }

    private static char Hex(string text, ref int pos, int length)
    {
      if (pos + length > text.Length
        || !int.TryParse(text.AsSpan(pos, length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var code))
      {
        throw new FormatException();
      }
      pos += length;
      return (char)code;
    }
  }
}
