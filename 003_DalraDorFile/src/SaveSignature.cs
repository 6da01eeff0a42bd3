/*
 * Recognizes and creates signature handlers. Data that starts with four ASCII letters or digits
 * naming a known signature is handed to the matching SaveSignatureBase subclass, which decides
 * whether the header is valid and how to deserialize the rest. CreateSignature is also used on the
 * save side, where an ISaveSignature object supplies the name.
 */
using System.Text;

namespace DalraDor.File
{
    /// <summary>
    /// セーブ時のデータのシグネチャを管理する
    /// </summary>
    public class SaveSignature
    {
        public const string signatureProtbuf = "sprt";
        public const string signatureISaveData = "ssd1";
        public const string signatureCustom = "scst";

        /// <summary>
        /// データの先頭が署名になっているか？
        /// </summary>
        /// <param name="inData"></param>
        /// <param name="signature"></param>
        /// <returns></returns>
        public static bool TryGetSignature(byte[] inData, out SaveSignatureBase signature)
        {
            signature = null;

            // Null input, or input shorter than the four-character name, cannot carry a signature.
            if (inData == null || inData.Length < 4)
            {
                return false;
            }

            // 文字列のチェック
            for (int i = 0; i < 4; ++i)
            {
                // Any byte that is not an ASCII letter or digit ends the check before a name is
                // built.
                if(!CharExtension.IsAsciiLetterOrDigit((char)inData[i]))
                {
                    return false;
                }
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 4; ++i)
            {
                var data = (char)inData[i];
                sb.Append(data);
            }

            var signatureStr = sb.ToString();

            // An unrecognized four-character name gives no handler and false, so
            // ObjectFromByteArray falls back to plain protobuf.
            signature = CreateSignature(signatureStr);
            if(signature != null)
            {
                return signature.TryReadHeader(inData);
            }

            return false;
        }

        public static SaveSignatureBase CreateSignature(string signatureStr)
        {
            // Names must match exactly, including case.
            switch (signatureStr)
            {
            case signatureISaveData:
                return new SaveSignatureISaveData();

            case signatureProtbuf:
                return new SaveSignatureProtbuf();

            case signatureCustom:
                return new SaveSignatureCustom();

            default:
                return null;
            }
        }
    }
}
