/*
 * Holds a run of characters that matched no other separator; Add appends one element and marks the
 * piece ended.
 */
using UnityEngine;

namespace DalraDor.Text
{
	public class SeparateText : SeparateBase
	{
		public SeparateText() : base()
		{
			Type = SeparateType.Text;
			Text = new TextEnumerator();
		}

		public SeparateText(SeparateRubi rubi) : base()
		{
			Type = SeparateType.Text;
			Text = rubi.Text;
			IsEnd = true;
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateText();
		}

		//文字列を追加
		public void Add(string str)
		{
			Text.Add(str);
			IsEnd = true;
		}

		//文字列長取得
		public override int GetTextLength()
		{
			return Text.Count;
		}


		//TextEnumeratorへの変換
		public override TextEnumerator ToText()
		{
			return Text;
		}

		//文字列に変換
		public override string ToString()
		{
			return Text.ToString();
		}
	}
}
