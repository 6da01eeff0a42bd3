/*
 * Guesses the encoding of a byte array that has no byte order mark by trying stricter tests first.
 * It tries pure 7-bit ASCII, then well-formed UTF-8 sequences, then Shift_JIS lead/trail byte
 * pairs. The first test the whole array passes decides the result, and an empty array counts as
 * ASCII.
 */
using System.Text;

namespace DalraDor.Utility
{
    /// <summary>
    /// BOMの無いバイト列から文字コードを判定する
    /// </summary>
    public static class TextEncoding
    {
        public enum EncodingType
        {
            Unknown,
            ASCII,
            UTF8,
            ShiftJIS,
        }

        static TextEncoding()
        {
            // shift_jis はコードページプロバイダ登録後に使える
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static EncodingType GetEncoding(byte[] data)
        {
            // ASCII is tested first because any ASCII array also passes both later tests.
            if (IsAscii(data)) return EncodingType.ASCII;
            if (IsUtf8(data)) return EncodingType.UTF8;
            if (IsShiftJIS(data)) return EncodingType.ShiftJIS;
            return EncodingType.Unknown;
        }

        static bool IsAscii(byte[] data)
        {
            foreach (var b in data)
            {
                if (b >= 0x80) return false;
            }
            return true;
        }

        static bool IsUtf8(byte[] data)
        {
            int i = 0;
            while (i < data.Length)
            {
                byte b = data[i];
                int follow;
                // The lead byte sets how many continuation bytes follow: C2–DF one, E0–EF two and
                // F0–F4 three. Bytes 80–C1 and F5–FF cannot start a sequence.
                if (b < 0x80) follow = 0;
                else if (b >= 0xC2 && b <= 0xDF) follow = 1;
                else if (b >= 0xE0 && b <= 0xEF) follow = 2;
                else if (b >= 0xF0 && b <= 0xF4) follow = 3;
                else return false;
                if (i + follow >= data.Length && follow > 0) return false;
                for (int n = 1; n <= follow; n++)
                {
                    // Each continuation byte must match the bit pattern 10xxxxxx, as 81 and 82 do
                    // in E3 81 82.
                    if ((data[i + n] & 0xC0) != 0x80) return false;
                }
                i += follow + 1;
            }
            return true;
        }

        static bool IsShiftJIS(byte[] data)
        {
            int i = 0;
            while (i < data.Length)
            {
                byte b = data[i];
                // Bytes below 80 and half-width katakana A1–DF stand alone. Bytes 81–9F and E0–FC
                // lead a two-byte character whose trail is 40–FC except 7F. Bytes 80, A0 and FD–FF
                // fail the test.
                if (b < 0x80 || (b >= 0xA1 && b <= 0xDF))
                {
                    i++;
                    continue;
                }
                if ((b >= 0x81 && b <= 0x9F) || (b >= 0xE0 && b <= 0xFC))
                {
                    if (i + 1 >= data.Length) return false;
                    byte t = data[i + 1];
                    if (t < 0x40 || t == 0x7F || t > 0xFC) return false;
                    i += 2;
                    continue;
                }
                return false;
            }
            return true;
        }
    }
}
