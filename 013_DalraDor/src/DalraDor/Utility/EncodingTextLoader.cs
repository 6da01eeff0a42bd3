/*
 * Reads a whole file as bytes and turns them into a string. A byte order mark picks the decoder
 * when one is present; otherwise the TextEncoding.GetEncoding classification decides. LoadText
 * handles the file access and passes a span to ByteToString. ByteToString first lets CheckBom
 * strip a recognised mark, then dispatches to the ToString helpers. Any exception inside LoadText,
 * whether from file access or decoding, makes it return null.
 */
using System;
using System.IO;
using System.Text;

namespace DalraDor.Utility
{
    public class EncodingTextLoader
    {
        /// <summary>
        /// CheckBom tries these candidates in this order, and the first whose preamble prefixes the
        /// data wins.
        /// </summary>
        Encoding[] EncodingList = new Encoding[] { Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.UTF32 };
        public EncodingTextLoader() { }
        /// <summary>
        /// ファイルを読み込んで文字列を返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string LoadText(string path)
        {
            try
            {
                using var f = new FileStream(path, FileMode.Open, FileAccess.Read);
                // The file length sizes the buffer, so the whole file is decoded in one pass
                // rather than line by line.
                byte[] b = new byte[f.Length];
                f.Read(b, 0, b.Length);
                f.Close();
                var txt = ByteToString(System.MemoryExtensions.AsSpan(b));
                return txt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ファイル以外からの文字列変換
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private string ByteToString(ReadOnlySpan<byte> src)
        {
            // CheckBom takes the span by ref and narrows it past the mark, so the decoder never
            // sees the BOM bytes. For example, EF BB BF 41 is matched as UTF-8, sliced to 41 and
            // decoded to "A".
            var enc = CheckBom(ref src);
            if (enc != null)
            {
                return enc.GetString(src);
            }
            // Without a BOM, the classification chooses between ASCII, UTF-8 and Shift_JIS
            // decoding. Any other result falls through to an empty string rather than null.
            switch (TextEncoding.GetEncoding(src.ToArray()))
            {
                case TextEncoding.EncodingType.ASCII:
                    return ToStringAscii(src);
                case TextEncoding.EncodingType.UTF8:
                    return ToStringUtf8(src);
                case TextEncoding.EncodingType.ShiftJIS:
                    return ToStringShiftJIS(src);
                default:
                    break;
            }
            return "";
        }

        internal string ToStringUtf16BE(ReadOnlySpan<byte> src)
        {
            return Encoding.GetEncoding("unicodeFFFE").GetString(src);
        }
        internal string ToStringUtf16LE(ReadOnlySpan<byte> src)
        {
            return Encoding.GetEncoding("utf-16").GetString(src);
        }
        internal string ToStringUtf8(ReadOnlySpan<byte> src)
        {
            return Encoding.UTF8.GetString(src);
        }
        internal string ToStringShiftJIS(ReadOnlySpan<byte> src)
        {
            return Encoding.GetEncoding("shift_jis").GetString(src);
        }
        internal string ToStringAscii(ReadOnlySpan<byte> src)
        {
            return Encoding.ASCII.GetString(src);
        }

        private Encoding CheckBom(ref ReadOnlySpan<byte> src)
        {
            foreach (var e in EncodingList)
            {
                var bom = e.Preamble;
                // A preamble longer than the data cannot match, so very short inputs skip the
                // wider marks instead of failing in StartsWith.
                if (bom.Length > src.Length) continue;
                if (src.StartsWith(bom))
                {
                    src = src.Slice(bom.Length);
                    return e;
                }
            }
            return null;
        }
    }
}
