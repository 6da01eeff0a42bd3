/*
 * Splits a string into a list of pieces, runs converters over them and plays them in order.
 * Separate walks the elements once: the first registered separator whose IsFirstChar matches
 * parses a piece, and all other elements are gathered into plain text runs. Convert then replaces
 * pieces via ConvertList, and PlayInit must run before Play, which resumes from the stored
 * playingNode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace DalraDor.Text
{
	public enum SeparateType
	{
		Unknown,
		Comment,
		Text,
		KinsokuText,
		Space,
		Escape,
		Rubi,
		Tag,
		EnglishWord,
		Command,
		Param,
		Custom,
	}

	public class TextSeparator
	{
		public LinkedList<SeparateBase> SeparatedTexts { get; protected set; } = new LinkedList<SeparateBase>();
		public List<SeparateBase> SeparateList { get; protected set; } = new List<SeparateBase>();
		public List<TextConverterBase> ConvertList { get; protected set; } = new List<TextConverterBase>();

		private LinkedListNode<SeparateBase> playingNode = null;


		public TextSeparator()
		{
			Initialize();
		}

		//初期化
		protected virtual void Initialize()
		{
			SeparateList.Add(new SeparateKinsokuText());
			SeparateList.Add(new SeparateEscape());
			SeparateList.Add(new SeparateRubi());
			SeparateList.Add(new SeparateTag());
		}

		//文字列を解析
		public bool Separate(string text)
		{
			var enumerator = StringInfo.GetTextElementEnumerator(text);
			TextEnumerator texts = new TextEnumerator();

			while (enumerator.MoveNext())
			{
				texts.Add(enumerator.GetTextElement());
			}
			// Reset puts the cursor before the first element; Separate(TextEnumerator) then calls
			// MoveNext itself.
			texts.Reset();

			return Separate(texts);
		}

		//文字列を解析
		public bool Separate(TextEnumerator texts)
		{
			bool isErrorOccured = false;
			SeparatedTexts.Clear();

			SeparateText separateText = null;
			
			// This positions the cursor on the first element. Later the cursor is advanced only
			// for plain elements, and after SetText the loop reads whatever element SetText left
			// current.
			texts.MoveNext();
			while (true)
			{
				string str = texts.Current;

				if (str == null)
				{
					break;
				}

				SeparateBase newSeparater = null;
				foreach (SeparateBase s in SeparateList)
				{
					if (s.IsFirstChar(texts) == true)
					{
						newSeparater = s.CreateNewObject();
						break;
					}
				}

				if (newSeparater != null)
				{
					if (separateText != null)
					{
						AddSeparateText(separateText);
						separateText = null;
					}

					if ( newSeparater.SetText(this, texts) == false)
					{
						// A piece whose SetText fails is still added if it is enabled; only the
						// return value reports the failure.
						isErrorOccured = true;
					}

					AddSeparateText(newSeparater);

					if (newSeparater.Type == SeparateType.Tag)
					{
						SeparateTag separateTag = (SeparateTag)newSeparater;
						if (separateTag.IsExistCloseTag == false)
						{
							separateTag.MoveSeparateTexts(SeparatedTexts);
						}
					}
				}
				else
				{

					if ( separateText == null)
					{
						separateText = new SeparateText();
					}
					separateText.Add(str);

					if (texts.MoveNext() == false)
					{
						break;
					}
				}
			}

			AddSeparateText(separateText);
			separateText = null;

			return (!isErrorOccured);
		}

		//追加分析文字を追加
		private void AddSeparateText(SeparateBase separator)
		{
			if (separator == null || separator.IsEnable == false)
			{
				return;
			}
			SeparatedTexts.AddLast(separator);
		}

		//変換実行
		public void Convert()
		{
			Convert(SeparatedTexts, ConvertList);
		}

		//変換実行（内部）
		private void Convert(LinkedList<SeparateBase> separateList, List<TextConverterBase> convertList)
		{
			// Inner pieces of a closed tag are converted before the tag itself is offered to the
			// converters.
			SeparateEnumerator separateEnumerator = new SeparateEnumerator(separateList);
			foreach (SeparateBase s in separateEnumerator)
			{
				if (s.Type == SeparateType.Tag)
				{
					SeparateTag separateTag = (SeparateTag)s;
					if (separateTag.IsExistCloseTag)
					{
						Convert(separateTag.InnerTexts, convertList);
					}
				}

				List<SeparateBase> separatedList = null;
				foreach (TextConverterBase c in convertList)
				{
					// Only the first converter that returns a list applies to each piece; the
					// list's pieces take its place.
					separatedList = c.Convert(s);
					if (separatedList != null)
					{
						separateEnumerator.AddAfter(separatedList);
						separateEnumerator.RemoveCurrent();
						break;
					}
				}
			}
		}


		//実行準備
		public void PlayInit()
		{
			playingNode = SeparatedTexts.First;
			playingNode?.Value.PlayInit();
		}

		//実行
		public bool Play(CommandPlayerBase player, ref float time)
		{
			float initTime = time;
			bool isNeverStop = false;

			if (time < 0)
			{
				isNeverStop = true;
				time = 10f;
			}

			while (playingNode != null)
			{
				SeparateBase node = playingNode.Value;
				if (node.Play(player, ref time) == false)
				{
					if (isNeverStop == true)
					{
						time += 10f;
						continue;
					}
					return false;
				}
				playingNode = playingNode.Next;
				playingNode?.Value.PlayInit();
			}

			if ( isNeverStop == true )
			{
				time = initTime;
			}
			return true;
		}

		//TextEnumeratorへの変換
		public TextEnumerator ToText()
		{
			TextEnumerator textEnumerator = new TextEnumerator();
			foreach (SeparateBase s in SeparatedTexts)
			{
				textEnumerator.Add(s.ToText());
			}
			return textEnumerator;
		}

		//文字列に変換
		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (SeparateBase s in SeparatedTexts)
			{
				sb.Append(s.ToString());
			}
			return sb.ToString();
		}
	}
}
