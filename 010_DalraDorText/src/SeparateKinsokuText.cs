/*
 * Groups a run of characters from a fixed list into one piece: a listed character starts it, each
 * following listed one is appended, and the first unlisted one sets IsEnd and is refused.
 */
using UnityEngine;

namespace DalraDor.Text
{
	public class SeparateKinsokuText : SeparateBase
	{
		public SeparateKinsokuText() : base()
		{
			Type = SeparateType.KinsokuText;
			Text = new TextEnumerator();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateKinsokuText();
		}

		public override bool IsFirstChar(string str)
		{
			return (IsKinsokuChar(str));
		}

		protected override void SetFirstText(string str)
		{
			Text.Add(str);
		}

		protected override bool SetNextText(string str)
		{
			if (IsKinsokuChar(str) == true)
			{
				Text.Add(str);
				return true;
			}
			else
			{
				IsEnd = true;
				return false;
			}
		}

		public static bool IsKinsokuChar(string str)
		{
			// Only str[0] is tested, so str must be non-empty.
			char ch = str[0];
			if ("、。─ー～！？」』）…っゃゅょぁぃぅぇぉッャュョァィゥェォ，".IndexOf(ch) < 0)
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			return Text.ToString();
		}
	}
}
