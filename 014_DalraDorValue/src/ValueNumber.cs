/*
 * Numeric value base that adds in-place negation; the default Negative does nothing.
 */
namespace DalraDor.Value
{
    public class ValueNumber : ValueBase
    {
        public virtual void Negative() { }
    }
}
