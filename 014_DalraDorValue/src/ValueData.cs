/*
 * Parses and evaluates text expressions made of int, float and string values, int and string
 * variable stores, a default value for '@', and a base value for percentages. Two separate
 * evaluators share the variable stores, Errors, variableFormatChars and the default and base
 * values. CalcExpression and CalcExpression2 parse and compute in one pass, using a value stack
 * and an operator stack. CalcExpression1 first tokenizes into expressionStack, resolves operator
 * tokens, reorders them into reverse Polish notation and then runs them. Both evaluators leave the
 * outcome in ResultValue and report problems through the AddError overloads, so stores, format
 * characters, default and base must be set before an evaluation reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using VariableFormatChar = global::Value.VariableFormatChar;

namespace DalraDor.Value
{
	/// <summary>
	/// Holds the evaluator configuration and the result of the most recent evaluation; each Calc
	/// call clears Errors and ResultValue first, so an instance only ever reports its latest
	/// expression.
	/// </summary>
	public class ValueData
	{
		/// <summary>
		/// Stores that int and string variable references in expressions resolve against.
		/// </summary>
		public Variable<int> IntVariable { get; protected set; }
		public Variable<string> StrVariable { get; protected set; }
		/// <summary>
		/// Value substituted for '@'; null means no default, and then '@' fails in both evaluators.
		/// </summary>
		public ValueBase DefaultValue { get; protected set; }
		/// <summary>
		/// Base that percentage literals scale: with BaseValue 200, "15%" evaluates to 200 * 15 /
		/// 100 = 30, so it must be set before any percentage is parsed.
		/// </summary>
		public ValueBase BaseValue { get; protected set; }
		/// <summary>
		/// Null until an evaluation succeeds, which is what IsOK tests.
		/// </summary>
		public ValueBase ResultValue { get; protected set; }

		public bool IsOK { get { return ResultValue != null; } }
		public bool IsNumber { get { return IsOK && ResultValue.IsNumber; } }
		public bool IsBool { get { return IsOK && ResultValue.IsBool; } }

		/// <summary>
		/// Characters that form operator tokens in CalcExpression1 and that end a percentage
		/// lookahead; unlike the run read by GetOperatorFromString it also contains '~'.
		/// </summary>
		protected string operatorChar = "+-*/%=!<>&|^~";
		/// <summary>
		/// Token list of CalcExpression1, filled in source order by AddExpression and then replaced
		/// by its reverse Polish form in ConvertRPN.
		/// </summary>
		protected ValueStack<StackBase> expressionStack = new ValueStack<StackBase>();
		/// <summary>
		/// Input text of CalcExpression1, quoted by AddError(int, string).
		/// </summary>
		protected string expressionString;
		/// <summary>
		/// Open brackets waiting for their close while AddExpression tokenizes: '(' from plain
		/// brackets, '[' from variable index brackets.
		/// </summary>
		protected Stack<char> bracketStack = new Stack<char>();

		/// <summary>
		/// Messages of the latest evaluation; both evaluators clear it when they start.
		/// </summary>
		public List<string> Errors { get; protected set; } = new List<string>();

		//	特殊文字設定
		protected Dictionary<char, VariableFormatChar> variableFormatChars;

	//	デバック用の機能
		private const string debugFilePath = @"c:\tmp\%ValueDebug.txt";
		private int debugCount = 0;

		/// <summary>
		/// Operand stack of CalcExpression2, recreated on each call; nested bracket blocks share it
		/// and each leaves its one result on top for the caller to pop.
		/// </summary>
		private Stack<ValueBase> valueStack;
		/// <summary>
		/// Pending operators of CalcExpression2; a block only reduces operators above the depth it
		/// saw on entry, so operators of enclosing blocks wait until the bracket is finished.
		/// </summary>
		private Stack<OperatorBase> operatorStack;

		private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
		private TimeSpan[] timeSpans = new TimeSpan[2];

		/// <summary>
		/// Characters PushPrefixFromString collects in front of a value.
		/// </summary>
		private char[] prefixChars = new char[] { '+', '-', '!', '~' };

		/// <summary>
		/// While true, AddError drops messages; CheckPercentageFromString sets it around a trial
		/// parse so a failed lookahead leaves no error behind.
		/// </summary>
		private bool disableError = false;

		/// <summary>
		/// Creates private int and string stores, each built with 1024, and installs the default
		/// format characters.
		/// </summary>
		public ValueData()
		{
			ResetDebug();

			IntVariable = new Variable<int>(1024);
			StrVariable = new Variable<string>(1024);

			SetVariableFormatChars(null);
		}

		/// <summary>
		/// Uses the stores held by variableSet instead of creating new ones.
		/// </summary>
		public ValueData(VariableSet variableSet)
		{
			ResetDebug();

			IntVariable = variableSet.IntVariable;
			StrVariable = variableSet.StrVariable;

			SetVariableFormatChars(null);
		}

		/// <summary>
		/// Swaps the stores only; format characters, default and base value stay as they are.
		/// </summary>
		public void SetVariable(VariableSet variableSet)
		{
			IntVariable = variableSet.IntVariable;
			StrVariable = variableSet.StrVariable;
		}

		/// <summary>
		/// Wraps the current stores in a new VariableSet, e.g. to hand them to another ValueData.
		/// </summary>
		public VariableSet GetVariable()
		{
			VariableSet variableSet = new VariableSet(IntVariable, StrVariable);
			return variableSet;
		}

		/// <summary>
		/// Null restores the table from VariableFormatChar.GetDefaultList; otherwise the given
		/// dictionary reference is kept, not copied.
		/// </summary>
		public void SetVariableFormatChars(Dictionary<char, VariableFormatChar> format = null)
		{
			if (format != null) {
				variableFormatChars = format;
			} else {
				variableFormatChars = VariableFormatChar.GetDefaultList();
			}
		}

		public void SetDefault(int value)
		{
			DefaultValue = new ValueInt(value);
		}

		public void SetDefault(float value)
		{
			DefaultValue = new ValueFloat(value);
		}

		/// <summary>
		/// Null clears the default, the same as ResetDefault.
		/// </summary>
		public void SetDefault(string str = null)
		{
			if (str == null) {
				DefaultValue = null;
			} else {
				DefaultValue = new ValueString(str);
			}
		}

		public void ResetDefault()
		{
			DefaultValue = null;
		}

		public void SetBase(int value)
		{
			BaseValue = new ValueInt(value);
		}

		public void SetBase(float value)
		{
			BaseValue = new ValueFloat(value);
		}

		public void ResetBase()
		{
			BaseValue = null;
		}



		/// <summary>
		/// Resets a new enumerator to its start and evaluates it with CalcExpression2.
		/// </summary>
		public bool CalcExpression(string str)
		{
			var enumerator = new StringEnumerator(str);
			enumerator.Reset();
			return CalcExpression(enumerator);
		}

		/// <summary>
		/// Continues from the enumerator's current position; where a top-level expression ends
		/// without an operator, parsing stops and the enumerator stays on that character.
		/// </summary>
		public bool CalcExpression(StringEnumerator str)
		{
			return CalcExpression2(str);
		}






	private void ResetDebug()
		{
		}

		private void AddDebug(ICollection<string> text)
		{
		}

		/// <summary>
		/// Builds a header whose label depends on whether value is 1, followed by every current
		/// error and a blank line, and passes the lines to AddDebug.
		/// </summary>
		private void AddDebugError(int value)
		{
			var text = new List<string>();
			string str = value == 1 ? "旧" : "新";
			text.Add("Error : " +str);

			text.AddRange(Errors);

			text.Add("");

			AddDebug(text);
		}

		/// <summary>
		/// Records one debug entry: the expression and both values as text, plus, for type "value",
		/// the variables the expression mentions.
		/// </summary>
		private void AddDebug(string type, string expression, ValueBase value1, ValueBase value2)
		{
			var text = new List<string>();

			text.Add("[" + type + "]");

			text.Add("式：" + expression);
			text.Add("旧：" + GetValueString(value1));
			text.Add("新：" + GetValueString(value2));

			if (type == "value") {
				AddValue(text, expression);
			}

			text.Add("");

			AddDebug(text.ToArray());
		}

		/// <summary>
		/// Renders a value for debug output; a variable shows its own text followed by its current
		/// content, read as a string for string variables and as an int otherwise.
		/// </summary>
		private string GetValueString(ValueBase value)
		{
			if (value == null) {
				return "null";
			}
			StringBuilder sb = new StringBuilder();
			if (value.IsVariable) {
				sb.Append(value.ToString() + " : ");
				if (value.IsString) {
					value.GetString(out string str);
					value = new ValueString(str);
				} else {
					value.GetInt(out int temp);
					value = new ValueInt(temp);
				}
			}

			sb.Append(value.ToString() ?? "");
			return sb.ToString();
		}

		/// <summary>
		/// Lists each '#' followed by digits together with that int variable's current value, using
		/// the root store when the '#' format entry asks for it, and adds the integer default when
		/// the expression contains '@'.
		/// </summary>
		private void AddValue(List<string> text, string expression)
		{
			int index = expression.IndexOf('#');

			bool global = false;
			if (variableFormatChars.TryGetValue('#', out VariableFormatChar format)) {
				global = format.UseGlobal;
			}

			while (index >= 0) {
				var sr = new StringEnumerator(expression);
				// Steps past the '#', so the digit scan starts on the first digit and the next
				// search starts after this one.
				index++;
				sr.Seek(index);
				while (!sr.IsEnd) {
					var c = sr.Current;
					if (c >= '0' && c <= '9') {
						sr.MoveNext();
						continue;
					}
					break;
				}
				// With no digits after '#' the parse fails and value is 0, so the line reads "#0 :
				// err".
				if (int.TryParse(sr.GetRange(index), out int value)) {
					var variable = GetIntVariable(global);
					int val = variable[value];
					text.Add(string.Format("#{0} : {1}", value, val));
				} else {
					text.Add(string.Format("#{0} : err", value));
				}
				index = expression.IndexOf('#', index);
			}	
			if (expression.IndexOf('@') >= 0) {
				if (DefaultValue.GetInt(out int value)) {
					text.Add(string.Format("@ : {0}", value));
				}
			}
		}

		/// <summary>
		/// Restarts timing from zero.
		/// </summary>
		private void StartStopwatch()
		{
			stopwatch.Reset();
			stopwatch.Start();
		}

		private void StopStopwatch(int val)
		{
			stopwatch.Stop();
		}

		private void ResultStopwatch()
		{
		}





		public bool CalcExpression2(string str)
		{
			var enumerator = new StringEnumerator(str);
			enumerator.Reset();
			return CalcExpression2(enumerator);
		}
		/// <summary>
		/// Runs one top-level block on fresh stacks. A successful block must leave exactly one
		/// value, which becomes ResultValue. Any exception thrown while parsing or operating, for
		/// example int.Parse overflow or an unlisted prefix, becomes an error message and a false
		/// result.
		/// </summary>
		public bool CalcExpression2(StringEnumerator str)
		{
			ClearError();

			ResultValue = null;
			valueStack = new Stack<ValueBase>();
			operatorStack = new Stack<OperatorBase>();

			try {
				if (!CalcExpressionBlock(str)) {
					return false;
				}

				if (valueStack.Count != 1) {
					AddError("正常に計算できませんでした");
					return false;
				}
				var result = valueStack.Pop();
				ResultValue = result;

			} catch (Exception ex) {
				AddError(ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Parses value (operator value)* up to the awaited close bracket, the end of input, or a
		/// character that is not an operator, applying operator precedence as it goes.
		/// rightBracketChar is '\0' at the top level, and ')' or ']' for a nested block.
		/// </summary>
		private bool CalcExpressionBlock(StringEnumerator str, char rightBracketChar = '\0')
		{
			// Operators below this depth belong to enclosing blocks and must not be reduced here.
			int operatorStackCount = operatorStack.Count;

			if (!PushValueFromString(str)) {
				return false;
			}

			str.SkipSpace();
			while (!str.IsEnd) {
				var cur = str.Current;

				// Only the bracket this block waits for is consumed: ')' after '(' and ']' after a
				// variable address.
				if (cur == rightBracketChar) {
					// 閉じ括弧
					str.MoveNext();
					break;
				}
				// Any other bracket is left in place for an enclosing block; at the top level it
				// simply ends the expression.
				if (")][".Contains(cur)) {
					// 括弧が残っている
					break;
				}

				int errorCount = Errors.Count;
				var nextOp = GetOperatorFromString(str);
				// A missing operator is an error inside brackets, or when GetOperatorFromString
				// has just recorded one; otherwise, at the top level, it marks the end of the
				// expression.
				if (nextOp == null) {
					if (rightBracketChar != '\0') {
						AddError(str, "式の途中に無効な文字があります");
						return false;

					} else if (Errors.Count > errorCount) {
						return false;

					} else {
						// 式の終わり
						break;
					}
				}

				// A waiting operator whose Priority is not greater than the incoming one is
				// applied first, so lower numbers bind tighter and equal ones run left to right.
				// For "1+2*3", if * has the lower number, + is still waiting when * arrives, and
				// both are reduced at the end.
				while (operatorStackCount < operatorStack.Count) {
					var nowOp = operatorStack.Peek();
					if (nowOp.Priority > nextOp.Priority) {
						break;

					} else {
						if (!OperateStack()) {
							return false;
						}
					}
				}
				PushOperator(nextOp);

				if (!PushValueFromString(str)) {
					return false;
				}

				str.SkipSpace();
			}

			// Applies what this block still holds, leaving its single value on the stack.
			while (operatorStackCount < operatorStack.Count) {
				if (!OperateStack()) {
					return false;
				}
			}

			// At the top level, a variable with IsKey set is returned as the variable itself;
			// every other variable result is replaced by a plain value holding its current string
			// or int content.
			var top = valueStack.Peek();
			if (top.IsVariable) {
				if (rightBracketChar == '\0') {
					if (top is VariableBase v) {
						if (v.IsKey) {
							// サブ式の途中は変数の評価は保留
							return true;
						}
					}
				}

				valueStack.Pop();
				if (top.IsString) {
					string str1;
					top.GetString(out str1);
					valueStack.Push(new ValueString(str1));
				} else {
					int i;
					top.GetInt(out i);
					valueStack.Push(new ValueInt(i));
				}
			}
			return true;
		}

		private void PushOperator(OperatorBase op)
		{
			operatorStack.Push(op);
		}

		private OperatorBase PopOperator()
		{
			// Returns null instead of throwing when empty.
			if (operatorStack.Count == 0) {
				return null;
			}
			return operatorStack.Pop();
		}

		private void PushValue(ValueBase value)
		{
			valueStack.Push(value);
		}

		private ValueBase PopValue()
		{
			if (valueStack.Count == 0) {
				return null;
			}
			return valueStack.Pop();
		}

		// 値を取り出す前の記号の処理
		// "+" ... プラスの符号なので何もしない
		// "-" ... マイナスの符号なので、値が数値であれば負数にする
		// "!" ... Notの処理なので、値をbool系の判定します。（負数の場合はtrue）
		private bool PushValueFromString(StringEnumerator str)
		{
			// Reads prefix operators, the value and a possible ++ or -- postfix, in that order;
			// prefixes go on the operator stack before the value, so the same precedence loop as
			// binary operators reduces them.
			str.SkipSpace();
			if (str.IsEnd) {
				AddError("式が途中で終わっています");
				return false;
			}

			PushPrefixFromString(str);

			var value = GetValueFromString(str);
			// Null from GetValueFromString fails the whole parse, whether or not it recorded an
			// error.
			if (value == null) {
				return false;
			}
			PushValue(value);

			PushPostfixFromString(str);

			return true;
		}

		/// <summary>
		/// Characters that can start a value; PushPostfixFromString uses them to tell "a++" from
		/// "a++1".
		/// </summary>
		private bool IsValueFirstChar(char c)
		{
			return ("(#$@0123456789".IndexOf(c) >= 0);
		}

		/// <summary>
		/// Reads one operand at the current position. The order of tests matters: sign, '(', the
		/// format-character table, then letters, digits, quotes and '@', so a format character wins
		/// over the later cases. hasSign marks the recursive call made for a sign and rejects a
		/// second sign.
		/// </summary>
		private ValueBase GetValueFromString(StringEnumerator str, bool hasSign = false)
		{
			str.SkipSpace();
			if (str.IsEnd) {
				return null;
			}

			char cur = str.Current;

			if (cur == '+' || cur == '-') {
				// 符号
				char sign = cur;

				if (hasSign) {
					AddError(str, "値に符号が重複指定されています");
					return null;
				}

				int signPos = str.CurrentIndex;
				str.MoveNext();

				ValueBase value = GetValueFromString(str, true);
				if (value == null) {
					return null;
				}

				// A variable is read at once, so the sign applies to its current int; string
				// variables and unreadable ints are errors.
				if (value.IsVariable) {
					if (value.IsString) {
						AddError(str, signPos, "数値ではない値に符号が指定されています");
						return null;
					} else {
						if (!value.GetInt(out int i)) {
							AddError(str, signPos, "数値ではない値に符号が指定されています");
							return null;
						}
						value = new ValueInt(i);
					}
				}

				// Only numbers take a sign: -"a" fails, while "-5" negates the parsed number
				// object in place.
				if (value is ValueNumber val) {
					if (sign == '-') {
						val.Negative();
					}
					return val;
				} else {
					AddError(str, signPos, "数値ではない値に符号が指定されています");
					return null;
				}
			} else if (cur == '(') {
				// The bracket content is a full nested block; its single result is popped back off
				// the shared stack and becomes this operand.
				str.MoveNext();
			if (!CalcExpressionBlock(str, ')')) {
					return null;
				}
				var value = valueStack.Pop();
				return value;
			} else if (variableFormatChars.TryGetValue(cur, out VariableFormatChar varType)) {
				return GetVariableFromString(str, varType.Type, varType.UseGlobal);
			} else {
				char c = cur;
				// A bare name always means a named variable in the current int store, never the
				// root one.
				if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c == '_') {
					// カレントのIntVariable変数
					Variable<int> iVar = GetIntVariable(false);
					string name = GetVariableNameFromString(str);
					return new VariableInt(this, iVar, name);

				} else if (c >= '0' && c <= '9') {
					// 数値
					return GetNumberFromString(str, true);

				} else if (c == '"') {
					//	文字列
					return GetStringValueFromString(str);

				} else if (c == '@') {
					//	デフォルト値
					str.MoveNext();
					// Returns the default object itself, not a copy; a null default makes the
					// operand missing.
					return DefaultValue;
				}
				// 値がない？
				return null;
			}
		}

		/// <summary>
		/// Reads a quoted string; a backslash makes the next character literal with no further
		/// translation, so \" adds a quote and \n adds the letter n. Reaching the end without the
		/// closing quote is an error.
		/// </summary>
		private ValueString GetStringValueFromString(StringEnumerator str)
		{
			// 文字列
			char first = str.Current;
			str.MoveNext();
			var sb = new StringBuilder();
			while (!str.IsEnd) {
				char c = str.Current;

				if (c == first) {
					// 文字列かえり
					str.MoveNext();
					return new ValueString(sb.ToString());
				
				} else if (c == '\\') {
				// 文字列中で \ があったら次の文字列を通常文字列にする
					if (!str.MoveNext()) {
						break;
					}
					c = str.Current;
				}

				sb.Append(c);
				str.MoveNext();
			}
			AddError(str, "文字列の終端がありません");
			return null;
		}

		// 数値の % 計算用にすでに計算済みの値かどうかを判定
		private bool CheckPercentageFromString(StringEnumerator str)
		{
			// "10% -1" みたいな式
			// "-10%-1" みたいな式
			// "1 % 2" みたいな式
			bool isPercentage = true;
			// Called with the position on a '%' directly after digits, and always rewinds to it.
			// The '%' is a percentage suffix when the end, an operator character, ')' or ']'
			// follows after spaces, so "10% -1" and "10%-1" take 10 percent of the base. It is
			// left as modulo when a value follows, as in "7%2", or '=' plus a value, as in "7%=2".
			int startIndex = str.CurrentIndex;

			str.MoveNext();
			while (!str.IsEnd) {
				var ch = str.Current;

				if (!str.IsSpace) {
					if (ch == '=') {
						str.MoveNext();

						// Errors are muted for this trial parse, and the position is rewound
						// afterwards, so the parse only decides which case applies.
						disableError = true;
						var val = GetValueFromString(str);
						disableError = false;
						if (val != null) {
							isPercentage = false;
							break;
						}
						str.Seek(startIndex + 1);
					}
				}

				str.SkipSpace();
				if (str.IsEnd) {
					break;
				}
				ch = str.Current;
				if (operatorChar.Contains(ch)) {
					break;
				}
				if (ch == ')' || ch == ']') {
					break;
				}

				isPercentage = false;
				break;
			}

			str.Seek(startIndex);
			return isPercentage;
		}

		/// <summary> 数値の取り出し </summary>
		/// <param name="canPercent"> % を使えるかどうか </param>
		private ValueNumber GetNumberFromString (StringEnumerator str, bool canPercent = true)
		{
			
			// Hex is tried first; anything not starting with "0x" gets null back without the
			// position moving.
			var num = GetHexNumberFromString (str);
			if (num != null) {
				return num;
			}


			bool isFloat = false;
			bool isPercentage = false;

			var startIndex = str.CurrentIndex;
			// Scans digits with at most one '.'; a '%' is consumed only when it is a percentage,
			// and any other character, including a modulo '%', ends the number and is left for
			// GetOperatorFromString.
			while (!str.IsEnd) {
				var c = str.Current;
				if (c == '.') {
					if (isFloat) {
						// "1.1."
						AddError (str, "数値で小数点が複数指定されています");
						return (null);
					}
					isFloat = true;
					str.MoveNext ();
					continue;
				} else if (c >= '0' && c <= '9') {
					str.MoveNext ();
					continue;
				} else if (c == '%') {
					if (CheckPercentageFromString(str)) {
						if (canPercent) {
							str.MoveNext();
							isPercentage = true;

						} else {
							AddError (str, "この値では%指定は行なえません");
							return (null);
						}
					}
				}
				break;
			}

			// When the '%' was consumed, the range includes it, and it is stripped before parsing.
			var val = str.GetRange (startIndex);
			if (!isPercentage) {
				if (!isFloat) {
					// int.Parse throws beyond the int range, and CalcExpression2 turns that into
					// an error.
					return new ValueInt (int.Parse (val));
				} else {
					return new ValueFloat (float.Parse (val, CultureInfo.InvariantCulture));
				}

			} else {
				// Integer percentages use integer division: base 7 with "50%" gives 7 * 50 / 100 =
				// 3. A float literal or a float base switches to float arithmetic, so base 7 with
				// "50.0%" gives 3.5.
				val = val.Substring (0, val.Length - 1);
				isFloat |= BaseValue.IsFloat;
				if (isFloat) {
					BaseValue.GetFloat (out float baseValue);
					float valueF = float.Parse (val, CultureInfo.InvariantCulture);
					return new ValueFloat (baseValue * valueF / 100f);
				} else {
					BaseValue.GetInt (out int baseValue);
					int valueI = int.Parse (val);
					int ans = baseValue * valueI / 100;
					return new ValueInt (ans);
				}
			}
		}

		/// <summary>
		/// Only lowercase "0x" starts a hex literal. Digits are read up to the first non-hex
		/// character. AllowHexSpecifier treats eight digits as a 32-bit pattern, so "0xFFFFFFFF"
		/// gives -1, while nine digits fail to parse.
		/// </summary>
		private ValueNumber GetHexNumberFromString (StringEnumerator str)
		{
			if (! (str.Current == '0' && str.OffsetChar(1) == 'x')) {
				// Hex数値じゃない
				return (null);
			}
			str.MoveNext ();
			// startIndex points at the first digit after 'x', so "0x" with no digits parses an
			// empty range and fails.
			var startIndex = str.CurrentIndex + 1;
			while (str.MoveNext ()) {
				var c = str.Current;
				if (c >= '0' && c <= '9') {
					continue;
				}
				if (c >= 'a' && c <= 'f') {
					continue;
				}
				if (c >= 'A' && c <= 'F') {
					continue;
				}
				// 有り得ない文字
				break;
			}

			var val = str.GetRange (startIndex);

			try {
				if (int.TryParse (val, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int num)) {
					return new ValueInt (num);
				} else {
					// The message points back at the '0' of the literal.
					AddError (str, startIndex - 2, "16進数値の変換が出来ません");
					return (null);
				}
			} catch {
				var e = new System.Exception ("16進数値の変換が出来ません!! [" + val + "]");
				throw e;
			}
		}

		//	変数を取り出して、VariableBaseクラスのオブジェクトを返す
		private VariableBase GetVariableFromString(StringEnumerator str, VariableType type, bool useGlobal)
		{
			// Steps past the format character; the address after it decides the binding. An int
			// address makes an index variable and a string address a named one, in the int or
			// string store chosen by type, taken from the root store when useGlobal is set.
			if (!str.MoveNext()) {
				return null;
			}
			var v = GetVariableAddressFromString(str);
			if (v == null) {
				return null;
			}

			if (v.IsInt) {
				if (!v.GetInt(out int address)) {
					return null;
				}

				switch (type) {
					case VariableType.Int: {
						var variable = GetIntVariable(useGlobal);
						var result = new VariableInt(this, variable, address);
						return result;
					}
					case VariableType.String: {
						var variable = GetStrVariable(useGlobal);
						var result = new VariableString(this, variable, address);
						return result;
					}
					default:
						return null;
				}

			} else if (v.IsString) {
				if (!v.GetString(out string address)) {
					return null;
				}

				switch (type) {
					case VariableType.Int: {
						var variable = GetIntVariable(useGlobal);
						var result = new VariableInt(this, variable, address);
						return result;
					}
					case VariableType.String: {
						var variable = GetStrVariable(useGlobal);
						var result = new VariableString(this, variable, (string)address);
						return result;
					}
					default:
						return null;
				}

			} else {
				return null;
			}


		}

		//	取り出した変数のアドレスを返す
		private ValueBase GetVariableAddressFromString(StringEnumerator str)
		{
			// An address is a bracketed expression, an integer literal or a name. A bracketed
			// address is a nested block closed by ']', so a variable inside it is replaced by its
			// value; a literal that parses as a float is rejected.
			char c = str.Current;
			if (c == '[') {
				str.MoveNext();
				if (!CalcExpressionBlock(str, ']')) {
					return null;
				}
				var result = valueStack.Pop();
				return result;

			} else if (c >= '0' && c <= '9') {
				// 数値
				var value = GetNumberFromString(str);
				if (value is ValueInt ivalue) {
					return value;
				} else {
					if (value != null) {
						AddError(str, "変数のアドレスは整数値で指定してください");
					}
					return null;
				}

			} else if (char.IsLetter(c) || c == '_') {
				return new ValueString(GetVariableNameFromString(str));
			}


			return null;
		}

		/// <summary>
		/// Reads ASCII letters and '_' only; a digit ends the name, so "ab1" gives "ab".
		/// </summary>
		private string GetVariableNameFromString(StringEnumerator str)
		{
			int startIndex = str.CurrentIndex;
			while (!str.IsEnd) {
				char c = str.Current;
				if (c >= 'a' && c <= 'z' ||
					c >= 'A' && c <= 'Z' || 
					c == '_'){
					str.MoveNext();
					continue;
				}
				break;
			}
			return str.GetRange(startIndex);
		}

		/// <summary>
		/// Reads the longest run of operator characters and maps it to an operator. When the whole
		/// run is not an operator, one or two trailing characters that may prefix the next value
		/// are handed back. For "1*-2", "*" is used and the enumerator steps back so "-2" is read
		/// as the operand; "1+--2" becomes "+" followed by "--2". An empty run returns null without
		/// an error.
		/// </summary>
		private OperatorBase GetOperatorFromString(StringEnumerator str)
		{
			str.SkipSpace();

			bool magic = false;
			var startIndex = str.CurrentIndex;
			while (!str.IsEnd) {
				var c = str.Current;
				if ("+-*/=!<>&|^%".Contains(c)) {
					str.MoveNext();
					continue;
				}
				magic = (c == '#');
				break;
			}
			var opStr = str.GetRange(startIndex);

			if (string.IsNullOrEmpty(opStr)) {
				return null;
			}

			var op = ConvertOperatorFromString(opStr);
			if (op != null) {
				return op;
			}

			//	オペレータが間違っていないか
			string prefixStr = opStr.Substring(opStr.Length - 1, 1);
			if (!IsPrefixString(prefixStr)) {
				AddError(str, startIndex, "無効な演算子があります");
				return null;
			}
			string opStr1 = opStr.Substring(0, opStr.Length - 1);
			op = ConvertOperatorFromString(opStr1);
			if (op != null) {
				str.Skip(-1);
				return op;
			}

			prefixStr = opStr.Substring(opStr.Length - 2, 2);
			if (!IsPrefixString(prefixStr)) {
				AddError(str, startIndex, "無効な演算子があります");
				return null;
			}
			opStr1 = opStr.Substring(0, opStr.Length - 2);
			op = ConvertOperatorFromString(opStr1);
			if (op != null) {
				str.Skip(-2);
				return op;
			}

			AddError(str, startIndex, "無効な演算子があります");
			return null;
		}

		//	文字列の終わりにつくのオペレータではあり得ない文字列を判定
		private bool IsPrefixString(string str)
		{ 
			// Lists the trailing pieces PushPrefixFromString can accept; only these may be split
			// off an operator run.
			switch(str) {
				case "+":
				case "-":
				case "!":
				case "~":
				case "++":
				case "--":
					return true;

				default:
					return false;
			}
		}

		private OperatorBase ConvertOperatorFromString(string opStr)
		{
			// Exact spelling lookup; unary-only spellings such as "!" and "~" are absent and give
			// null.
			switch (opStr)
			{
				case "!=":
					return new OperatorCompare(OperatorCompare.Type.NotEqual);

				case "%":
					return new OperatorValue(OperatorValue.Type.Mod);

				case "%=":
					return new OperatorAssignment(OperatorAssignment.Type.Mod);

				case "&":
					return new OperatorBinary(OperatorBinary.Type.And);

				case "&&":
					return new OperatorConditional(OperatorConditional.Type.LogicalAnd);

				case "&=":
					return new OperatorAssignment(OperatorAssignment.Type.And);

				case "*":
					return new OperatorValue(OperatorValue.Type.Mul);

				case "*=":
					return new OperatorAssignment(OperatorAssignment.Type.Mul);

				case "+":
					return new OperatorValue(OperatorValue.Type.Add);

				case "+=":
					return new OperatorAssignment(OperatorAssignment.Type.Add);

				case "-":
					return new OperatorValue(OperatorValue.Type.Sub);

				case "-=":
					return new OperatorAssignment(OperatorAssignment.Type.Sub);

				case "/":
					return new OperatorValue(OperatorValue.Type.Div);

				case "/=":
					return new OperatorAssignment(OperatorAssignment.Type.Div);

				case "<":
					return new OperatorCompare(OperatorCompare.Type.Less);

				case "<<":
					return new OperatorBinary(OperatorBinary.Type.LeftShift);

				case "<<=":
					return new OperatorAssignment(OperatorAssignment.Type.LeftShift);

				case "<=":
					return new OperatorCompare(OperatorCompare.Type.LessEqual);

				case "=":
					return new OperatorAssignment(OperatorAssignment.Type.Equal);

				case "==":
					return new OperatorCompare(OperatorCompare.Type.Equal);

				case ">":
					return new OperatorCompare(OperatorCompare.Type.Greater);

				case ">=":
					return new OperatorCompare(OperatorCompare.Type.GreaterEqual);

				case ">>":
					return new OperatorBinary(OperatorBinary.Type.RightShift);

				case ">>=":
					return new OperatorAssignment(OperatorAssignment.Type.RightShift);

				case "^":
					return new OperatorBinary(OperatorBinary.Type.Xor);

				case "^=":
					return new OperatorAssignment(OperatorAssignment.Type.Xor);

				case "|":
					return new OperatorBinary(OperatorBinary.Type.Or);

				case "||":
					return new OperatorConditional(OperatorConditional.Type.LogicalSum);

				case "|=":
					return new OperatorAssignment(OperatorAssignment.Type.Or);
			}

			return null;
		}

		//	取り出す前に演算子がPrefix(前置演算子)か調べる
		//	戻り値：０は前置演算子の処理をしていない
		private int PushPrefixFromString(StringEnumerator str)
		{
			// The string GetChars returns for prefixChars selects the operator, and null means no
			// prefix. Each accepted spelling pushes one prefix operator that applies to the
			// following value when the stack is reduced; any other spelling throws, and
			// CalcExpression2 records the message.
			int result = 0;
			int startIndex = str.CurrentIndex;
			string preStr = str.GetChars(prefixChars);
			switch (preStr) {
				case null:
					break;

				case "!":
					PushOperator(new OperatorPrefix(OperatorPrefix.Type.Not));
					result = 1;
					break;
				case "~":
					PushOperator(new OperatorPrefix(OperatorPrefix.Type.Reverse));
					result = 1;
					break;

				case "+":
					PushOperator(new OperatorPrefix(OperatorPrefix.Type.SignPlus));
					result = 1;
					break;
				case "++":
					PushOperator(new OperatorPrefix(OperatorPrefix.Type.Increment));
					result = 1;
					break;

				case "-":
					PushOperator(new OperatorPrefix(OperatorPrefix.Type.SignMinus));
					result = 1;
					break;
				case "--":
					PushOperator(new OperatorPrefix(OperatorPrefix.Type.Decrement));
					result = 1;
					break;

				default:
					throw new Exception(string.Format("無効なPrefix : {0}, {1}",
						str.String, startIndex));
			}

			return (result);
		}

		//	取り出した値から演算子がPostfix(後置演算子)か調べる
		//	値の右側に数値の符号がくるかもしれないので、Postfixは ＋＋と−−に限定して判定
		//	戻り値：０は後置演算子の処理をしていない
		private int PushPostfixFromString(StringEnumerator str)
		{
			// Takes ++ or -- after a value as a postfix only when the character after them cannot
			// start a value, so "a++" increments while "a++1" stays "a" plus "+1". The postfix is
			// pushed after the value and reduced like the other operators.
			char cur = str.Current;

			// + - のの種類をまず判定
			if (cur != '+' && cur != '-') {
				return (0);
			}
			// 次の文字が等しいかを判定
			if (cur != str.OffsetChar(1)) {
				return (0);
			}
			// その次の文字がこない場合も判定
			if (IsValueFirstChar(str.OffsetChar(2))) {
				return (0);
			}

			str.Skip(2);

			if (cur == '+') {
				PushOperator(new OperatorPostfix(OperatorPostfix.Type.Increment));
			} else {
				PushOperator(new OperatorPostfix(OperatorPostfix.Type.Decrement));
			}

			return (1);
		}

		private bool OperateStack()
		{
			// Pops the newest operator, which takes its operands from valueStack and pushes its
			// result; callers only call this when the depth check shows an operator of their own
			// is waiting.
			var op = operatorStack.Pop();
			return op.Operate(this, valueStack);
		}







		public bool CalcExpression1(string str)
		{
			// The enumerator is not reset here; SetExpressionString moves a fresh one onto its
			// first character.
			var inVal = new StringEnumerator(str);

			return CalcExpression1(inVal);
		}

		public bool CalcExpression1(StringEnumerator str)
		{
			// Each stage works on expressionStack, and the first failure stops the chain:
			// tokenize, resolve operator tokens, reorder to reverse Polish notation, compute.
			if( ! SetExpressionString(str) ){
				return (false);
			}

			if (!ConvertOperator()) {
				return (false);
			}

			if (!ConvertRPN()) {
				return (false);
			}

			if (!Operate()) {
				return (false);
			}

			return (true);
		}






		protected void	ClearStack()
		{
			// Forgets the previous result, tokens and open brackets; expressionString stays until
			// the next input replaces it.
			ResultValue = null;


			expressionStack.Clear();

			bracketStack.Clear();

		}


		private void	DebugOutput()
		{
			// Writes the token count and each token to the console.
			System.Console.WriteLine( string.Format("count : {0}", expressionStack.Count));
			foreach( var stack in expressionStack ){
				System.Console.Write( stack.ToString() + " ");
			}
			System.Console.Write( "\n" );	
		}


		//	スタック整理親関数
		private bool	SetExpressionString( StringEnumerator str )
		{
			ClearStack();
			ClearError();

			bool result = false;

			if (str != null) {
				// A negative index means the enumerator has not started; it is moved onto the
				// first character so AddExpression can read Current at once.
				if (str.CurrentIndex < 0) {
					str.Reset();
					str.MoveNext();
				}
				expressionString = str.String;

				result = AddExpression(str);
			}
			// Empty or all-whitespace input leaves no tokens and is an error even if tokenizing
			// succeeded.
			if (expressionStack.Count == 0) {
				AddError("式が空です");
				result = false;
			}
			return result;
		}


		//	文字列を順に解析して、キューに積んでいく
		private bool	AddExpression( StringEnumerator str )
		{
			// Dispatches on the current character until one starts no token. Order matters: digits
			// are tested before the format-character table, and the table before plain letters.
			// Tokens record a column for error messages.
			for ( ; ; ){
				var c = str.Current;

				// 数値
				if (char.IsDigit (c)) {
					bool ret = AddNumber(str);
					if (!ret) return (false);
					continue;
				}

				if (variableFormatChars.TryGetValue(c, out VariableFormatChar varType)) {
					bool ret = AddVariable(str, varType.Type, varType.UseGlobal);
					if (!ret) return (false);
					continue;
				}


				// 演算子
				if (operatorChar.IndexOf (c) >= 0) {
					var ret = AddOperator(str);
					if (!ret) return (false);
					continue;
				}

				// 括弧の開き
				if (c == '(') {

					expressionStack.Push(new OperatorBracketLeft());
					expressionStack.Current.Colmn = str.CurrentIndex;

					str.MoveNext();
					bracketStack.Push(c);
					continue;
				}

				// 括弧の終わり
				if (c == ')' || c == ']') {
					
					// A close bracket with nothing open is left unconsumed and ends tokenizing, so
					// an enclosing reader can deal with it.
					if (bracketStack.Count == 0) {
						// サイカッコの閉じは終わり
						// 括弧のネストは上位に任せる
						return (true);
					}

					// A close must match the latest open, so "(1]" is rejected.
					var top = bracketStack.Pop();
					if (top != GetPairBracket (c)) {
						// カッコ閉じが違っている
						AddError(str.CurrentIndex, "閉じ括弧が合っていません");
						return (false);
					}

					expressionStack.Push(new OperatorBracketRight(c));
					expressionStack.Current.Colmn = str.CurrentIndex;

					str.MoveNext();
					continue;
				}

				// 文字列
				if (c == '"') {
					var ret = GetBracketString(str, out string _text);
					if (!ret) {
						return (false);
					}
					expressionStack.Push(new ValueString(_text));
					expressionStack.Current.Colmn = str.CurrentIndex;
					continue;
				}

				// デフォルト値
				if (c == '@') {
					// Here '@' requires a default; in CalcExpression2 an unset default only leaves
					// the operand missing.
					if (DefaultValue == null) {
						AddError (str.CurrentIndex, "デフォルト値は無効です");
						return (false);
					}
					expressionStack.Push(DefaultValue);
					expressionStack.Current.Colmn = str.CurrentIndex;
					str.MoveNext();
					continue;
				}

				// 変数の判定
				if (c == '_' || char.IsLetter(c)) {
					// A bare name is an int variable in the current store, as in CalcExpression2.
					var ret = AddVariable(str, VariableType.Int);
					if (!ret) return (false);
					continue;
				}

				if (char.IsWhiteSpace (c)) {
					str.MoveNext();
					continue;
				}

				break;
			}

			// 終わり
			if (bracketStack.Count > 0) {
				AddError ("括弧が閉じられていません");
				return (false);
			}

			return (true);
		}

		//	数値を解析
		private bool	AddNumber( StringEnumerator str )
		{
			// startIndex is taken before AddHexNumber, which moves past a leading '0' even when no
			// 'x' follows; reading the range from here keeps that '0', so "05" still parses as 5.
			var startIndex = str.CurrentIndex;

			if (AddHexNumber(str))
				return (true);


			bool flagFloat = false;

			while (true) {
				char c = str.Current;
				if (char.IsDigit (c)) {
					if (!str.MoveNext()) {
						break;
					}
					continue;
				}

				// 小数点があればFloatでの計算
				if (c == '.') {
					// A second '.' ends the number, and since '.' starts no token, tokenizing
					// stops there as well.
					if (!flagFloat) {
						flagFloat = true;
						if (!str.MoveNext()) {
							break;
						}
						continue;
					}
				}

				break;
			}

			if (flagFloat) {
				if (float.TryParse (str.GetRange(startIndex), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) {
					expressionStack.Push(new ValueFloat(value));
					expressionStack.Current.Colmn = startIndex;
					return (true);
				} else {
					// Any TryParse failure is reported as out of range; "99999999999", for
					// example, exceeds int.
					AddError(str, startIndex, "float値が範囲外です");
				}

			} else {
				if (int.TryParse (str.GetRange (startIndex), out int value)) {
					expressionStack.Push (new ValueInt (value));
					expressionStack.Current.Colmn = startIndex;
					return (true);
				} else {
					AddError(str, startIndex, "int値が範囲外です");
				}
			}
			return (false);
		}

		private bool	AddHexNumber( StringEnumerator str )
		{
			// Requires "0x" with a lowercase x. The parsed range starts two characters after the
			// '0', so only the digits are read, and "0x" alone fails with an error.
			if (str.Current != '0') {
				return (false);
			}

			int startIndex = str.CurrentIndex;
			str.MoveNext();
			var style = NumberStyles.None;
			string styleChar = "0123456789";

			//	16進 "0x"チェック
			char c = str.Current;
			switch (c) {
				case 'x':
					str.MoveNext();
					style = NumberStyles.AllowHexSpecifier;
					styleChar = "0123456789abcdefABCDEF";
					break;

				default:
					return (false);
			}

			while(true) {
				c = str.Current;
				if (styleChar.IndexOf(c) < 0) {
					// 無効な文字はおしまい
					break;
				}
				if (!str.MoveNext()) {
					break;
				}
			}

			if (int.TryParse (str.GetRange(startIndex + 2), style, CultureInfo.InvariantCulture, out int value)) {
				expressionStack.Push (new ValueInt (value));
				expressionStack.Current.Colmn = startIndex;
				return (true);

			} else {
				AddError(str, startIndex, "int値が範囲外です : " + str.GetRange(startIndex));
				return (false);
			}
		}

		private bool AddVariable(StringEnumerator str, VariableType type, bool useGlobal = false)
		{
			// Fails early when the store for type is null. After an optional format character, a
			// digit starts an index variable, a letter or '_' a named one, and '[' an index
			// bracket computed at run time. The '[' goes on bracketStack so that the matching ']'
			// closes it.
			switch (type) {
				case VariableType.Int:
					if (IntVariable == null) {
						AddError(str, "数値変数は無効です");
						return (false);
					}
					break;

				case VariableType.String:
					if (StrVariable == null) {
						AddError(str, "文字変数は無効です");
						return (false);
					}
					break;
			}

			char c = str.Current;

			// 特別ケース
			if (variableFormatChars.ContainsKey(c)) {
				str.MoveNext();
				c = str.Current;
			}

			if (char.IsDigit(c)) {
				//	インデックス変数
				return AddIndexVariable(str, type, useGlobal);

			} else if (char.IsLetter(c) || c == '_') {
				// キー変数
				return AddKeyVariable(str, type, useGlobal);

			} else if (c == '[') {
				//	演算子のブラケット
				expressionStack.Push(new OperatorVariableBracket(type, GetVariable(type, useGlobal)));
				expressionStack.Current.Colmn = str.CurrentIndex;

				str.MoveNext();
				bracketStack.Push(c);
				return (true);
			} 
			AddError(str, "変数名が不正です");
			return (false);
		}

		private Variable GetVariable(VariableType type, bool useGlobal)
		{
			// Returns null for any type other than Int or String.
			switch (type) {
				case VariableType.Int:
					return GetIntVariable(useGlobal);

				case VariableType.String:
					return GetStrVariable(useGlobal);
			}
			return null;
		}

		private Variable<int> GetIntVariable(bool useGlobal)
		{
			// With useGlobal, ParentVariable links are followed to the store that has no parent;
			// otherwise the current store is used.
			var variable = IntVariable;
			if (useGlobal) {
				while (variable.ParentVariable != null) {
					variable = variable.ParentVariable;
				}
			}
			return variable;
		}
		private Variable<string> GetStrVariable(bool useGlobal)
		{
			var variable = StrVariable;
			if (useGlobal) {
				while (variable.ParentVariable != null) {
					variable = variable.ParentVariable;
				}
			}
			return variable;
		}


		//	インデックスの変数
		private bool	AddIndexVariable( StringEnumerator str, VariableType type, bool useGlobal )
		{
			// Parses and range-checks the index, then binds it in the current or root store for
			// type.
			var startIndex = str.CurrentIndex;

			if (!GetVariableValue(str, out int value, type)) {
				return (false);
			}

			switch (type) {
				case VariableType.Int:{
					var variable = GetIntVariable(useGlobal);
					expressionStack.Push (new VariableInt (this, variable, value));
					break;
				}
				case VariableType.String: {
					var variable = GetStrVariable(useGlobal);
					expressionStack.Push(new VariableString (this, variable, value));
					break;
				}
				default:
					return (false);
			}
			expressionStack.Current.Colmn = startIndex;
			return (true);
		}

		//	キーの文字列
		private bool	AddKeyVariable( StringEnumerator str, VariableType type, bool useGlobal )
		{
			// Reads the name, then binds it in the current or root store for type.
			var startIndex = str.CurrentIndex;

			if (!GetVariableString(str, out string value)) { 
				return (false);
			}

			switch (type) {
				case VariableType.Int: {
					var variable = GetIntVariable(useGlobal);
					expressionStack.Push (new VariableInt (this, variable, value));
					break;
				}
				case VariableType.String: {
					var variable = GetStrVariable(useGlobal);
					expressionStack.Push (new VariableString (this, variable, value));
					break;
				}
				default:
					return (false);
			}

			expressionStack.Current.Colmn = startIndex;
			return (true);
		}

		//	オペレータの登録
		private bool	AddOperator( StringEnumerator str )
		{
			// Takes the whole run of operator characters, such as "+-", as one unresolved token;
			// ConvertOperator decides later what it means.
			var startIndex = str.CurrentIndex;

			while (!str.IsEnd) {
				if (operatorChar.IndexOf(str.Current) < 0) {
					break;
				}
				str.MoveNext();
			}
			var opStr = str.GetRange( startIndex );

			//	未定義のオペレータ
			expressionStack.Push ( new OperatorUnknown( opStr ) );
			expressionStack.Current.Colmn = startIndex;
			return (true);
		}


		//	値に変換する変数文字列を取得
		private bool	GetVariableString( StringEnumerator str, out string value )
		{
			// A leading backslash is skipped while scanning but stays in the name, because the
			// range starts before it. Letters, digits and '_' follow, so "ab1" is one name here,
			// unlike in GetVariableNameFromString.
			value = null;

			var startIndex = str.CurrentIndex;

			if (str.Current == '\\') {
				str.MoveNext();
			}

			while (!str.IsEnd) {
				var c = str.Current;
				if (!char.IsLetterOrDigit (c) &&
				    c != '_') {
					break;
				}
				if (!str.MoveNext()) {
					break;
				}
			}

			value = str.GetRange(startIndex);
			return (true);
		}

		//	インデックスの数値を取得
		private bool	GetVariableValue( StringEnumerator str, out int value, VariableType type )
		{
			// The index must lie in 0 to Capacity - 1 of IntVariable or StrVariable for type.
			// Digits too many for int fail TryParse and give the second error; either way value is
			// reset to 0.
			var startIndex = str.CurrentIndex;

			while (!str.IsEnd) {
				char c = str.Current;
				if (!char.IsDigit(c)) {
					break;
				}
				str.MoveNext();
			}

			if (int.TryParse (str.GetRange(startIndex), out value)) {
				int max = 0;
				switch (type) {
					case VariableType.Int:
						max = IntVariable.Capacity;
						break;
					case VariableType.String:
						max = StrVariable.Capacity;
						break;
				}
				if (value >= 0 && value < max) {
					return (true);
				} else {
					AddError(str, startIndex, "変数が範囲外です");
					value = 0;
					return (false);
				}
			} else {
				AddError(str, startIndex, "変数の範囲が不正です");
				value = 0;
				return (false);
			}
		}

		//	カッコ文字列の取得
		private bool	GetBracketString( StringEnumerator str, out string _text )
		{
			_text = null;

			// Reads a double-quoted string. After a backslash, f, n, r and t become control
			// characters and any other character is taken literally, so \" adds a quote and \\ a
			// backslash.
			char first = str.Current;
			var startIndex = str.CurrentIndex;

			if (first != '"') {
				return (false);
			}


			var text = new StringBuilder();
			bool flag = false;
			while (str.MoveNext()) {
				char c = str.Current;

				if (flag) {
					switch (c) {
						case 'f': c = '\f'; break;
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
					}
					text.Append (c);
					flag = false;
					continue;
				}

				if (c == first) {
					_text = text.ToString ();
					str.MoveNext ();
					return (true);
				}

				if (c == '\\') {
					flag = true;
					continue;
				}

				text.Append (c);

			}

			AddError(startIndex, "文字列の閉じ括弧が見つかりません");
			return (false);
		}

		//	未定義演算子を定義済演算子に変換
		//	文字列に合った演算子がセットされるノードを作る
		protected bool	ConvertOperator()
		{
			// Walks the tokens and asks each operator still at Priority.Unknown to convert itself,
			// passing the enumerator; one that cannot is reported with its column and text.
			var enumerator = expressionStack;
			enumerator.Reset();

			while (enumerator.MoveNext()) {
				StackBase command = enumerator.Current;
				if (command.IsValue) {
					continue;
				}
				var op = command as OperatorBase;
				if (op.Priority != Priority.Unknown) {
					continue;
				}

				if (op.Convert(enumerator)) {
					continue;
				}
				var opUnknown = op as OperatorUnknown;
				AddError(opUnknown.Colmn, " \"" + opUnknown.String + "\" : 演算子が不明です");
				return (false);
			}
			return (true);
		}

		//	中間記法から逆ポーランド記法に変換する
		protected bool	ConvertRPN()
		{
			// Reorders the tokens with the shunting-yard method. Values go straight to the output;
			// operators wait in tmpStack, and a close bracket flushes back to its open. Two values
			// in a row, as in "1 2", are rejected because no operator joins them. The output
			// replaces expressionStack.
			var enumerator = expressionStack;
			enumerator.Reset();

			var tmpStack = new ValueStack<OperatorBase>();
			var dstStack = new ValueStack<StackBase>();

			StackBase node = null;
			StackBase prev = null;
			while (enumerator.MoveNext()) {
				prev = node;
				node = enumerator.Current;

				if (node.IsValue) {
					if (prev != null && prev.IsValue) {
						AddError(node.Colmn, "数値が連続しています");
						return (false);
					}
					dstStack.Push(node);
					continue;
				}

				var op = node as OperatorBase;
				if (op.IsBracketRight) {
					if (!CloseBracket(tmpStack, dstStack, op)) {
						return (false);
					}
					continue;
				}

				if (!PushOperator(tmpStack, dstStack, op)) {
					return (false);
				}
			}

			// Leftover operators follow in stack order, and an unmatched open bracket found here
			// is recorded as an error.
			while (tmpStack.Count > 0) {
				var op = tmpStack.Pop();
				if (op.IsBracket) {
					AddError(op.Colmn, "括弧が閉じられていません");
				}
				dstStack.Push(op);
			}

			expressionStack = dstStack;

			return (true);
		}

		//	演算子の整理
		protected bool	PushOperator( ValueStack<OperatorBase> tmpStack, ValueStack<StackBase> dstStack, OperatorBase op )
		{
			// Moves waiting operators whose Priority is not greater than op's to the output,
			// stopping at a bracket, so lower numbers bind tighter and equal ones run left to
			// right, matching CalcExpression2.
			OperatorBase top = null;
			while (tmpStack.Count > 0) {
				OperatorBase i = tmpStack.Current;
				if (i.IsBracket || i.Priority > op.Priority) {
					break;
				}

				top = tmpStack.Pop();
				dstStack.Push (top);
			}
			tmpStack.Push (op);

			return (true);
		}

		// 閉じカッコの場合のスタック操作
		protected bool	CloseBracket(ValueStack<OperatorBase> tmpStack, ValueStack<StackBase> dstStack, OperatorBase op)
		{
			// Moves operators to the output down to the nearest open bracket, which is dropped. A
			// variable index bracket is instead re-emitted after its contents, so it runs once the
			// index has been computed.
			OperatorBase top = null;
			while (tmpStack.Count > 0) {
				top = tmpStack.Pop ();
				if (top.IsBracket) {
					break;
				}
				dstStack.Push (top);
			}

			if (top == null || !top.IsBracket) {
				AddError(op.Colmn, "閉じ括弧に対応する開き括弧がありません");
				return (false);
			}

			var cur = op.BracketChar;
			if (top.BracketChar != GetPairBracket (cur)) {
				AddError(op.Colmn, "閉じ括弧が合っていません");
				return (false);
			}

			if (top.Priority == Priority.Variable) {
				var varOp = top as OperatorVariableBracket;
				dstStack.Push(new OperatorVariableBracket(varOp.VariableType, varOp.targetVariable));
			}
			return (true);
		}

		private char GetPairBracket(char c)
		{
			// Any other character gives '\0'.
			switch (c) {
				case '(': return (')');
				case ')': return ('(');
				case '[': return (']');
				case ']': return ('[');
				default: return ('\0');
			}
		}

		//	計算実行
		protected bool	Operate()
		{
			// Runs the reverse Polish tokens: values are pushed, and each operator takes from and
			// pushes to a local value stack. Exactly one value must remain. A VariableInt or
			// VariableString result is replaced by its current content, unlike the key variable
			// CalcExpression2 may leave.
			var enumerator = expressionStack;
			enumerator.Reset();

			var valueStack = new ValueStack<ValueBase>();
			while (enumerator.MoveNext()) {
				StackBase command = enumerator.Current;
				if (command.IsValue) {
					valueStack.Push( command as ValueBase );
					continue;
				}
				var op = command as OperatorBase;

				if (! op.Operate( this, valueStack )) {
					return (false);
				}
			}

			if (valueStack.Count != 1) {
				AddError("演算結果が決定しませんでした");
				return (false);
			}

			ResultValue = valueStack.Pop ();

			switch (ResultValue.Type) {
				case ValueType.VariableInt: {
					ResultValue.GetInt(out int result);
					ResultValue = new ValueInt(result);
					break;
				}
				case ValueType.VariableString: {
					ResultValue.GetString(out string result);
					ResultValue = new ValueString(result);
					break;
				}
			}

			return (true);
		}
	
		public bool IsError {
			get { return Errors.Count > 0; }
		}
		public void ClearError() {
			// Also turns error recording back on, in case a trial parse threw before restoring it.
			disableError = false;
			Errors.Clear();
		}

		public void AddError(string msg) {
			// Both text-based overloads respect disableError; the other overloads pass through
			// them.
			if (disableError) {
				return;
			}
			Errors.Add(msg);
		}
		public void AddError(string str, int index, string msg) {
			if (disableError) {
				return;
			}
			// Formats "text (index : char) : message", with an empty char when index is outside
			// the text; for text "1+$", index 2 and message m this gives "1+$ (2 : $) : m".
			string c = (str != null && index >= 0 && index < str.Length) ? str[index].ToString() : "";
			Errors.Add (string.Format ("{0} ({1} : {2}) : {3}", str, index, c, msg));
		}
		public void AddError(int index, string msg) {
			// Quotes expressionString, so its positions refer to CalcExpression1 input.
			AddError(expressionString, index, msg);
		}
		public void AddError(StringEnumerator str, string msg) {
			AddError (str.String, str.CurrentIndex, msg);
		}
		public void AddError(StringEnumerator str, int index, string msg) {
			AddError (str.String, index, msg);
		}
	}
}
