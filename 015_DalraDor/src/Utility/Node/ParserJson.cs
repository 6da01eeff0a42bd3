using System.Collections.Generic;
using DalraDor.JsonDictionary;

namespace DalraDor.Utility
{
	/// <summary>
	/// JSON を Node のツリーにする。読むのは JsonReader (.jsonc の // と /* */ のコメント、末尾のカンマも読める)。
	/// </summary>
	public class ParserJson
	{
		/// <summary>
		/// 書式エラー、またはルートがオブジェクトでない場合は null
		/// </summary>
		public static NodeObject ParseJson(string text) => JsonReader.Read(text) is JsonObject obj ? (NodeObject)ToNode(obj) : null;

		/// <summary>
		/// JSON の null は null
		/// </summary>
		private static NodeToken ToNode(JsonToken token)
		{
			switch (token)
			{
				case JsonObject obj:
					var node = new NodeObject();
					foreach (var pair in obj.Pairs) node.Collection.Add(new KeyValuePair<string, NodeToken>(pair.Key, ToNode(pair.Value)));
					return node;
				case JsonArray array:
					var list = new NodeArray();
					foreach (var item in array.Items) list.Collection.Add(ToNode(item));
					return list;
				case JsonValue value:
					if (value.Value is string s) return new NodeStringValue(s);
					if (value.Value is bool b) return new NodeBoolValue(b);
					return new NodeNumberValue((double)value.Value);
			}
			return null;
		}
	}
}
