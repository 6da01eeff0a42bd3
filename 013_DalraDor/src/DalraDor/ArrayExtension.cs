/*
 * Makes a new array of the same length and copies every element of the source into it;
 * reference-type elements are shared, not cloned.
 */
namespace DalraDor
{
    public static class ArrayExtension
    {
        /// 配列をコピー
        public static T[] Copy<T>(this T[] src)
        {
            var dst = new T[src.Length];
            src.CopyTo(dst, 0);
            return dst;
        }
    }
}
