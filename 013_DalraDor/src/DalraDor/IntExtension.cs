/*
 * Tests a half-open range, with min included and maxPlusOne excluded, so 5.InRange(0, 5) is false
 * and 4.InRange(0, 5) is true.
 */
namespace DalraDor
{
    public static class IntExtension
    {
        public static bool InRange(this int self, int min, int maxPlusOne)
        {
            return (self >= min) && (self < maxPlusOne);
        }
    }
}
