/*
 * Node types that ParserJson and ParserYaml build: NodeObject and NodeArray hold children, and the
 * leaves hold a string, a number read back as a truncated int, or a bool. NodeObject keeps its
 * pairs in a list in source order, so key lookups are linear scans.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Utility
{
	/// <summary>
	/// ParserJson / ParserYaml が作るツリーの要素の基底。
	/// JSON の null や YAML の空の値は要素を作らず null になる。
	/// </summary>
	public abstract class NodeToken
	{
	}

	/// <summary>
	/// 名前で子を引けるノード
	/// </summary>
	public abstract class NodeContainer : NodeToken
	{
		public abstract IEnumerable<string> Keys { get; }

		/// <summary>
		/// 無いキーは null
		/// </summary>
		public abstract NodeToken this[string key] { get; }
	}

	/// <summary>
	/// オブジェクト (YAML のマッピング)。Collection は書かれた順に並ぶ。
	/// </summary>
	public class NodeObject : NodeContainer
	{
		public List<KeyValuePair<string, NodeToken>> Collection { get; } = new List<KeyValuePair<string, NodeToken>>();

		public override IEnumerable<string> Keys => Collection.Select(pair => pair.Key);

		/// <summary>
		/// Find gives default(KeyValuePair) when no key matches, whose Value is null, so a missing
		/// key reads as null, just like a key set to null.
		/// </summary>
		public override NodeToken this[string key] => Collection.Find(pair => pair.Key == key).Value;

		/// <summary>
		/// 同じキーが再び出てきた場合は最初の位置のまま値を置き換える
		/// </summary>
		internal void Set(string key, NodeToken value)
		{
			var pair = new KeyValuePair<string, NodeToken>(key, value);
			// Keys a, b, then a again leave the list as [a (new value), b].
			var index = Collection.FindIndex(p => p.Key == key);
			if (index < 0) Collection.Add(pair);
			else Collection[index] = pair;
		}
	}

	/// <summary>
	/// 配列 (YAML のシーケンス)
	/// </summary>
	public class NodeArray : NodeToken, IEnumerable<NodeToken>
	{
		public List<NodeToken> Collection { get; } = new List<NodeToken>();

		public int Count => Collection.Count;

		public NodeToken this[int index] => Collection[index];

		public IEnumerator<NodeToken> GetEnumerator() => Collection.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class NodeStringValue : NodeToken
	{
		public string StringValue { get; }

		public NodeStringValue(string value)
		{
			StringValue = value;
		}
	}

	public class NodeNumberValue : NodeToken
	{
		/// <summary>
		/// Read only through IntValue, whose cast drops the fraction toward zero: 2.7 gives 2 and
		/// -2.7 gives -2.
		/// </summary>
		private readonly double value;

		/// <summary>
		/// 小数部は切り捨て
		/// </summary>
		public int IntValue => (int)value;

		public NodeNumberValue(double value)
		{
			this.value = value;
		}
	}

	public class NodeBoolValue : NodeToken
	{
		public bool BoolValue { get; }

		public NodeBoolValue(bool value)
		{
			BoolValue = value;
		}
	}
}
