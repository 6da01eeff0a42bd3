/*
 * Holds a string as a list of elements with a cursor that starts at -1 before the first element
 * and is clamped to Count past the last. The enumerator interfaces reset and return the object
 * itself, so a foreach moves, and shares, the same cursor as any other reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace DalraDor.Text
{
	public class TextEnumerator : IEnumerator<string>, IEnumerable<string>, IEnumerator
	{
		private int currentIndex = -1;
		private List<string> Text;


		//インデックスが正常な値か
		public bool IsValidIndex
		{
			get
			{
				if(currentIndex < 0 || currentIndex >= Text.Count) return false; else return true;
			}
		}

		//終端か
		public bool IsEnd
		{
			get
			{
				return (currentIndex >= Text.Count);
			}
		}

		//文字数
		public int Count
		{
			get
			{
				return Text.Count;
			}
		}

		//現在のカーソルを取得
		public int CurrentIndex
		{
			get
			{
				return currentIndex;
			}
		}

		//最後の文字か
		public bool IsLastChar
		{
			get
			{
				return (currentIndex + 1 == Text.Count);
			}
		}

		//現在の位置の文字
		public string Current
		{
			get
			{
				return IsValidIndex ? Text[currentIndex] : null;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}

		//次の文字
		public string Next
		{
			get
			{
				int i = currentIndex + 1;
				return (i < Text.Count) ? Text[i] : null;
			}
		}

		//次の文字に進める
		public bool MoveNext()
		{
			// Past the end the cursor stays at Count, so repeated calls keep IsEnd true and
			// Current null.
			if (++currentIndex < Text.Count)
			{
				return true;
			}
			else
			{
				currentIndex = Text.Count;
				return false;
			}
		}

		//最初の位置に戻す
		public void Reset()
		{
			currentIndex = -1;
		}

		//開放
		void IDisposable.Dispose()
		{
		}

		//for foreach（代理 GetEnumerator）
		public IEnumerator<string> GetEnumerator()
		{
			Reset();
			return this;
		}

		//for foreach（代理 IEnumerable.GetEnumerator）
		IEnumerator IEnumerable.GetEnumerator()
		{
			Reset();
			return this;
		}

		public TextEnumerator()
		{
			Text = new List<string>();
		}

		public TextEnumerator(string[] strs)
		{
			Text = new List<string>(strs);
		}

		public TextEnumerator(IList<string> strs)
		{
			Text = new List<string>(strs);
		}

		public TextEnumerator(string str)
		{
			// Splits the string into text elements, so a base character with combining marks, or a
			// surrogate pair, stays one element.
			var enumerator = StringInfo.GetTextElementEnumerator(str);

			Text = new List<string>();
			while (enumerator.MoveNext())
			{
				Text.Add(enumerator.GetTextElement());
			}
		}

		public void Clear()
		{
			Text.Clear();
			Reset();
		}

		//文字列を追加
		public void Add(string str)
		{
			Text.Add(str);
		}

		//文字列を追加
		public void Add(TextEnumerator text)
		{
			// The foreach resets text's cursor, and it is reset again afterwards, so text is left
			// at its start.
			foreach (string str in text)
			{
				Text.Add(str);
			}
			text.Reset();
		}

		//文字列の連結
		public string Concat()
		{
			return string.Concat(Text);
		}

		//文字列に変換
		public override string ToString()
		{
			return Concat();
		}

		//リストの数を数値に合わせて増減させる（余った部分は戻して繰り返す）
		public void RepeatToCount(int count)
		{
			int start = 0;
			int oldCount = Text.Count;
			if (oldCount == 0)
			{
				//Do Nothing
			}
			else if (oldCount > count)
			{
				Text.RemoveRange(count, oldCount - count);
			}
			else
			{
				int i = start;
				while (Text.Count < count)
				{
					Add(Text[i++]);
					if (i >= oldCount)
					{
						i = start;
					}
				}
			}
		}

		//カーソルを移動
		public bool Seek(int index)
		{
			// Any index outside 0..Count-1, negative ones included, leaves the cursor at Count and
			// returns false.
			currentIndex = index;
			if (IsValidIndex)
			{
				return true;
			}
			currentIndex = Text.Count;
			return false;
		}

		//カーソルを移動
		public bool Skip(int count = 1)
		{
			return this.Seek(currentIndex + count);
		}

		//指定範囲の文字列を切り出す
		public List<string> GetRange(int left, int count)
		{
			// Returns null for an empty, negative or over-long range.
			int right = left + count;
			if (left < right && left >= 0 && right <= Text.Count)
			{
				return Text.GetRange(left, count);
			}
			return null;
		}

		//指定範囲の文字列を切り出す
		public List<string> GetRange(int left)
		{
			return GetRange(left, currentIndex - left);
		}
	}
}
