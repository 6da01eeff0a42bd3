/*
 * Converts Color and Color32 values to and from four-element arrays in r, g, b, a order, so
 * ToArray followed by FromArray restores the same components.
 */
using UnityEngine;

namespace DalraDor
{
    public static class ColorExtension
    {
        public static float[] ToArray(this Color self)
        {
            var array = new float[4];
            array[0] = self.r;
            array[1] = self.g;
            array[2] = self.b;
            array[3] = self.a;
            return array;
        }

        /// <summary>
        /// Color is a struct, so self is a copy: the caller must use the returned value, because
        /// the receiver variable is not changed.
        /// </summary>
        public static Color FromArray(this Color self, float[] array)
        {
            // A null array or any length other than four returns self unchanged instead of
            // throwing.
            if (array == null || array.Length != 4)
            {
                return self;
            }

            self.r = array[0];
            self.g = array[1];
            self.b = array[2];
            self.a = array[3];
            return self;
        }

        public static byte[] ToArray(this Color32 self)
        {
            var array = new byte[4];
            array[0] = self.r;
            array[1] = self.g;
            array[2] = self.b;
            array[3] = self.a;
            return array;
        }

        /// <summary>
        /// The same rules apply as for the Color overload: assign the result, and a bad array
        /// yields self as it was given.
        /// </summary>
        public static Color32 FromArray(this Color32 self, byte[] array)
        {
            if (array == null || array.Length != 4)
            {
                return self;
            }

            self.r = array[0];
            self.g = array[1];
            self.b = array[2];
            self.a = array[3];
            return self;
        }
    }
}
