using System.Linq;
using DalraDor.Text;
using UnityEngine;
using Xunit;
using Mode = DalraDor.Text.SeparateEscape.ModeType;

namespace DalraDor.Tests.Text
{
	public class TextLayoutTests
	{
		// Set up as the novel layer's text is: CS2 separator, CS2 font sizes.
		static LayoutTextRect NewRect(float width)
		{
			var rect = new LayoutTextRect();
			rect.SetTextSeparator(new TextSeparatorCS2());
			rect.SetFontSize(new LayoutFontSizeDalraDor());
			rect.Rect = new Rect(0, 0, width, 400);
			return rect;
		}

		const string Line = "\\fl大きい\\f[漢字/かんじ]と<rb \"るび\">本文</rb>、<dot \"・\">強調</dot>\\w10;待つ\\c\\n";

		[Fact]
		public void Cs2LineWithEscapesRubyAndMarieTags()
		{
			var sep = new TextSeparatorCS2();
			sep.Separate(Line);
			sep.Convert();
			var pieces = string.Join("|", sep.SeparatedTexts.Select(s => s is SeparateEscape e ? e.EscapeText + "=" + (int)e.Mode : s.ToString()));
			Assert.Equal($"fl={(int)Mode.FontSize_L}|大きい|f={(int)Mode.FontSize_N}|[漢字/かんじ]|と|[本文/るび]|、|[強調:・]|w10={(int)SeparateEscapeCS2.ModeTypeCS2.Wait}|待つ"
				+ $"|c={(int)SeparateEscapeCS2.ModeTypeCS2.ColorDefault}|n={(int)Mode.LineFeed}", pieces);

			var rect = NewRect(2000);
			rect.Add(Line);
			Assert.Equal("大きい漢字と本文、強調待つ\nかんじ\nるび\n・・\n", rect.ToString());
			var main = rect.TextLines[0];
			Assert.Equal((34f, 26f), (main[0].FontWidth, main[3].FontWidth));
			// Emphasis dots sit centred over each base character.
			Assert.Equal((main[9].PositionX, main[10].PositionX), (rect.TextLines[3][0].PositionX, rect.TextLines[3][1].PositionX));
		}

		[Fact]
		public void KinsokuCharHangsInMarginInsteadOfStartingTheLine()
		{
			// 162 wide less the 52 kinsoku margin leaves 110: four 26-wide characters fit.
			var rect = NewRect(162);
			rect.Add("あいうえ。かき");
			Assert.Equal("あいうえ。\nかき\n", rect.ToString());
			Assert.Equal(26 + 14, rect.TextLines[1][0].PositionY - rect.TextLines[0][0].PositionY);

			rect.Clear();
			rect.Add("あいうえおかき");
			Assert.Equal("あいうえ\nおかき\n", rect.ToString());

			// The last character starts within the width but ends past it: it moves down too.
			rect.Clear();
			rect.Add("あいうえお");
			Assert.Equal("あいうえ\nお\n", rect.ToString());
		}

		[Fact]
		public void WrapAtATrailingSpaceDropsTheSpace()
		{
			// "cdefgh" fills the second row; the row breaks at the space after it, the last character.
			var rect = NewRect(156);
			rect.Add("ab cdefgh ");
			Assert.StartsWith("ab \ncdefgh\n", rect.ToString());
		}
	}
}
