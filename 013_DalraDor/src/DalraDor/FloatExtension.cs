/*
 * True only for values from -float.Epsilon to float.Epsilon inclusive, the smallest positive
 * float.
 */
namespace DalraDor
{
    public static class FloatExtension
    {
        public static bool IsZero(this float self)
        {
            return self <= float.Epsilon && self >= -float.Epsilon;
        }
    }
}
