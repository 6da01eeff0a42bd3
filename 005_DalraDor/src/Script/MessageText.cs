/*
 * Stores a speaker name and message lines in TextData's list. Slot 0 always holds the name, text
 * starts at slot 1, and CurrentLine marks the slot written last.
 */
using System;

namespace DalraDor.Script
{
	public class MessageText : TextData
	{
		public string NameText => this[0];

		public string Text(int index)
		{
			return this[index];
		}

		/// <summary>
		/// Indexed writes outside 0 to 19 are ignored.
		/// </summary>
		protected int MaxTextIndex = 20;

		public MessageText()
		{
		}

		public void Clear()
		{
			textData.Clear();
			CurrentLine = 0;
		}

		public virtual void SetName(string text)
		{
			CurrentLine = 0;

			// 名前は常に0番目
			if (textData.Count > 0)
			{
				// 0番目にあったら名前を更新
				textData[0] = text;
			}
			else
			{
				// 文章は無く名前のみ来た
				textData.Add(text);
			}
		}

		/// <summary>
		/// On an empty list, slot 0 is first reserved with "", so the first text always lands in
		/// slot 1.
		/// </summary>
		public virtual void AddText(string text)
		{
			// 名前は最初に設定
			if (textData.Count == 0)
			{
				// 名前だけは最初の行に
				textData.Add("");
			}

			CurrentLine = textData.Count;
			textData.Add(text);
		}

		/// <summary>
		/// Overwrites an existing slot or pads with "" up to it: on an empty list, AddText(3, "x")
		/// gives ["", "", "", "x"]. Index 0 replaces the name.
		/// </summary>
		public virtual void AddText(int index, string text)
		{
			if (!(0 <= index && index < MaxTextIndex))
			{
				return;
			}

			CurrentLine = index;

			if (textData.Count > index)
			{
				textData[index] = text;
			}
			else
			{
				// 空のデータを挿入
				while (textData.Count < index)
				{
					textData.Add("");
				}

				textData.Add(text);
			}
		}

		public virtual void SetNameAndText(string name, string text)
		{
			Clear();

			SetName(name);
			AddText(text);
		}
	}
}
