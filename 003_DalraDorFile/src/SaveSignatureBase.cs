/*
 * Base for signature handlers, where a signed payload is the four-character name, optional extra
 * header bytes, then the serialized body. On reading, InputOffset starts just past the name,
 * TryReadExtraByte consumes header bytes one at a time, and CreateDeserializeMemoryStream exposes
 * everything after them. On writing, WriteExtraByte collects header bytes that CreateOutputData
 * places between the name and the body. The virtual methods here all fail, so a subclass must
 * override them to accept data.
 */
using System.IO;

namespace DalraDor.File
{
    public class SaveSignatureBase
    {
        const int signatureLength = 4;
        // オフメモリデータ
        protected long ExtraLength => ExtraData?.Length ?? 0;

        protected byte[] InputData;
        protected MemoryStream ExtraData;

        /// <summary>
        /// Current position in InputData. Extra bytes must all be read before the deserialize
        /// stream is created, because that stream starts here.
        /// </summary>
        private int InputOffset;

        public SaveSignatureBase()
        {
            InputOffset = signatureLength;
        }

        /// <summary>
        /// ヘッダーの読み込みを試みる
        /// </summary>
        /// <param name="inData"></param>
        /// <returns></returns>
        public virtual bool TryReadHeader(byte[] inData)
        {
            // Stores the input for the read helpers; returning false means the base class rejects
            // every header.
            InputData = inData;
            return false;
        }

        /// <summary>
        /// オブジェクトにデシリアライズを試みる
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual T Deserialize<T>() where T : class, new()
        {
            return null;
        }

        /// <summary>
        /// オブジェクトからシリアライズと試みる
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="outData"></param>
        /// <returns></returns>
        public virtual bool Serialize<T>(T obj, out byte[] outData)
        {
            outData = null;
            return false;
        }

        protected byte[] CreateOutputData(string signatureStr, MemoryStream readStream)
        {
            // Each character is cast to one byte, so the name must be exactly four single-byte
            // characters.
            if (signatureStr.Length != signatureLength)
            {
                return null;
            }

            using (var ms = new MemoryStream())
            {
                // 署名データとバッファデータ結合して返す
                for (int i = 0; i < signatureLength; ++i)
                {
                    var val = (byte)signatureStr[i];
                    ms.WriteByte(val);
                }
                if (ExtraData != null)
                {
                    ExtraData.WriteTo(ms);
                }
                readStream.WriteTo(ms);

                return ms.ToArray();
            }
        }

        protected MemoryStream CreateDeserializeMemoryStream()
        {
            var readLength = InputData.Length - InputOffset;
            // Wraps InputData without copying, starting after the name and any extra bytes already
            // read.
            var ret = new MemoryStream(InputData, InputOffset, readLength);
            return ret;
        }

        protected bool TryReadExtraByte(out byte data)
        {
            // At the end of the data nothing is consumed, and the method reports false with data
            // 0.
            if(InputOffset < InputData.Length)
            {
                data = InputData[InputOffset++];
                return true;
            }

            data = 0;
            return false;
        }

        protected void WriteExtraByte(byte data)
        {
            if(ExtraData == null)
            {
                ExtraData = new MemoryStream();
            }

            ExtraData.WriteByte(data);
        }
    }
}
