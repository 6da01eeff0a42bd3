namespace DalraDor.Value
{
    /// <summary>
    /// 左かっこ演算子。
    /// </summary>
    public class OperatorBracketLeft : OperatorBase
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public OperatorBracketLeft()
        {
            Priority = Priority.Bracket;

            // Only '(' is ever created as a left bracket, though IsBracketLeft also accepts '['.
            BracketChar = '(';
        }

        public override string ToString()
        {
            return "(";
        }
    }
}
