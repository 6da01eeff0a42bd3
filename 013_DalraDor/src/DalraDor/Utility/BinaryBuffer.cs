/*
 * Serializes values into a growable write list and reads them back from a separate byte array with
 * a cursor. Ints are four bytes little-endian. Lengths use 7-bit groups with the high bit marking
 * that more follow, and strings and byte collections carry such a length prefix. Chunks are raw
 * ASCII tags that CheckChunk matches. WriteEncode embeds another buffer's written bytes,
 * optionally deflated, behind a header that ReadDecode reads; ReadDecode then inflates the data
 * into the read array and appends whatever followed it. The two sides are independent: Save
 * returns only the written bytes, and Load replaces only the read array after clearing both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DalraDor.Utility
{
    /// <summary>
    /// バイナリデータに書き出す処理
    /// </summary>
    public class BinaryBuffer
    {
        /// <summary>
        /// 圧縮方法
        /// </summary>
        public enum CompressionType
        {
            Raw = 0,
            /// <summary>
            /// Value 1 is the mode word that WriteEncode writes and ReadDecode casts back.
            /// </summary>
            zlib = 1,
            // zlib の実体は Deflate（ヘッダなし）なので同じ値
            Deflate = zlib,
        }

        // 書き込み終了後のデータ
        List<byte> writeBuffer;

        /// <summary>
        /// 読み込み用バッファ
        /// </summary>
        public byte[] ReadBuffer
        {
            get
            {
                return readBuffer;
            }
        }
        /// <summary>
        /// Replaced as a whole by Load, Clear, Encode and decompression, and grown by
        /// AddReadBuffer. It stays null after the parameterless constructor until Clear or Load
        /// runs.
        /// </summary>
        byte[] readBuffer;

        /// <summary>
        /// 読み込み済みの位置
        /// </summary>
        public int CurrentPosition { get; private set; }

        /// <summary>
        /// 残りの読み込み可能な長さ
        /// </summary>
        public int RemainingLength
        {
            get
            {
                return readBuffer.Length - CurrentPosition;
            }
        }

        /// <summary>
        /// データ名情報
        /// </summary>
        public string DataName = "";

        /// <summary>
        /// 型の名前
        /// </summary>
        public string TypeName = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BinaryBuffer()
        {
            // The parameterless constructor prepares only the write side.
            writeBuffer = new List<byte>();
            CurrentPosition = 0;
        }

        public BinaryBuffer(byte[] data)
        {
            // Load clears first, so this constructor also creates an empty write list.
            Load(data);
        }

        /// <summary>
        /// バッファをクリア
        /// </summary>
        public void Clear()
        {
            if (writeBuffer == null)
            {
                writeBuffer = new List<byte>();
            }
            else
            {
                writeBuffer.Clear();
            }

            readBuffer = new byte[0];
            CurrentPosition = 0;
        }

        /// <summary>
        /// 読み込み時の位置を指定
        /// </summary>
        public void Seek(int position)
        {
            // Clamps the cursor to 0..Length, e.g. Seek(-3) gives 0 and Seek(Length + 5) gives
            // Length.
            if (position > readBuffer.Length)
            {
                CurrentPosition = readBuffer.Length;
            }
            else if (position >= 0)
            {
                CurrentPosition = position;
            }
            else
                CurrentPosition = 0;
        }

        // データのチェックサムを取得
        unsafe uint GetCheckSumWriteBuffer()
        {
            // ToArray takes a contiguous snapshot of the list so that fixed can pin it.
            var data = writeBuffer.ToArray();
            fixed (byte* src = data)
            {
                return _GetCheckSum(src, data.Length);
            }
        }

        // データのチェックサムを取得
        unsafe uint GetCheckSumReadBuffer(int startIndex, int count)
        {
            var end = startIndex + count;
            var buffers = readBuffer.Length;
            // A negative start, a count of zero or less, or a span past the end returns 0 instead
            // of throwing.
            if (startIndex < 0 || count <= 0 || end > buffers)
            {
                return 0;
            }

            fixed (byte* src = readBuffer)
            {
                return _GetCheckSum(src + startIndex, count);
            }
        }

        /// <summary>
        /// データのチェックサムを取得
        /// </summary>
        public static unsafe uint GetCheckSum(byte[] buf)
        {
            fixed (byte* src = buf)
            {
                return _GetCheckSum(src, buf.Length);
            }
        }

        /// <summary>
        /// Packs four bytes, each computed modulo 256: bits 0–7 hold the low byte of count, bits
        /// 8–15 the byte sum, bits 16–23 the XOR of all bytes, and bits 24–31 the inverted count
        /// byte plus the sum and the XOR. Example for {1,2}: cs2=0x02, cs0=0x03, cs1=0x03,
        /// cs3=0xFD+3+3=0x03, giving 0x03030302.
        /// </summary>
        static unsafe uint _GetCheckSum(byte* pointer, int count)
        {
            byte cs0 = 0;
            byte cs1 = 0;
            byte cs2 = (byte)(count & 0xFF);
            byte cs3 = (byte)~cs2;
            while (count-- > 0)
            {
                byte dat = *pointer++;
                cs0 = (byte)(cs0 + dat);
                cs1 = (byte)(cs1 ^ dat);
            }
            cs3 = (byte)(cs3 + cs0);
            cs3 = (byte)(cs3 + cs1);
            return ((uint)cs0 << 8) | ((uint)cs1 << 16) | ((uint)cs2 << 0) | ((uint)cs3 << 24);
        }

        /// <summary>
        /// ファイルに書き出し
        /// </summary>
        public bool Save(string path)
        {
            int length = writeBuffer.Count;

            // An empty write side returns false without creating the file.
            if (length == 0)
            {
                return false;
            }
            var buf = writeBuffer.ToArray();
            try
            {
                // File.Create truncates any existing file, and any exception from writing turns
                // into false.
                using (var w = File.Create(path))
                {
                    w.Write(buf, 0, buf.Length);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// バイナリデータを取得
        /// </summary>
        public byte[] Save()
        {
            if (writeBuffer.Count == 0)
            {
                // An empty write side returns null, not an empty array.
                return null;
            }

            return writeBuffer.ToArray();
        }

        /// <summary>
        /// ファイルから読み込み
        /// </summary>
        public bool Load(string path)
        {
            // Clear resets both sides, so loading a file discards any bytes written so far.
            Clear();

            try
            {
                using (var c = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The array is sized from the stream length and filled with a single Read
                    // call.
                    var length = c.Length;
                    readBuffer = new byte[length];
                    var readLength = c.Read(readBuffer, 0, (int)length);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// バイナリデータを読み込み
        /// </summary>
        public bool Load(byte[] data)
        {
            Clear();
            // The caller's array becomes the read array without being copied, so later changes to
            // that array show up here.
            readBuffer = data;
            return true;
        }

        // 追加の読み込みデータを追加
        void AddReadBuffer(byte[] buffer)
        {
            // Appends after the current end without moving CurrentPosition; ReadDecode uses it to
            // put back the bytes that followed a compressed block.
            var bufferLength = readBuffer.Length;
            var afterLength = bufferLength + buffer.Length;
            Array.Resize(ref readBuffer, afterLength);
            buffer.CopyTo(readBuffer, bufferLength);
        }

        /// <summary>
        /// 書き込みするデータを指定
        /// </summary>
        public void Write(byte data)
        {
            writeBuffer.Add(data);
        }

        /// <summary>
        /// 書き込みするデータを指定
        /// </summary>
        public void Write(int data)
        {
            // Little-endian, so 0x12345678 is written as 78 56 34 12; the uint cast keeps the
            // shifts logical for negative values.
            uint __data = (uint)data;
            writeBuffer.Add((byte)__data);
            writeBuffer.Add((byte)(__data >> 8));
            writeBuffer.Add((byte)(__data >> 16));
            writeBuffer.Add((byte)(__data >> 24));
        }

        /// <summary>
        /// 書き込みする文字列を指定
        /// </summary>
        public void Write(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                // Null and empty both write one zero length byte, so ReadString returns "" for
                // either.
                WriteLength(0);
                return;
            }

            // The length prefix counts UTF-8 bytes, not characters, e.g. "あ" is written with
            // length 3.
            var data = Encoding.UTF8.GetBytes(str);
            Write(data);
        }

        /// <summary>
        /// 書き込みするデータを指定
        /// </summary>
        public void Write(ICollection<byte> data)
        {
            // byte[] and List<byte> arguments both bind to this overload, which writes a
            // variable-length count and then the raw bytes.
            WriteLength(data.Count);
            writeBuffer.AddRange(data);
        }

        /// <summary>
        /// データ長を指定
        /// </summary>
        public void WriteLength(int len)
        {
            // The uint cast lets the shifts reach zero; with a signed shift a negative value would
            // never reach zero. Example: 300 is written as AC 02, the low seven bits 0x2C with the
            // continue bit set, then 2.
            var value = (uint)len;
            byte ch;

            do
            {
                ch = (byte)(value & 0x7F);
                value >>= 7;
                ch |= (byte)(value != 0 ? 0x80 : 0);
                writeBuffer.Add(ch);
            } while (ch >= 0x80);
        }

        /// <summary>
        /// データのチャンクを指定
        /// </summary>
        public void WriteChunk(string str)
        {
            // The tag is written with no length prefix. Under Encoding.ASCII, characters outside
            // ASCII become '?'.
            var sjisData = Encoding.ASCII.GetBytes(str);
            writeBuffer.AddRange(sjisData);
        }

        /// <summary>
        /// データを取得
        /// </summary>
        public byte ReadByte()
        {
            // Reading past the end throws OutOfMemoryException, and ReadLength, ReadString,
            // ReadBytes and ReadDictionaryBuffer all pass this on for truncated input.
            if (CurrentPosition < readBuffer.Length)
            {
                return readBuffer[CurrentPosition++];
            }
            else
                throw new OutOfMemoryException();
        }

        /// <summary>
        /// データを取得
        /// </summary>
        public int ReadInt()
        {
            // Needs four bytes left; otherwise it throws without moving the cursor.
            if (CurrentPosition + 4 > readBuffer.Length)
            {
                throw new OutOfMemoryException();
            }

            uint value;

            // Rebuilds the value in the same byte order that Write(int) uses.
            value = readBuffer[CurrentPosition];
            value |= (uint)readBuffer[CurrentPosition + 1] << 8;
            value |= (uint)readBuffer[CurrentPosition + 2] << 16;
            value |= (uint)readBuffer[CurrentPosition + 3] << 24;
            CurrentPosition += 4;
            return (int)value;
        }

        /// <summary>
        /// データを取得
        /// </summary>
        public byte[] ReadBytes()
        {
            var length = ReadLength();
            // The decoded length is checked against the remaining bytes before the array is
            // allocated.
            if (RemainingLength < length)
            {
                throw new OutOfMemoryException();
            }

            var buffer = new byte[length];
            System.Buffer.BlockCopy(readBuffer, CurrentPosition, buffer, 0, length);
            CurrentPosition += length;

            return buffer;
        }

        /// <summary>
        /// データを取得
        /// </summary>
        public string ReadString()
        {
            var size = ReadLength();

            // A size of 0 returns "" before the bounds checks. A prefix above int.MaxValue decodes
            // to a negative number and is rejected.
            if (size == 0)
            {
                return "";
            }
            if (size < 0)
            {
                // Error
                throw new Exception();
            }
            if (RemainingLength < size)
            {
                throw new OutOfMemoryException();
            }

            var str = Encoding.UTF8.GetString(readBuffer, CurrentPosition, size);

            CurrentPosition += size;

            return str;
        }

        /// <summary>
        /// データ長を取得
        /// </summary>
        public int ReadLength()
        {
            uint value = 0;
            byte ch;
            var size = 0;

            do
            {
                // Groups start at shifts 0, 7, 14, 21 and 28, so at most five bytes are read and a
                // sixth continue bit throws.
                if (size >= 32)
                {
                    throw new Exception();
                }

                ch = ReadByte();

                // Example: bytes AC 02 give 0x2C | (2 << 7) = 300.
                value |= (uint)(ch & 0x7F) << size;
                size += 7;
            } while (ch >= 0x80);

            return (int)value;
        }

        /// <summary>
        /// 文字列のデータがあるかをチェック
        /// </summary>
        public bool CheckChunk(string str)
        {
            // 文字列のバイト数
            var strBytes = Encoding.ASCII.GetBytes(str);
            // The tag length is measured in ASCII bytes, matching what WriteChunk wrote.
            var length = strBytes.Length;
            // Returns false without moving the cursor when too few bytes remain or on a mismatch,
            // so the caller can test another tag at the same position.
            if (RemainingLength < length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                if (strBytes[i] != readBuffer[CurrentPosition + i])
                {
                    return false;
                }
            }

            // The tag bytes are consumed only on a full match.
            CurrentPosition += length;
            return true;
        }

        /// <summary>
        /// バイナリを追加
        /// </summary>
        public void WriteEncode(BinaryBuffer buffer, CompressionType mode = CompressionType.Raw)
        {
            // An empty source writes nothing, not even a header.
            var size = buffer.writeBuffer.Count;
            if (size <= 0)
            {
                return;
            }

            // 圧縮する場合
            if (mode != CompressionType.Raw)
            {
                // Encode puts the compressed bytes into the source buffer's read array and resets
                // its cursor, replacing whatever that buffer had loaded.
                if (!buffer.Encode(mode))
                {
                    // 圧縮に失敗したら通常のモードで書き込む
                    mode = CompressionType.Raw;
                }
            }

            // 書き込み時のデータ量
            Write(size);

            switch (mode)
            {
            // 無圧縮
            case CompressionType.Raw:
                // Raw layout: the original size, a zero word, then the raw bytes. ReadDecode
                // treats the zero word as the raw marker.
                Write((int)CompressionType.Raw);
                writeBuffer.AddRange(buffer.writeBuffer);
                break;
            // Compressed layout: the original size, the compressed size, the mode word, then the
            // compressed bytes.
            case CompressionType.zlib:
                // 圧縮データ量
                Write(buffer.readBuffer.Length);
                Write((int)mode);
                writeBuffer.AddRange(buffer.readBuffer);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// バイナリを取得
        /// </summary>
        public bool ReadDecode()
        {
            // 書き込み時のデータ量
            var size = ReadInt();

            // モード保存用のデータサイズ
            var modeSizeOfCompressed = ReadInt();
            // Both header ints are read before this check, so they are consumed even when it
            // fails.
            if (size <= 0)
            {
                return false;
            }

            // 無圧縮データの場合
            if (modeSizeOfCompressed == 0)
            {
                // For raw data the cursor now sits on the first raw byte, and the caller reads the
                // data straight from this buffer.
                return true;
            }

            var mode = (CompressionType)ReadInt();

            // 展開するデータサイズ
            var remainingLength = RemainingLength;
            // compressedLength here counts the bytes that follow the compressed block, e.g. 50
            // remaining bytes with a 30-byte block leaves 20.
            var compressedLength = remainingLength - modeSizeOfCompressed;
            if (modeSizeOfCompressed <= 0 || compressedLength < 0)
            {
                return false;
            }

            // 残りのデータを取得
            byte[] remainingBuf = null;
            if (compressedLength > 0)
            {
                remainingBuf = new byte[compressedLength];
                // The trailing bytes are copied out first because decompression replaces the read
                // array.
                Array.Copy(readBuffer, CurrentPosition + modeSizeOfCompressed, remainingBuf, 0, compressedLength);
            }

            // データの解答
            if (!Decode(mode, size, modeSizeOfCompressed))
            {
                return false;
            }

            // 元データを挿入
            if (compressedLength > 0)
            {
                // The read array now holds the expanded data from position 0, followed by the
                // saved trailing bytes; anything that came before the block is gone.
                AddReadBuffer(remainingBuf);
            }

            return true;
        }

        // データを圧縮
        bool Encode(CompressionType mode)
        {
            if (writeBuffer.Count <= 0)
            {
                return false;
            }

            // The source's read cursor is reset because its read array is about to be replaced
            // with the compressed bytes.
            CurrentPosition = 0;

            switch (mode)
            {
            case CompressionType.zlib:
                return EncodeZlib();
            default:
                break;
            }

            return false;
        }

        // 圧縮データ
        bool EncodeZlib()
        {
            var oriData = writeBuffer.ToArray();

            try
            {
                using (var sourceStream = new MemoryStream(oriData))
                {
                    using (var destinationStream = new MemoryStream())
                    {
                        // The deflate stream has to be disposed before ToArray so that its final
                        // block is flushed into destinationStream.
                        using (var deflateStream = new DeflateStream(destinationStream, CompressionMode.Compress))
                        {
                            sourceStream.CopyTo(deflateStream);
                        }

                        var compressedData = destinationStream.ToArray();
                        readBuffer = compressedData;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// データの圧縮解除
        /// </summary>
        bool Decode(CompressionType mode, int originalLength, int compressedLength)
        {
            // Fails when no bytes are left to read.
            if (RemainingLength <= 0)
            {
                return false;
            }

            switch (mode)
            {
            case CompressionType.zlib:
                return DecodeZlib(originalLength, compressedLength);
            default:
                break;
            }

            return false;
        }

        // 圧縮解除
        bool DecodeZlib(int originalLength, int compressedLength)
        {
            try
            {
                // Reads exactly compressedLength bytes, starting at the cursor.
                using (var sourceStream = new MemoryStream(readBuffer, CurrentPosition, compressedLength))
                {
                    using (var destinationStream = new MemoryStream())
                    {
                        using (var deflateStream = new DeflateStream(sourceStream, CompressionMode.Decompress))
                        {
                            deflateStream.CopyTo(destinationStream);
                        }

                        readBuffer = destinationStream.ToArray();
                        // Resets the cursor so reading resumes at the first expanded byte.
                        CurrentPosition = 0;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// バイナリデータをすべてコピーして追記
        /// </summary>
        public void WriteBinaryBuffer(BinaryBuffer srcBuffer)
        {
            // Record layout: the data name, the type name, the length-prefixed written bytes, then
            // a four-byte checksum of those same bytes.
            Write(srcBuffer.DataName);
            Write(srcBuffer.TypeName);

            // A List<byte> binds to the ICollection overload, so the bytes get a variable-length
            // count in front.
            Write(srcBuffer.writeBuffer);

            Write((int)srcBuffer.GetCheckSumWriteBuffer());
        }

        /// <summary>
        /// 辞書オブジェクトのバイナリデータを追記
        /// </summary>
        public void WriteDictionaryBuffer(Dictionary<string, byte[]> buffers)
        {
            // Each entry is written as a key string followed by length-prefixed bytes. Keys must
            // be non-empty, because a zero-length key is the terminator that ReadDictionaryBuffer
            // stops at.
            foreach (var kv in buffers)
            {
                var key = kv.Key;
                var bytes = kv.Value;

                Write(key);
                Write(bytes);
            }

            // The terminator is a single zero length byte, which reads back as an empty key.
            WriteLength(0);
        }

        /// <summary>
        /// 辞書オブジェクトのバイナリを読み込む
        /// </summary>
        public Dictionary<string, byte[]> ReadDictionaryBuffer()
        {
            var buffers = new Dictionary<string, byte[]>();

            while (true)
            {
                var key = ReadString();

                // Stops at the first empty key; if a key repeats, the last bytes written for it
                // win.
                if (key.Length == 0)
                {
                    break;
                }

                var bytes = ReadBytes();

                buffers[key] = bytes;
            }

            return buffers;
        }
    }
}
