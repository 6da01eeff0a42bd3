/*
 * Handles the custom signature. The payload is the custom name, one placeholder byte, and whatever
 * an ISaveCustom object writes or reads itself. Serialize and Deserialize work only for types
 * implementing ISaveCustom and return failure for anything else.
 */
using System.IO;

namespace DalraDor.File
{
    public class SaveSignatureCustom : SaveSignatureBase
    {
        public SaveSignatureCustom() : base()
        {
        }

        /// <summary>
        /// Any data with this name is accepted, since there is no further header to validate.
        /// </summary>
        public override bool TryReadHeader(byte[] inData)
        {
            // 基本クラスの取得
            base.TryReadHeader(inData);

            // 中身は特に読むことがない
            return true;
        }

        public override T Deserialize<T>()
        {
            T ret = new T();
            if(ret is ISaveCustom custom)
            {
                // 最初の1バイトはお飾り(未使用)
                TryReadExtraByte(out _);


                // Created after the placeholder byte is skipped, so the custom reader starts at
                // its own first byte.
                using var ms = CreateDeserializeMemoryStream();

                // A false from the custom reader returns null, the same as a type that is not
                // ISaveCustom.
                if (custom.Deserialize(ms))
                {
                    return ret;
                }

            }

            return null;
        }


        public override bool Serialize<T>(T obj, out byte[] outData)
        {
            if (obj is ISaveCustom custom)
            {
                // 最初の1バイトはお飾り(未使用)
                WriteExtraByte(0);

                using var ms = new MemoryStream();
                var result = custom.Serialize(ms);
                if(result)
                {
                    outData = CreateOutputData(SaveSignature.signatureCustom, ms);
                    return true;
                }
            }

            outData = null;
            return false;
        }
    }
}
