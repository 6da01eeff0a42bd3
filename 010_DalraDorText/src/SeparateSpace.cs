/*
 * Collects a run of spaces and tabs into one piece; the first non-blank character is refused, so
 * the run ends before it.
 */
using UnityEngine;

namespace DalraDor.Text
{
	public class SeparateSpace : SeparateBase
	{
		public SeparateSpace() : base()
		{
			Type = SeparateType.Space;
			Text = new TextEnumerator();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateSpace();
		}

		public override bool IsFirstChar(string str)
		{
			return (str == " " || str == "\t");
		}

		protected override bool SetNextText(string str)
		{
			if(str == " " || str == "\t")
			{
				Text.Add(str);
				return true;
			}
			return false;
		}
	}
}
