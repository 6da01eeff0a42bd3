/*
 * Parses hex text that must begin with '$' or "0x" into an int and records success in IsOK. Set
 * clears the previous result, removes the prefix through CheckHeader, then parses the rest with
 * the invariant culture. A string without either prefix fails and leaves Value at 0.
 */
using System.Globalization;

namespace DalraDor
{
    /// <summary>
    /// 16進数文字列用処理
    /// </summary>
    public class HexString
    {
        /// <summary>
        /// int値に変換
        /// </summary>
        public int Value { get; protected set; }

        /// <summary>
        /// 成功しているか
        /// </summary>
        public bool IsOK { get; protected set; } = false;

        /// <summary>
        /// Both prefix switches start as true, and CheckHeader tries '$' before "0x".
        /// </summary>
        private bool isEnable0x = true;
        private bool isEnableDollar = true;

        public HexString()
        {
            Clear();
        }

        public HexString(string str)
        {
            Set(str);
        }

        public void Clear()
        {
            Value = 0;
            IsOK = false;
        }

        public bool Set(string str)
        {
            Clear();

            // CheckHeader indexes str[0], which relies on the empty check coming first in this
            // condition.
            if (string.IsNullOrEmpty(str) || CheckHeader(ref str) == false)
            {
                return false;
            }

            var culture = CultureInfo.InvariantCulture;

            // HexNumber reads bare hex digits, so "$FF" gives 255 and "0xFFFFFFFF" gives -1
            // because eight digits fill all 32 bits.
            if (int.TryParse(str, NumberStyles.HexNumber, culture, out var value))
            {
                Value = value;
                IsOK = true;
            }

            return IsOK;
        }

        private bool CheckHeader(ref string str)
        {
            if (isEnableDollar)
            {
                if (str[0] == '$')
                {
                    str = str.Substring(1);
                    return true;
                }
            }

            if (isEnable0x)
            {
                // Only a lowercase "0x" matches, so "0X1F" fails.
                if (str.Length >= 2 && str.Substring(0, 2) == "0x")
                {
                    str = str.Substring(2);
                    return true;
                }
            }

            return false;
        }
    }
}
