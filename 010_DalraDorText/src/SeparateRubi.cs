/*
 * Parses a bracketed piece that starts at "[": characters before a "/" or ":" go to Text, those
 * after it go to RubiText, the separator picks Rubi or Dot mode, and "]" sets IsEnd.
 */
using UnityEngine;

namespace DalraDor.Text
{
	public class SeparateRubi : SeparateBase
	{
		public enum ModeType
		{
			TextOnly,
			Rubi,
			Dot,
			Error,
		}

		public TextEnumerator RubiText { get; protected set; }

		public ModeType Mode { get; protected set; } = ModeType.TextOnly;


		public SeparateRubi() : base()
		{
			Type = SeparateType.Rubi;
			Text = new TextEnumerator();
			RubiText = new TextEnumerator();
		}

		public void SetMode(ModeType mode)
		{
				Mode = mode;
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateRubi();
		}

		public override bool IsFirstChar(string str)
		{
			return (str == "[");
		}

		protected override bool SetNextText(string str)
		{
			switch(str)
			{
			case "]":
				IsEnd = true;
				return true;
			case "/":
				if(Mode == ModeType.TextOnly)
				{
					Mode = ModeType.Rubi;
					return true;
				}
				break;
			case ":":
				if(Mode == ModeType.TextOnly)
				{
					Mode = ModeType.Dot;
					return true;
				}
				break;
			default:
				if(Mode == ModeType.TextOnly)
				{
					Text.Add(str);
				}
				else
				{
					RubiText.Add(str);
				}
				return true;
			}

			Mode = ModeType.Error;
			return true;
		}

		public void RubiAdd(TextEnumerator text)
		{
			RubiText.Add(text);
		}

		public override int GetTextLength()
		{
			return Text.Count;
		}

		public override TextEnumerator ToText()
		{
			return Text;
		}

		public override string ToString()
		{
			switch (Mode)
			{
			case ModeType.TextOnly:
				return "[" + Text.ToString() + "]";
			case ModeType.Rubi:
				return "[" + Text.ToString() + "/" + RubiText.ToString() + "]";
			case ModeType.Dot:
				return "[" + Text.ToString() + ":" + RubiText.ToString() + "]";
			default:
				return "";
			}
		}
	}
}
