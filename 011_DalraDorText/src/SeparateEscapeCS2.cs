using System.Collections.Generic;
using static DalraDor.Text.SeparateEscape;

namespace DalraDor.Text
{
	public class SeparateEscapeCS2 : SeparateEscape
	{
		/// <summary>
		/// Values start at 100. The tables cast ModeType values into this enum, so ModeType values
		/// must stay below 100 or they would collide.
		/// </summary>
		public enum ModeTypeCS2
		{
			//自己独自
			At = 100,
			ColorDefault,

			//Cs2内
			FontSize,								//f<数字>
			FontSizeRelative,
			RubiSize,								//fr<数字>
			FontColor,							//c0x<数字>
			RubiColor,							//cr0x<数字>
			ShadowColor,						//cs0x<数字>
			Wait,										//w<数字>
			WaitFrame,							//wf<数字>
		}

		/// <summary>
		/// Escapes that take no parameter. AfterProcess checks this table first, so the plain "f"
		/// here wins over the "f" entry in EscapeParamList.
		/// </summary>
		private static readonly Dictionary<string, ModeTypeCS2> EscapeList = new()
		{
			{"@", ModeTypeCS2.At},
			{"n", (ModeTypeCS2)ModeType.NewLine},

			{"f", (ModeTypeCS2)ModeType.FontSize},
			{"fn", (ModeTypeCS2)ModeType.FontSize},
			{"fs", (ModeTypeCS2)ModeType.FontSizeSmall},
			{"fss", (ModeTypeCS2)ModeType.FontSizeSmaller},
			{"fl", (ModeTypeCS2)ModeType.FontSizeLarge},
			{"fll", (ModeTypeCS2)ModeType.FontSizeLarger},

			{"c", ModeTypeCS2.ColorDefault},

			{"pl", (ModeTypeCS2)ModeType.PageLeft},
			{"pc", (ModeTypeCS2)ModeType.PageCenter},
			{"pr", (ModeTypeCS2)ModeType.PageRight},
		};

		private static readonly Dictionary<string, ModeTypeCS2> EscapeParamList = new()
		{
			{"f", ModeTypeCS2.FontSize},
			{"fr", ModeTypeCS2.RubiSize},
			{"c0x", ModeTypeCS2.FontColor},
			{"cr0x", ModeTypeCS2.RubiColor},
			{"cs0x", ModeTypeCS2.ShadowColor},
			{"w", ModeTypeCS2.Wait},
			{"wf", ModeTypeCS2.WaitFrame},
		};

		public SeparateEscapeCS2()
		{
			EscapeChar = @"\";
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateEscapeCS2();
		}

		protected override bool SetNextText(string str)
		{
			// "@" ends the escape at once. This method moves the source past it itself before
			// returning false.
			if (str == "@")
			{
				EscapeString.Append('@');
				CloseEscape();
				SrcText.MoveNext();
				return false;
			}
			return base.SetNextText(str);
		}

		protected override void AfterProcess()
		{
			string word = EscapeString.ToString();
			if (EscapeList.TryGetValue(word, out ModeTypeCS2 mode))
			{
				// Mode may hold a ModeTypeCS2 value cast to ModeType, so code reading Mode must
				// accept values outside ModeType's declared members.
				Mode = (ModeType)mode;
				IsOK = true;
				return;
			}

			if (EscapeParamList.TryGetValue(word, out mode))
			{
				if (GetEscapeParam(mode))
				{
					Mode = (ModeType)mode;
					IsOK = true;
					return;
				}
			}

			// Any word found in neither table becomes CommandOnly, and IsOK is not set here.
			Mode = ModeType.CommandOnly;
		}

		/// <summary>
		/// エスケープ内の文字列から何かしらのパラメーターを取って来る
		/// </summary>
		private bool GetEscapeParam(ModeTypeCS2 mode)
		{
			return false;
		}

		private bool GetEscapeParamColor()
		{
			return false;
		}

		private bool GetEscapeParamNumber()
		{
			return false;
		}

		private bool GetEscapeParamFontSize()
		{
			return false;
		}
	}
}
