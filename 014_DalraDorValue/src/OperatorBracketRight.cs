namespace DalraDor.Value
{
    /// <summary>
    /// 右かっこ演算子。
    /// </summary>
    public class OperatorBracketRight : OperatorBase
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public OperatorBracketRight(char bracketChar = ')')
        {
            Priority = Priority.Bracket;

            // Passing ']' makes the closing bracket for '[' while sharing the same priority.
            BracketChar = bracketChar;
        }

        public override string ToString()
        {
            return BracketChar.ToString() ?? "";
        }
    }
}
