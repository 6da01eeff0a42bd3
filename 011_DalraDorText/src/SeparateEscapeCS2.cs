/*
 * Parses backslash escapes. After the escape body is collected in EscapeString, AfterProcess first
 * looks for an exact name in EscapeList, then for a parameter escape whose name prefixes the body,
 * and parses the remainder into Param. A match sets Mode and IsOK; anything else becomes
 * CommandOnly. ModeTypeCS2 holds its own values from 100 up and base ModeType values cast into it,
 * so both dictionaries share one value type and Mode stores either cast back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static DalraDor.Text.SeparateEscape;

namespace DalraDor.Text
{
	public class SeparateEscapeCS2 : SeparateEscape
	{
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
		/// Exact matches are checked first, so a bare "f" is plain FontSize while "f40" goes on to
		/// EscapeParamList.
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

		/// <summary>
		/// Keyed by the name that comes before the parameter.
		/// </summary>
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

		/// <summary>
		/// The parameter of a parameter escape: 40 for "f40", 0xFF0000 for "c0xFF0000", 30 for "w30".
		/// </summary>
		public int Param { get; private set; }
		/// <summary>
		/// The part of the escape after the matched name, set before GetEscapeParam parses it.
		/// </summary>
		private string ParamText;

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
			// "@" ends the escape at once instead of reading on through the base class.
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
				Mode = (ModeType)mode;
				IsOK = true;
				return;
			}

			// The parameter follows the escape's name, so the longest name the word starts with is taken.
			string name = EscapeParamList.Keys.Where(word.StartsWith).MaxBy(key => key.Length);
			if (name != null && EscapeParamList.TryGetValue(name, out mode))
			{
				ParamText = word.Substring(name.Length);
				if (GetEscapeParam(mode))
				{
					Mode = (ModeType)mode;
					IsOK = true;
					return;
				}
			}

			// Reached for unknown names or parameters that fail to parse.
			Mode = ModeType.CommandOnly;
		}

		/// <summary>
		/// エスケープ内の文字列から何かしらのパラメーターを取って来る
		/// </summary>
		private bool GetEscapeParam(ModeTypeCS2 mode)
		{
			switch (mode)
			{
				case ModeTypeCS2.FontColor:
				case ModeTypeCS2.RubiColor:
				case ModeTypeCS2.ShadowColor:
					return GetEscapeParamColor();
				case ModeTypeCS2.FontSize:
				case ModeTypeCS2.RubiSize:
					return GetEscapeParamFontSize();
			}
			// Wait and WaitFrame end up here.
			return GetEscapeParamNumber();
		}

		private bool GetEscapeParamColor()
		{
			// 0xの後ろは16進数のRGB
			bool isOK = int.TryParse(ParamText, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int color);
			// The "0x" is already part of the name, so "FF0000" gives 16711680. On failure Param
			// is 0.
			Param = color;
			return isOK;
		}

		private bool GetEscapeParamNumber()
		{
			// NumberStyles.None takes digits only, so "-5", "+5" and "" fail.
			bool isOK = int.TryParse(ParamText, NumberStyles.None, CultureInfo.InvariantCulture, out int number);
			Param = number;
			return isOK;
		}

		private bool GetEscapeParamFontSize()
		{
			// "f0" parses but is rejected and so becomes CommandOnly.
			return GetEscapeParamNumber() && 0 < Param;
		}
	}
}
