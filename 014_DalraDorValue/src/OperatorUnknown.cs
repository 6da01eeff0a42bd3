/*
 * Resolves a run of operator characters held as one token, such as "*-" or "++-", into concrete
 * operator objects in the token sequence. Convert first tries the whole text as one operator. It
 * picks postfix, prefix, binary or assignment forms from whether the elements on each side are
 * values or brackets. If that fails, it peels off a trailing sign, '!' or '~', a leading "++" or
 * "--", or a trailing two-character piece, and looks each piece up in the Get*Operator tables. It
 * then converts the middle piece and adds the unary pieces with Insert and MoveNext. A leading '='
 * or "==" can be split off, leaving the rest as a new unknown token.
 */
using System;
namespace DalraDor.Value
{
    /// <summary>
    /// 未知の演算子を扱うクラス。
    /// 文字列を比較し、有効な演算子ならば適切な演算子に変更する。
    /// </summary>
    public class OperatorUnknown : OperatorBase
    {
        /// <summary>
        /// 演算子として不的確な文字列(演算子OR演算子と思われるもの)
        /// </summary>
        private string operatorString;
        /// <summary>
        /// Exposes the raw text; ToString shows the same text wrapped in double quotes.
        /// </summary>
        public string String
        {
            get => operatorString;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="str">演算子になりうる文字列</param>
        public OperatorUnknown(string str)
        {
            Priority = Priority.Unknown;    //優先度を最大にする。
            operatorString = str;
        }
        /// <summary>
        /// 自身の中の文字列を演算子に変更し、前後の値を演算子に渡し、
        /// 演算子を文列の中に戻す。
        /// </summary>
        /// <param name="enumerator"></param>
        /// <returns></returns>
        public override bool Convert(ValueStack<StackBase> enumerator)
        {
            // Every false return leaves the sequence unchanged, because each Convert* helper below
            // replaces the current element only when it also returns true.
            if (string.IsNullOrEmpty(operatorString))
            {
                return false;
            }
            // The neighbours are read once and reused for every attempt below, even after the text
            // has been split into pieces.
            StackBase left = enumerator.Get(-1);
            StackBase right = enumerator.Get(1);
            string str = operatorString;
            //単一で判別できる演算子を探して、ヒットしていたら終了
            if (ConvertSingleOperator(enumerator, str, left, right))
            {
                return true;
            }

            string postfix = null;
            // prefix starts as the last character, e.g. "*-" gives "-"; GetOperatorRight returns
            // null for text of one character or less, so an unmatched single character fails here.
            string prefix = GetOperatorRight(str, 1);
            if (prefix == null)
            {
                return false;
            }

            // Trailing sign case, e.g. "*-" between two values: head "*" becomes a Mul operator,
            // then MoveNext and Insert add a SignMinus prefix operator. The head is never tried as
            // a prefix operator, and str is not shortened, so later steps still see the full text
            // if this fails.
            if (prefix == "+" || prefix == "-")
            {
                string head = str.Substring(0, str.Length - 1);
                if (ConvertSingleOperator(enumerator, head, left, right, false))
                {
                    enumerator.MoveNext();
                    enumerator.Insert(GetPrefixUnaryOperator(prefix));
                    return true;
                }
            }
            // For '!' or '~' str itself is shortened, so on failure the later splitting works on
            // the text without it and prefix keeps the '!' or '~'. The else branch clears prefix
            // for every other last character, including a '+' or '-' whose attempt above failed.
            if (prefix == "!" || prefix == "~")
            {
                str = str.Substring(0, str.Length - 1);
                if (ConvertSingleOperator(enumerator, str, left, right, false))
                {
                    enumerator.MoveNext();
                    enumerator.Insert(GetPrefixUnaryOperator(prefix));
                    return true;
                }
            }
            else
            {
                prefix = null;
            }

            // index is the position of the first character that is not '+' or '-', or -1 when the
            // text is made only of those two characters.
            int index = IndexOfNotAdditional(str);
            if (index < 0)
            {
                // An all-sign run is split by its length into an optional postfix pair for the
                // left operand, one binary sign, and an optional prefix for the right operand.
                int count = str.Length;
                switch (count)
                {
                    // e.g. "+-" splits into binary "+" and prefix "-".
                    case 2:
                        prefix = str.Substring(1);
                        str = str.Substring(0, 1);
                        break;
                    // e.g. "++--" splits into postfix "++", binary "-" and prefix "-".
                    case 4:
                        prefix = str.Substring(3);
                        postfix = str.Substring(0, 2);
                        str = str.Substring(2, 1);
                        break;

                    // Same split, but the last two characters become the prefix, e.g. "++-++"
                    // gives postfix "++", binary "-" and prefix "++".
                    case 5://変数演算用に
                        prefix = str.Substring(3);
                        postfix = str.Substring(0, 2);
                        str = str.Substring(2, 1);
                        break;

                    // Three signs can split two ways. An int variable on the left takes a postfix
                    // pair ("++-" as "++" then "-"); otherwise one on the right takes a prefix
                    // pair ("-++" as "-" then "++"). With neither, the text is rejected.
                    case 3:
                        VariableInt leftVariable = left as VariableInt;
                        VariableInt rightVariable = right as VariableInt;
                        if (leftVariable != null)
                        {
                            postfix = str.Substring(0, 2);
                            str = str.Substring(2);
                        }
                        else if (rightVariable != null)
                        {
                            prefix = str.Substring(1);
                            str = str.Substring(0, 1);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    // Sign runs of other lengths are not split.
                    default:
                        return false;
                }
            }
            // When the first non-sign character is at position 2 or 3, the first two characters
            // become the postfix piece, e.g. "++*" gives postfix "++" and "*", and "---=" gives
            // "--" and "-=". Positions 0 and 1 leave the text as it is, and 4 or more is rejected.
            switch (index)
            {
                case -1:
                case 0:
                case 1:
                    break;
                case 2:
                case 3:
                    postfix = str.Substring(0, 2);
                    str = str.Substring(2);
                    break;
                default:
                    return false;
            }

            // With no prefix yet, the last two characters are taken as the prefix, e.g. "*++"
            // leaves "*" with prefix "++". If those two are not a prefix operator, the lookup
            // below fails and Convert returns false; text of two characters or less is not split.
            if (prefix == null)
            {
                prefix = GetOperatorRight(str, 2);
                if (prefix != null)
                {
                    //文字列の右にある演算子を単体の演算子から探し出し、なくなったらその演算子として扱う。
                    str = str.Substring(0, str.Length - 2);
                }
            }

            // Both unary pieces are looked up before anything is replaced, so an unknown piece
            // makes Convert fail with the sequence untouched.
            OperatorBase preOperator = null;
            OperatorBase postOperator = null;
            //単項演算子のチェック

            if (prefix != null)
            {
                preOperator = GetPrefixUnaryOperator(prefix);
                if (preOperator == null)
                {
                    return false;
                }
            }
            if (postfix != null)
            {
                postOperator = GetPostfixUnaryOperator(postfix);
                if (postOperator == null)
                {
                    return false;
                }
            }

            // The middle piece can only become a binary, assignment or '=' operator here, since
            // both unary checks are switched off.
            if (!ConvertSingleOperator(enumerator, str, left, right, false, false))
            {
                return false;
            }

            // The orders differ: the postfix operator is inserted before MoveNext, the prefix
            // operator after it, as in the sign cases above.
            if (postOperator != null)
            {
                enumerator.Insert(postOperator);
                enumerator.MoveNext();
            }
            if (preOperator != null)
            {
                enumerator.MoveNext();
                enumerator.Insert(preOperator);
            }
            return true;

        }
        /// <summary>
        /// Returns the last size characters only when the text is strictly longer than size, so a
        /// piece is never the whole text; e.g. ("*++", 2) gives "++" and ("++", 2) gives null.
        /// </summary>
        private string GetOperatorRight(string str, int size)
        {
            int count = str.Length;
            if (count <= size)
            {
                return null;
            }
            return str.Substring(count - size);
        }
        /// <summary>
        /// Returns the first size characters under the same rule: null unless the text is longer
        /// than size.
        /// </summary>
        private string GetOperatorLeft(string str, int size)
        {
            int count = str.Length;
            if (count <= size)
            {
                return null;
            }
            return str.Substring(0, size);
        }

        /// <summary>
        /// e.g. "+-*" gives 2, "*" gives 0, and "+-" or an empty string gives -1.
        /// </summary>
        private int IndexOfNotAdditional(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                switch (str[i])
                {
                    case '+':
                    case '-':
                        continue;
                    default:
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Tries one piece of text in a fixed order: postfix, prefix, binary, assignment, then a
        /// leading '='. A value or bracket on the right blocks the postfix attempt and one on the
        /// left blocks the prefix attempt, so "++" after a value and before an operator becomes
        /// postfix. Binary and assignment are tried only with operands on both sides, and the two
        /// flags let callers skip the unary attempts.
        /// </summary>
        private bool ConvertSingleOperator(ValueStack<StackBase> enumerator, string str, StackBase left, StackBase right, bool isCheckPrefix = true, bool isCheckPostfix = true)
        {
            bool isLeftVariable = left == null ? false : left.IsValue || left.IsBracket;
            bool isRightVariable = right == null ? false : right.IsValue || right.IsBracket;
            if (isCheckPostfix)
            {
                if (!isRightVariable)
                {//右が値でないならば、後置演算子として判定してみる。
                    if (ConvertPostfixUnaryOperator(enumerator, str, left))
                    {//演算できたら終了
                        return true;
                    }
                }
            }
            if (isCheckPrefix)
            {
                if (!isLeftVariable)
                {//左が値でないならば、前置演算子として判定してみる
                    if (ConvertPrefixUnaryOperator(enumerator, str, right))
                    {
                        return true;
                    }
                }
            }

            if (isLeftVariable && isRightVariable)
            {//両方値ならば、二項演算子・代入演算子として判定する。
                if (ConvertBinaryOperator(enumerator, str, left, right))
                {
                    return true;
                }
                if (ConvertAssignmentOperator(enumerator, str, left, right))
                {
                    return true;
                }
            }

            // The '=' check runs whatever the neighbours are, and it can split a leading "=" or
            // "==" off longer text.
            if (ConvertEqualOperator(enumerator, str))
            {//代入演算子の=を探して変換
                return true;
            }
            return false;
        }
        /// <summary>
        /// 代入演算子の'='かどうかをチェックして、
        /// 代入演算子なら実際の演算子に変換し、次にスタックするように切り替える
        /// </summary>
        /// <param name="enumerator"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool ConvertEqualOperator(ValueStack<StackBase> enumerator, string str)
        {
            // index counts the characters consumed: 1 for "=", or 2 for "==", which becomes an
            // equality comparison rather than an assignment.
            int index = 1;
            OperatorBase assignmentOperator;

            if (str[0] != '=')
            {
                return false;
            }
            if (str.Length >= 2 && str[1] == '=')
            {
                index = 2;
                assignmentOperator = new OperatorCompare(OperatorCompare.Type.Equal);
            }
            else
            {
                assignmentOperator = new OperatorAssignment(OperatorAssignment.Type.Equal);
            }
            // If text remains, the current element becomes a new unknown token holding the rest
            // and the operator is inserted, e.g. "==!" gives an equality comparison plus an
            // unknown "!".
            if (str.Length == index)
            {
                enumerator.Replace(assignmentOperator);
            }
            else
            {
                var rightTarget = new OperatorUnknown(str.Substring(index));
                enumerator.Replace(rightTarget);
                enumerator.Insert(assignmentOperator);
            }
            return true;
        }

        /// <summary>
        /// 指定した文字列から後置単項演算子を作成し、演算子を置き換える
        /// </summary>
        /// <param name="enumerator"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool ConvertPostfixUnaryOperator(ValueStack<StackBase> enumerator, string str, StackBase left)
        {
            // Replaces the current element only when the text is "++" or "--"; otherwise nothing
            // changes.
            OperatorBase op = GetPostfixUnaryOperator(str);
            if (op != null)
            {
                //演算子を置き換える
                enumerator.Replace(op);
                return true;
            }
            return false;

        }

        /// <summary>
        /// 指定した文字列から前置単項演算子を作成し、演算子を置き換える
        /// </summary>
        /// <param name="enumerator"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool ConvertPrefixUnaryOperator(ValueStack<StackBase> enumerator, string str, StackBase right)
        {
            // Accepts "++", "--", "+", "-", "!" and "~".
            OperatorBase op = GetPrefixUnaryOperator(str);
            if (op != null)
            {
                //演算子を置き換える
                enumerator.Replace(op);
                return true;
            }
            return false;
        }
        private bool ConvertBinaryOperator(ValueStack<StackBase> enumerator, string str, StackBase left, StackBase right)
        {
            // The binary table includes "==", so equality between two values is matched here
            // before the '=' split is tried.
            OperatorBase op = GetBinaryOperator(str);
            if (op != null)
            {
                //演算子を置き換える
                enumerator.Replace(op);
                return true;
            }
            return false;
        }
        private bool ConvertAssignmentOperator(ValueStack<StackBase> enumerator, string str, StackBase left, StackBase right)
        {
            // Reached only when both neighbours are values and the binary table did not match, so
            // "==" never gets here.
            OperatorBase op = GetAssignmentOperator(str);
            if (op != null)
            {
                //演算子を置き換える
                enumerator.Replace(op);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each call builds a new operator object; null means the text is not a postfix operator.
        /// </summary>
        private OperatorBase GetPostfixUnaryOperator(string str)
        {
            switch (str)
            {
                case "++":
                    return new OperatorPostfix(OperatorPostfix.Type.Increment);
                case "--":
                    return new OperatorPostfix(OperatorPostfix.Type.Decrement);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Sign and logical forms are single characters, while increment and decrement need two.
        /// </summary>
        private OperatorBase GetPrefixUnaryOperator(string str)
        {
            switch (str)
            {
                case "++":
                    return new OperatorPrefix(OperatorPrefix.Type.Increment);
                case "--":
                    return new OperatorPrefix(OperatorPrefix.Type.Decrement);
                case "+":
                    return new OperatorPrefix(OperatorPrefix.Type.SignPlus);
                case "-":
                    return new OperatorPrefix(OperatorPrefix.Type.SignMinus);
                case "!":
                    return new OperatorPrefix(OperatorPrefix.Type.Not);
                case "~":
                    return new OperatorPrefix(OperatorPrefix.Type.Reverse);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Arithmetic maps to OperatorValue, shifts and bit operations to OperatorBinary,
        /// comparisons to OperatorCompare, and "&amp;&amp;" and "||" to OperatorConditional.
        /// </summary>
        private OperatorBase GetBinaryOperator(string str)
        {
            switch (str)
            {
                case "+":
                    return new OperatorValue(OperatorValue.Type.Add);
                case "-":
                    return new OperatorValue(OperatorValue.Type.Sub);
                case "*":
                    return new OperatorValue(OperatorValue.Type.Mul);
                case "/":
                    return new OperatorValue(OperatorValue.Type.Div);
                case "%":
                    return new OperatorValue(OperatorValue.Type.Mod);
                case "<<":
                    return new OperatorBinary(OperatorBinary.Type.LeftShift);
                case ">>":
                    return new OperatorBinary(OperatorBinary.Type.RightShift);
                case "&":
                    return new OperatorBinary(OperatorBinary.Type.And);
                case "^":
                    return new OperatorBinary(OperatorBinary.Type.Xor);
                case "|":
                    return new OperatorBinary(OperatorBinary.Type.Or);
                case "<":
                    return new OperatorCompare(OperatorCompare.Type.Less);
                case "<=":
                    return new OperatorCompare(OperatorCompare.Type.LessEqual);
                case ">":
                    return new OperatorCompare(OperatorCompare.Type.Greater);
                case ">=":
                    return new OperatorCompare(OperatorCompare.Type.GreaterEqual);
                case "==":
                    return new OperatorCompare(OperatorCompare.Type.Equal);
                case "!=":
                    return new OperatorCompare(OperatorCompare.Type.NotEqual);
                case "&&":
                    return new OperatorConditional(OperatorConditional.Type.LogicalAnd);
                case "||":
                    return new OperatorConditional(OperatorConditional.Type.LogicalSum);

                default:
                    return null;
            }
        }
        /// <summary>
        /// Only the shift assignments have three characters.
        /// </summary>
        private OperatorBase GetAssignmentOperator(string str)
        {
            switch (str)
            {
                case "+=":
                    return new OperatorAssignment(OperatorAssignment.Type.Add);
                case "-=":
                    return new OperatorAssignment(OperatorAssignment.Type.Sub);
                case "*=":
                    return new OperatorAssignment(OperatorAssignment.Type.Mul);
                case "/=":
                    return new OperatorAssignment(OperatorAssignment.Type.Div);
                case "%=":
                    return new OperatorAssignment(OperatorAssignment.Type.Mod);
                case "&=":
                    return new OperatorAssignment(OperatorAssignment.Type.And);
                case "^=":
                    return new OperatorAssignment(OperatorAssignment.Type.Xor);
                case "|=":
                    return new OperatorAssignment(OperatorAssignment.Type.Or);
                case "<<=":
                    return new OperatorAssignment(OperatorAssignment.Type.LeftShift);
                case ">>=":
                    return new OperatorAssignment(OperatorAssignment.Type.RightShift);
                case "=":
                    return new OperatorAssignment(OperatorAssignment.Type.Equal);
                default:
                    return null;
            }
        }

        /// <summary>
        /// e.g. text *- prints as "*-".
        /// </summary>
        public override string ToString()
        {
            return "\"" + operatorString + "\"";
        }
    }
}
