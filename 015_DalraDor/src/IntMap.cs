/*
 * Wraps a Dictionary<int,int> in which missing keys read as 0 and whose contents can be replaced
 * by a copy of another map.
 */
using System.Collections.Generic;

namespace DalraDor
{
	/// <summary>
	/// <para>
	/// 整数のキーと値を格納するためのコレクション。
	/// スレッドセーフではないため、初期化は単一スレッドにて行うこと。
	/// </para>
	/// </summary>
	public class IntMap
	{
		public Dictionary<int,int> Collection { get; private set; }

		/// <summary>
		/// インスタンスを作成する。
		/// </summary>
		public IntMap()
		{
			this.Collection = new Dictionary<int,int>();
		}

		/// <summary>
		/// 格納した値を破棄する。
		/// </summary>
		public void Clear()
		{
			this.Collection.Clear();
		}

		/// <summary>
		/// 指定されたキーに値を設定する。
		/// </summary>
		public void Set(int bank, int val)
		{
			// Adds or overwrites, so setting a key twice keeps the last value.
			if (this.Collection.ContainsKey(bank))
			{
				this.Collection[bank] = val;
			}
			else
			{
				this.Collection.Add(bank, val);
			}
		}

		/// <summary>
		/// 指定されたキーの値を返す。存在しない場合は0を返す。
		/// </summary>
		public int Get(int bank)
		{
			if (this.Collection.ContainsKey(bank))
			{
				return this.Collection[bank];
			}
			// A stored 0 and a missing key cannot be told apart.
			return 0;
		}

		/// <summary>
		/// 別のコレクションから値をコピーする。
		/// </summary>
		public void CopyFrom(IntMap from)
		{
			if (from != null)
			{
				// A new dictionary is built, so later changes to the source do not show here; a
				// null source leaves the current values in place.
				Collection = new Dictionary<int, int>(from.Collection);
			}
		}

		/// <summary>
		/// 別のコレクションから値をコピーする。
		/// </summary>
		public void CopyFrom(Dictionary<int, int> from)
		{
			if (from != null)
			{
				Collection = new Dictionary<int, int>(from);
			}
		}
	};
}
