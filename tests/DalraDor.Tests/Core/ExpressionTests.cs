/*
 * Checks the ValueData expression evaluator by feeding text through a StringEnumerator and reading
 * back the result value, the variable tables and the errors. The int helper also requires that the
 * whole text was consumed, while the bool helper ignores any leftover text. xUnit builds a new
 * class instance for each test, so each test starts with a fresh ValueData and empty variables.
 */
using System.Globalization;
using DalraDor.Value;
using Xunit;

namespace DalraDor.Tests.Core
{
	public class ExpressionTests
	{
		readonly ValueData data = new ValueData();

		// As VariableData.CalcExpression: evaluate, then the text the expression did not consume.
		bool Calc(string text, out string remain)
		{
			var e = new StringEnumerator(text);
			var ok = data.CalcExpression(e);
			remain = e.Remain;
			return ok;
		}

		int Int(string text)
		{
			Assert.True(Calc(text, out var remain), string.Join("\n", data.Errors));
			// Remain is null only when the expression consumed every character, so trailing text
			// fails this helper.
			Assert.Null(remain);
			Assert.True(data.ResultValue.GetInt(out int v));
			return v;
		}

		bool Bool(string text)
		{
			Assert.True(Calc(text, out _), string.Join("\n", data.Errors));
			Assert.True(data.ResultValue.GetBool(out bool v));
			return v;
		}

		[Fact]
		public void VariablesArithmeticAndAssignment()
		{
			Assert.Equal(14, Int("#1 = 2 + 3 * 4"));
			Assert.Equal(14, data.IntVariable[1]);
			Assert.Equal(11, Int("2 + 3 * 4 - 6 / 2"));
			// With #1 at 14: 10 / 3 is 3 by integer division, and 3 % 2 is 1.
			Assert.Equal(1, Int("(#1 - 4) / 3 % 2"));
			Assert.Equal(-8, Int("-2 * (1 + 3)"));
			Assert.Equal(20, Int("#1 += 6"));
			Assert.Equal(5, Int("#[1 + 1] = #1 / 4"));
			Assert.Equal(5, data.IntVariable[2]);
			// A bare name and "#name" are the same named int variable.
			Assert.Equal(7, Int("score = 7"));
			Assert.Equal(14, Int("#score * 2"));
			Assert.True(Calc("$3 = \"ab\" + #1", out _));
			Assert.Equal("ab20", data.StrVariable[3]);
			Assert.True(Calc("$3 += \"!\"", out _));
			Assert.True(data.ResultValue.GetString(out var s));
			Assert.Equal("ab20!", s);
			// Postfix gives the old value, prefix the new one.
			Assert.Equal(42, Int("#1++ + ++#1"));
			Assert.Equal(22, data.IntVariable[1]);
		}

		[Fact]
		public void ComparisonAndLogicalOperators()
		{
			Int("#1 = 14");
			Assert.True(Bool("#1 > 10 && #1 <= 14"));
			Assert.False(Bool("#1 == 3 || 1 != 1"));
			Assert.True(Bool("!(#1 < 2 + 3)"));
			Assert.True(Bool("\"10\" >= 9.5"));
		}

		[Fact]
		public void DefaultValueAndPercentOfBase()
		{
			// GetParamFloat / GetParamPercent set '@' and the percent base before evaluating.
			data.SetDefault(5);
			// @ reads the default 5, so 5 * 2 + 5 = 15.
			Assert.Equal(15, Int("@ * 2 + 5"));
			data.SetBase(1f);
			Assert.True(Calc("50%", out _));
			Assert.True(data.ResultValue.GetFloat(out float f));
			Assert.Equal(0.5f, f);
			// A % followed by an operand is still modulo, even after a percent base has been set.
			Assert.Equal(1, Int("10 % 3"));
		}

		[Fact]
		public void FloatLiteralsReadTheSameUnderAnyCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			// German culture uses a comma as the decimal separator, so a culture-sensitive parse
			// would misread 1.5.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.True(Calc("1.5 * 2", out _), string.Join("\n", data.Errors));
				Assert.True(data.ResultValue.GetFloat(out float f));
				Assert.Equal(3f, f);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void MalformedExpressionsFailWithoutSideEffects()
		{
			Int("#1 = 3");
			foreach (var bad in new[] { "#1 = 1 +", "#1 = \"x\" * 2", "#1 = 1 / 0", "#1 = \"abc", "#1 = 1 +* 2" })
			{
				Assert.False(Calc(bad, out _), bad);
				Assert.False(data.IsOK);
				Assert.NotEmpty(data.Errors);
				// None of these expressions may assign: #1 keeps the 3 set before the loop.
				Assert.Equal(3, data.IntVariable[1]);
			}
			// There is no "?:" operator: the expression ends before '?' and the rest is left over
			// for the caller (VariableData.GetParam*) to reject.
			Assert.True(Calc("#1 > 2 ? 4 : 5", out var remain));
			Assert.Equal("? 4 : 5", remain);
		}
	}
}
