/*
 * Parses a markup-style tag from "<": the header collects a name, parameters and an optional
 * quoted text, then the content up to a matching close tag is parsed into InnerTexts with the
 * parent's separator list, nesting further tags. SetNextText dispatches on Mode, and the private
 * index fields record where the header, the content and the current close tag began so the source
 * cursor can be rewound. A mismatched close tag or the end of the source ends the tag without
 * IsExistCloseTag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace DalraDor.Text
{
	public class SeparateTag : SeparateBase
	{
		public enum ModeType
		{
			OpenTag,
			TagText,
			TagParam,
			Inner,
			CloseTag,
			CommentTag,
			End,
			Error,
		}

		/// <summary>
		/// Holds a parameter value in TagParam mode and is reused for the close tag's name in
		/// CloseTag mode.
		/// </summary>
		private TextEnumerator ParamText;
		private int tagTextIndex;
		private int tagParamIndex;

		public TextEnumerator TagName { get; protected set; }
		public TextEnumerator TagText { get; protected set; }
		public Dictionary<string, string> TagParams { get; protected set; }
		public LinkedList<SeparateBase> InnerTexts { get; protected set; }

		public bool IsExistCloseTag { get; protected set; } = false;
		public bool IsCommentTag { get; protected set; } = false;


		private ModeType Mode = ModeType.OpenTag;
		/// <summary>
		/// Source index where the content began; it is -1 until Inner mode first runs, and the
		/// cursor is rewound here when the source ends without a close tag.
		/// </summary>
		private int innerTextIndex = -1;
		/// <summary>
		/// Source index of a "&lt;" met inside the content, or of a stray close tag's own start;
		/// while it is set, OpenTag mode treats the next character as belonging to that inner tag.
		/// </summary>
		private int innerTagOpenIndex = -1;

		private bool isExistSpace = false;
		private bool isErrorName = false;
		private bool isWaitError = false;
		/// <summary>
		/// When set, characters are skipped until this one arrives: blanks silently, others with a
		/// single warning unless isWaitError is already true.
		/// </summary>
		private string waitChar = null;
		private string bracketChar = null;
		private string paramName = null;
		private LinkedListNode<SeparateBase> playingNode = null;


		public SeparateTag() : base()
		{
			Type = SeparateType.Tag;
			TagName = new TextEnumerator();
			TagText = new TextEnumerator();
			TagParams = new Dictionary<string, string>();
			Text = null;
			InnerTexts = new LinkedList<SeparateBase>();
			ParamText = new TextEnumerator();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateTag();
		}

		public override bool IsFirstChar(string str)
		{
			return (str == "<");
		}

		protected override bool SetNextText(string str)
		{
			if (waitChar != null)
			{
				if (waitChar == str)
				{
					waitChar = null;
					return true;
				}
				else if (IsSpace(str))
				{
					return true;
				}
				else
				{
					if (isWaitError == false)
					{
						SetWarning("タグ内に無効な文字があります");
						isWaitError = true;
					}
					return true;
				}
			}

			switch (Mode)
			{
			case ModeType.OpenTag:
				return SetNextText_OpenTag(str);
			case ModeType.TagParam:
				return SetNextText_TagParam(str);
			case ModeType.TagText:
				return SetNextText_TagText(str);
			case ModeType.Inner:
				return SetNextText_InnerTag();
			case ModeType.CloseTag:
				return SetNextText_CloseTag(str);
			case ModeType.CommentTag:
				return SetNextText_Comment(str);
			case ModeType.End:
				return false;
			}

			return false;
		}

		private void SetWaitChar(string ch, bool isError = false)
		{
			waitChar = ch;
			isWaitError = isError;
		}

		private bool SetNextText_OpenTag(string str)
		{
			// A "<" met in the content: "/" starts the close tag, and anything else rewinds to
			// that "<" so Inner mode parses it as a nested piece.
			if (innerTagOpenIndex >= 0)
			{
				if (str == "/")
				{
					Mode = ModeType.CloseTag;
					ParamText.Clear();
					isExistSpace = false;
					return true;
				}

				SrcText.Seek(innerTagOpenIndex);
				Mode = ModeType.Inner;
				return true;
			}
			else
			{
				if (str == "/")
				{
					// A close tag with an empty TagName is disabled and records its own start, so
					// on ">" CloseTag mode rewinds there and returns false, leaving the enclosing
					// tag to match it.
					if (TagName.Count == 0)
					{
						innerTagOpenIndex = StartIndex;
						IsEnable = false;
						Mode = ModeType.CloseTag;
						ParamText.Clear();
						isExistSpace = false;
						return true;
					}
					else if (SrcText.Next == ">")
					{
						Mode = ModeType.End;
						EndIndex = SrcText.CurrentIndex + 2;
						SrcText.MoveNext();
						IsEnd = true;
						return true;
					}
				}

				if (str == ">")
				{
					Mode = ModeType.Inner;
					return true;
				}
				else if (str == "\"" || str == "'")
				{
					tagTextIndex = SrcText.CurrentIndex;
					Mode = ModeType.TagText;
					bracketChar = str;
					return true;
				}
				else if (IsSpace(str))
				{
					isExistSpace = true;
					return true;
				}
				else if (isExistSpace == true)
				{
					tagTextIndex = SrcText.CurrentIndex;
					TagText.Add(str);
					Mode = ModeType.TagText;
					bracketChar = null;
					isErrorName = false;
					return true;
				}
				else
				{
					if (TagName.Count == 0)
					{
						if (str == "!")
						{
							Mode = ModeType.CommentTag;
							return true;
						}
					}

					if (IsLetter(str) == false)
					{
						if (isErrorName == false)
						{
							SetError("タグ名として無効な文字があります");
							isErrorName = true;
						}
					}

					TagName.Add(str);
					return true;
				}
			}
		}

		private bool SetNextText_TagText(string str)
		{
			switch (str)
			{
			case "\"":
			case "'":
				if (bracketChar == null || bracketChar == str)
				{
					if (bracketChar == null)
					{
						SetWarning("タグ内のテキストの先頭に" + str + "がありません", tagTextIndex);
					}
					Mode = ModeType.Inner;
					SetWaitChar(">");
					return true;
				}
				break;
			case ">":
				if (bracketChar != null)
				{
					SetWarning("タグ内のテキストが" + bracketChar + "で閉じられていません");
				}
				else
				{
					SetWarning("タグ内のテキストが括弧で括られていません", tagTextIndex);
				}
				Mode = ModeType.Inner;
				return true;
			case "=":
				if (bracketChar == null)
				{
					paramName = TagText.ToString();
					TagText.Clear();
					ParamText.Clear();
					bracketChar = null;
					tagParamIndex = SrcText.CurrentIndex + 1;
					Mode = ModeType.TagParam;
					return true;
				}
				break;
			}

			if (bracketChar == null)
			{
				if (IsLetterOrDigit(str) == false)
				{
					if (isErrorName == false)
					{
						SetError("パラメータ名として無効な文字があります");
						isErrorName = true;
					}
				}
			}
			TagText.Add(str);
			return true;
		}

		private bool SetNextText_TagParam(string str)
		{
			switch (str)
			{
			case "\"":
			case "'":
				if (bracketChar != null)
				{
					if (bracketChar == str)
					{
						SetTagParam();
						Mode = ModeType.OpenTag;
						return true;
					}
				}
				else if (ParamText.Count == 0)
				{
					bracketChar = str;
					return true;
				}
				else
				{
					SetWarning($"タグパラメータの先頭に{str}がありません", tagParamIndex);
					bracketChar = str;
					SetTagParam();
					Mode = ModeType.OpenTag;
					return true;
				}
				break;
			case ">":
				if(bracketChar == null)
				{
					SetTagParam();
					Mode = ModeType.Inner;
					return true;
				}
				break;
			}

			ParamText.Add(str);
			return true;
		}

		private bool SetNextText_CloseTag(string str)
		{
			if (str == ">")
			{
				if (IsEnable == false || CheckTagName() == false)
				{
					EndIndex = SrcText.CurrentIndex + 1;
					SrcText.Seek(innerTagOpenIndex);
					IsOK = true;
					return false;
				}

				Mode = ModeType.End;
				EndIndex = SrcText.CurrentIndex + 1;
				IsExistCloseTag = true;
				IsEnd = true;
				return true;
			}
			else if (IsSpace(str))
			{
				isExistSpace = true;
				return true;
			}
			else if(isExistSpace == true)
			{
				SetWarning("閉じタグの中に、余分な文字があります", innerTagOpenIndex);
				SetWaitChar(">", true);
				return true;
			}
			else
			{
				if (IsLetter(str) == false)
				{
					if (isErrorName == false)
					{
						SetError("タグ名として無効な文字があります");
						isErrorName = true;
					}
				}
				ParamText.Add(str);
				return true;
			}
		}

		private bool SetNextText_Comment(string str)
		{
			switch (str)
			{
			case "!":
				if (SrcText.Next == ">")
				{
					SrcText.MoveNext();
					SrcText.MoveNext();
					SetComment();
					return false;
				}
				break;
			case ">":
				SrcText.MoveNext();
				SetComment();
				return false;
			}

			if (Text == null)
			{
				Text = new TextEnumerator();
			}
			Text.Add(str);
			return true;
		}

		private void SetComment()
		{
			IsCommentTag = true;
			IsEnd = true;
			IsOK = true;
			TagName = new TextEnumerator("comment");
		}

		private bool SetNextText_InnerTag()
		{
			if (innerTextIndex < 0)
			{
				innerTextIndex = SrcText.CurrentIndex;
			}

			TextEnumerator srcText = SrcText;
			SeparateText separateText = null;

			while (true)
			{
				string str = srcText.Current;
				SeparateBase newSeparater = null;
				foreach (SeparateBase s in Parent.SeparateList)
				{
					if (s.IsFirstChar(str) == true)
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

					if (newSeparater.SetText(Parent, srcText) == false)
					{
						break;
					}

					AddSeparateText(newSeparater);

					// A nested tag without a close tag stays as an entry here, and its own inner
					// pieces are moved to follow it.
					if (newSeparater.Type == SeparateType.Tag)
					{
						SeparateTag separateTag = (SeparateTag)newSeparater;
						if (separateTag.IsExistCloseTag == false)
						{
							separateTag.MoveSeparateTexts(InnerTexts);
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

					if (srcText.MoveNext() == false)
					{
						break;
					}
				}
			}

			AddSeparateText(separateText);
			separateText = null;

			// Stopping at "<" means a close tag or a rewound inner tag comes next, so the header
			// parser takes over again in OpenTag mode.
			if (SrcText.IsEnd == false)
			{
				string str = SrcText.Current;
				if (str == "<")
				{
					innerTagOpenIndex = SrcText.CurrentIndex;
					Mode = ModeType.OpenTag;
					return true;
				}
			}

			// The source ended: the tag gets no close tag, and the cursor goes back to where the
			// content began.
			EndIndex = SrcText.CurrentIndex;
			SrcText.Seek(innerTextIndex);
			IsOK = true;
			return false;
		}

		private bool CheckTagName()
		{
			string openName = TagName.ToString().ToLower();
			string closeName = ParamText.ToString().ToLower();
			return (openName == closeName);
		}

		private bool SetTagParam()
		{
			string pValue = ParamText.ToString();
			bool isValidName = (string.IsNullOrWhiteSpace(paramName) == false);
			bool isValidValue = (string.IsNullOrWhiteSpace(pValue) == false);
			if (isValidName && isValidValue)
			{
				TagParams[paramName] = pValue;
				return true;
			}
			else
			{
				if (!isValidName)
				{
					SetWarning("タグ内のパラメータ名が空です", tagTextIndex);
				}
				if (!isValidValue)
				{
					SetWarning("タグ内のパラメータの中身が空です", tagParamIndex);
				}
				return false;
			}
		}

		private void AddSeparateText(SeparateBase separator)
		{
			if (separator == null || separator.IsEnable == false)
			{
				return;
			}
			InnerTexts.AddLast(separator);
		}

		public void MoveSeparateTexts(LinkedList<SeparateBase> dst)
		{
			foreach (SeparateBase s in InnerTexts)
			{
				dst.AddLast(s);
			}
			InnerTexts.Clear();
		}

		public override void PlayInit()
		{
			playingNode = InnerTexts.First;
			playingNode?.Value.PlayInit();
		}

		public override bool Play(CommandPlayerBase player, ref float time)
		{
			while (playingNode != null)
			{
				SeparateBase node = playingNode.Value;
				if (node.Play(player, ref time) == false)
				{
					return false;
				}
				playingNode = playingNode.Next;
				playingNode?.Value.PlayInit();
			}
			return true;
		}

		//文字列長取得
		public override int GetTextLength()
		{
			int length = 0;
			foreach (SeparateBase s in InnerTexts)
			{
				length += s.TextLength;
			}
			return length;
		}

		//TextEnumeratorへの変換
		public override TextEnumerator ToText()
		{
			TextEnumerator textEnumerator = new TextEnumerator();
			foreach (SeparateBase s in InnerTexts)
			{
				textEnumerator.Add(s.ToText());
			}
			return textEnumerator;
		}

		//文字列に変換
		public override string ToString()
		{
			if (IsCommentTag)
			{
				return "<!--" + Text.ToString() + "-->";
			}

			StringBuilder sb = new StringBuilder();
			string name = TagName.ToString().ToUpper();
			sb.Append("<" + name);

			if (TagParams != null)
			{
				foreach (KeyValuePair<string, string> pair in TagParams)
				{
					sb.Append(" " + pair.Key.ToUpper() + "='" + pair.Value + "'");
				}
			}

			if (TagText.Count > 0)
			{
				sb.Append(" \"" + TagText.ToString() + "\">");
			}
			else
			{
				sb.Append(">");
			}

			if (IsExistCloseTag)
			{
				foreach (SeparateBase s in InnerTexts)
				{
					sb.Append(s.ToString());
				}
				sb.Append("</" + name + ">");
			}
			return sb.ToString();
		}
	}
}
