/*
 * Marks a % in an expression with the Variable priority and prints as %; it overrides no Operate,
 * so evaluating it uses the base behaviour.
 */
namespace DalraDor.Value
{
    /// <summary>
    /// 変数%の演算子。
    /// </summary>
    public class OperatorPercent : OperatorBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OperatorPercent()
        {
            Priority = Priority.Variable;
        }

        public override string ToString()
        {
            return "%";
        }
    }
}
