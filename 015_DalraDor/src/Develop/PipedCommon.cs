/*
 * Turns a PipedData into bytes and parses it back, in the wire format both ends of the pipe share.
 * Write builds the whole message in memory, then sends it in one write followed by a flush. Read
 * takes the same fields in the same order straight from the stream.
 */
using System.IO;
using System.Text;

namespace DalraDor.Develop
{
    /// <summary>
    /// エンジンと開発ツールで共通のパイプの取り決め
    /// 要求ごとにDataStatusを1バイト送り、続けてPipedDataを送る
    /// PipedData: Message、Paramの数と各文字列、Datasの数と各(名前、長さ(nullは-1)、バイト列)
    /// 文字列はUTF-8(長さは7bit可変長)、数値はint32リトルエンディアン
    /// </summary>
    public class PipedCommon
    {
        public enum DataStatus
        {
            /// <summary>データを送るだけ (返事なし)</summary>
            Send = 1,
            /// <summary>データを送り、受け手は返事のPipedDataを書く</summary>
            SendWithRead = 2,
        }

        public static void Write(Stream stream, PipedData data)
        {
            // 一度にまとめて書く
            var memory = new MemoryStream();
            // Disposing this writer closes only the memory buffer. The pipe is written afterwards
            // from ToArray, which still works on a closed MemoryStream.
            using (var writer = new BinaryWriter(memory, Encoding.UTF8))
            {
                // A null message or parameter is sent as an empty string, so it comes back as ""
                // rather than null.
                writer.Write(data.Message ?? "");
                writer.Write(data.Param.Length);
                foreach (var param in data.Param)
                {
                    writer.Write(param ?? "");
                }
                writer.Write(data.Datas.Count);
                foreach (var item in data.Datas)
                {
                    writer.Write(item.Key);
                    // A null byte array is sent as length -1 with no bytes, and Read turns that
                    // back into null; an empty array goes as length 0.
                    writer.Write(item.Value?.Length ?? -1);
                    if (item.Value != null)
                    {
                        writer.Write(item.Value);
                    }
                }
            }
            stream.Write(memory.ToArray());
            stream.Flush();
        }

        /// <summary>
        /// 途中で切れた場合はEndOfStreamException
        /// </summary>
        public static PipedData Read(Stream stream)
        {
            // leaveOpen is true, so the pipe stays usable after this reader is disposed.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                var data = new PipedData(reader.ReadString());
                data.Param = new string[reader.ReadInt32()];
                for (int i = 0; i < data.Param.Length; i++)
                {
                    data.Param[i] = reader.ReadString();
                }
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    int length = reader.ReadInt32();
                    data.Datas[name] = length < 0 ? null : reader.ReadBytes(length);
                }
                return data;
            }
        }
    }
}
