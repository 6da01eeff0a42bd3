/*
 * Classifies single characters by fixed code ranges: ASCII letters and digits, a printable-ASCII
 * band, the Unicode half-width katakana block (U+FF61 to U+FF9F), and the union of the last two.
 */
namespace DalraDor
{
    public static class CharExtension
    {
        public static bool IsAsciiLetter(this char ch)
        {
            return ('A' <= ch && ch <= 'Z') || ('a' <= ch && ch <= 'z');
        }

        public static bool IsAsciiDigit(this char ch)
        {
            return ('0' <= ch && ch <= '9');
        }

        public static bool IsAsciiLetterOrDigit(this char ch)
        {
            return ('A' <= ch && ch <= 'Z') || ('a' <= ch && ch <= 'z') || ('0' <= ch && ch <= '9');
        }

        // 半角文字(ASCII)かどうか
        public static bool IsAscii(this char ch)
        {
            // Accepts codes 32 through 125 plus the tilde, so control characters, code 127 and
            // everything above it return false.
            return (32 <= ch && ch <= 125) || (ch == '~');
        }

        // 半角カタカナかどうか
        public static bool IsHalfWidthKana(this char ch)
        {
            // The range is checked on the widened value, so U+FF71 passes and the full-width
            // U+30A2 does not.
            uint c = ch;
            return (0xFF61 <= c && c <= 0xFF9F);
        }

        // 半角文字(ASCII、半角カタ)かどうか
        public static bool IsHalfWidth(this char ch)
        {
            return ch.IsAscii() || ch.IsHalfWidthKana();
        }
    }
}
