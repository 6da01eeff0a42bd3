/*
 * Holds named byte-array values for one saved object, converts typed values (string, bool, int,
 * float, arrays) to and from those bytes, and serializes whole buffers with protobuf. SaveLoad
 * builds one outer SaveBuffer keyed by object name, and each value in it is a serialized inner
 * SaveBuffer filled by an ISaveData object's OnSaveData. An inner buffer can be packed: Pack
 * writes DataBuffer into PackedDataBuffer in the layout chosen by
 * SaveLoadManager.Instance.CurrentFormatVersion and empties DataBuffer. Unpack must then run under
 * the same version and pack keys to rebuild it. Debug traces and load failures are recorded
 * through the private ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ProtoBuf;

namespace DalraDor.File
{
    /// <summary>
    /// Only PackedDataBuffer (member 1) and DataBuffer (member 2) go into the protobuf output. Pack
    /// keys, the debug flag and errors exist only at runtime.
    /// </summary>
    [ProtoContract]
	public class SaveBuffer
    {
        // --- 保存する変数 ---

        [ProtoMember(1)]
        public byte[] PackedDataBuffer { get; private set; }

        /// <summary>
        /// データ格納用
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<string, byte[]> DataBuffer { get; private set; } = new Dictionary<string, byte[]>();

        // --- 保存しない変数 ---

        [ProtoIgnore]
        public List<string> PackKeys { get; private set; } = new List<string>();

        /// <summary>
        /// Defaults to true, so most typed Set and Get calls also record a trace message through
        /// AddError unless a caller turns it off.
        /// </summary>
        [ProtoIgnore]
        public bool isDebug = true;


        /// <summary>
        /// 文字列の場合はDataBufferで。他は普通にIndexアクセス
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public byte[] this[string key]
        {
            get
            {
                // A missing key and a key stored with a null value both read as null.
                if(DataBuffer.TryGetValue(key, out var result))
                {
                    return result;
                }
                return null;
            }
            set
            {
                // Assigning null removes the key outright. SetString with an empty value behaves
                // differently: it keeps the key with a null entry.
                if(value != null)
                {
                    DataBuffer[key] = value;
                }
                else
                {
                    DataBuffer.Remove(key);
                }
            }
        }

        public byte[] this[int index]
        {
            // Integer indexes share the string key space, so this[3] and this["3"] address the
            // same entry.
            get => this[index.ToString()];
            set => this[index.ToString()] = value;
        }

        public IList<string> Keys
        {
            // Copies the keys into a new list, so later changes to DataBuffer do not affect a list
            // already returned.
            get => DataBuffer.Keys.ToList();
        }

        public bool IsError
        {
            // While errorMessage is still null, no error has been recorded, and this reads as
            // false.
            get => errorMessage?.IsError ?? false;
        }

        public ICollection<string> Errors
        {
            // Null until the first AddError creates the ErrorMessage.
            get => errorMessage?.Errors;
        }


        // エラーメッセージ
        [ProtoIgnore]
        private ErrorMessage errorMessage;


        public void ClearError() => errorMessage?.ClearError();

        /// <summary>
        /// Creates the ErrorMessage on first use; IsError and Errors read from it afterwards.
        /// </summary>
        public void AddError(string str)
        {
            if (errorMessage == null)
            {
                errorMessage = new ErrorMessage();
            }
            errorMessage.ClearError();
            errorMessage.AddError(str);
        }

        // これは静的なんで共有しちゃいます
        [ProtoIgnore]
        private static bool isStaticError;


        /// <summary>
        /// Prefixes each message with one space so messages from a nested buffer stand apart from
        /// the parent's own messages.
        /// </summary>
        public void AddErrorWithIndent(ICollection<string> strs)
        {
            foreach (var str in strs)
            {
                AddError(" " + str);
            }
        }

        /// <summary>
        /// Copies another buffer's messages into this one only when debug tracing is on and that
        /// buffer reports an error.
        /// </summary>
        public void DebugError(SaveBuffer buffer)
        {
            if (isDebug && buffer.IsError)
            {
                AddErrorWithIndent(buffer.Errors);
            }
        }

        public void DebugKey(string key)
        {
            if (isDebug)
            {
                AddError("[" + key + "]");
            }
        }

        public SaveBuffer() { }



        public void Remove(string key)
        {
            if (DataBuffer.ContainsKey(key)) DataBuffer.Remove(key);
        }

        /// <summary>
        /// 汎用Objectのシリアライズ化
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public byte[] ToByteArray() => ObjectToByteArray(this);

        /// <summary>
        /// 汎用Objectのデシリアライズ化
        /// </summary>
        /// <param name="saveObj"></param>
        /// <returns></returns>
        public static SaveBuffer FromByteArray(byte[] data) => ObjectFromByteArray<SaveBuffer>(data);


        /// <summary>
        /// 汎用Objectのシリアライズ化
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] ObjectToByteArray<T>(T obj)
        {
            // There are three paths. ISaveSignature objects get a four-character signature header
            // plus the signature class's own payload. ISaveData objects are not serialized
            // themselves but through a fresh SaveBuffer filled by OnSaveData. Anything else goes
            // straight to protobuf. SaveBuffer itself declares neither interface, so ToByteArray
            // takes the plain path. Any exception yields null instead of propagating.
            try
            {
                if(obj is ISaveSignature sigData)
                {
                    var signature = SaveSignature.CreateSignature(sigData.GetSignature());
                    if(signature.Serialize<T>(obj, out var outData))
                    {
                        return outData;
                    }
                    return null;
                }

                using Stream ms = new MemoryStream();
                if(obj is ISaveData isaveData)
                {
                    SaveBuffer buffer = new SaveBuffer();
                    isaveData.OnSaveData(buffer);
                    ProtoBuf.Serializer.Serialize(ms, buffer);
                }
                else
                {
                    ProtoBuf.Serializer.Serialize(ms, obj);
                }

                byte[] outputData = new byte[ms.Length];
                // Serialize leaves the position at the end of the stream, so without this rewind
                // the read would copy nothing.
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(outputData, 0, (int)ms.Length);

                return outputData;


            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 汎用Objectのデシリアライズ化
        /// </summary>
        /// <param name="saveObj"></param>
        /// <returns></returns>
        public static T ObjectFromByteArray<T>(byte[] data) where T : class, new()
        {
            // Null input returns null before the signature check.
            if(data == null) return null;

            try
            {
                // sigフォーマットのチェック
                if (SaveSignature.TryGetSignature(data, out var sigClass))
                {
                    // A recognized signature header takes priority, and the signature class
                    // decides how the remaining bytes become a T.
                    return sigClass.Deserialize<T>();
                }

                // protbufで処理する
                using (Stream ms = new MemoryStream(data))
                {
                    // This branch is taken only when T implements ISaveData.
                    if (typeof(ISaveData).IsAssignableFrom(typeof(T)))
                    {
                        // Mirrors the ISaveData save path: the bytes are a SaveBuffer, and a new T
                        // fills itself from it through OnLoadData.
                        SaveBuffer buffer = Serializer.Deserialize<SaveBuffer>(ms);
                        T t = new T();

                        if (t is ISaveData isaveData)
                        {
                            isaveData.OnLoadData(buffer);
                        }
                        return t;
                    }

                    return ProtoBuf.Serializer.Deserialize<T>(ms);
                }

            }
            catch
            {
                // Malformed data, or an exception thrown inside OnLoadData, returns null.
                return null;
            }
        }


        /// <summary>
        /// パック情報を消去
        /// </summary>
        /// <param name="obj"></param>
        public void ClearPackKeys()
        {
            PackKeys.Clear();
        }

        /// <summary>
        /// Appends without removing duplicates, so callers clear first, as OnSaveDataProcess and
        /// OnLoadDataProcess do. The key order becomes the byte layout for the positional format.
        /// </summary>
        public void AddPackKeys(IList<string> keys)
        {
            PackKeys.AddRange(keys);
        }


        /// <summary>
        /// パックする
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Pack()
        {
            bool retSuccess = false;

            using (Stream stream = new MemoryStream())
            {
                // The global current format version decides the layout. GetSaveData sets it before
                // packing, and the same version must be active when unpacking.
                var formatVersion = SaveLoadManager.Instance.CurrentFormatVersion;
                switch (formatVersion)
                {
                case SaveFormat.Ver_1_10:
                    {
                        retSuccess = Pack_Ver_110(stream);
                        break;
                    }
                default:
                    {
                        retSuccess = Pack_Ver_First(stream);
                        break;
                    }
                }
            }

            // After this the packed contents live only in PackedDataBuffer. A protobuf save of
            // this buffer therefore stores just the packed bytes, and Unpack must be called before
            // the typed getters work again.
            DataBuffer.Clear();
            return retSuccess;
        }

        /// <summary>
        /// Writes a self-describing layout: each entry is a varint key length, the UTF-8 key, a
        /// varint data length and the data. Entries follow DataBuffer's enumeration order and
        /// PackKeys is ignored, so every stored key is written. For example, key "hp" with a
        /// four-byte value gives 02 'h' 'p' 04 followed by the four bytes. A null or empty value is
        /// written as length 0 and recorded as an error.
        /// </summary>
        private bool Pack_Ver_110(Stream stream)
        {
            foreach (var item in DataBuffer)
            {
                var key = item.Key;
                var data = item.Value;

                // キーを書き込み
                WriteString(stream, key);

                // データを書き込み
                var length = (data != null) ? data.Length : 0;
                WriteLength(stream, length);
                if (length > 0)
                {
                    stream.Write(data, 0, length);
                }
                else
                {
                    AddError("pack key [" + key + "] empty");
                }
            }

            var readLength = (int)stream.Length;
            PackedDataBuffer = new byte[readLength];
            // Rewinds before reading back, for the same reason as in ObjectToByteArray.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(PackedDataBuffer, 0, readLength);

            return true;
        }

        /// <summary>
        /// Writes a positional layout without keys: for each pack key in order, a varint length and
        /// then the data. Keys absent from DataBuffer are written as length 0, and DataBuffer
        /// entries not listed in PackKeys are dropped. For example, keys [a, b] with a holding four
        /// bytes and b missing give 04, the four data bytes, then 00.
        /// </summary>
        private bool Pack_Ver_First(Stream stream)
        {
            foreach (var key in PackKeys)
            {
                if (!DataBuffer.TryGetValue(key, out var data))
                {
                    data = null;
                }

                var length = (data != null) ? data.Length : 0;
                WriteLength(stream, length);

                if (length > 0)
                {
                    stream.Write(data, 0, length);
                }
                else
                {
                    AddError("pack key [" + key + "] empty");
                }
            }

            var readLength = (int)stream.Length;
            PackedDataBuffer = new byte[readLength];
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(PackedDataBuffer, 0, readLength);

            return true;
        }



        /// <summary>
        /// アンパックする
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Unpack()
        {
            // Fails when no packed bytes are present, including for a buffer that was never
            // packed.
            if (PackedDataBuffer == null)
            {
                return false;
            }

            // Unpacked entries replace whatever DataBuffer held.
            DataBuffer.Clear();

            bool retSuccess = false;

            using (Stream stream = new MemoryStream(PackedDataBuffer))
            {
                // Versionにより処理を変更
                var formatVersion = SaveLoadManager.Instance.CurrentFormatVersion;
                // Unknown, and any version other than Ver_1_10, fall through to the positional
                // layout. This includes data loaded without a header.
                switch (formatVersion)
                {
                case SaveFormat.Ver_1_10:
                    {
                        retSuccess = Unpack_Ver_110(stream);
                        break;
                    }
                default:
                    {
                        retSuccess = Unpack_Ver_First(stream);
                        break;
                    }
                }
            }

            return retSuccess;
        }




        // キー情報あり
        private bool Unpack_Ver_110(Stream stream)
        {
            // Reads entries until the stream is exhausted, so the key list comes from the data
            // itself. A zero length restores the key with a null value, which TryGetBool,
            // TryGetInt and TryGetFloat treat as present with a default value. A declared length
            // larger than the remaining bytes stops with false, leaving the entries read so far in
            // DataBuffer. A varint overflow or any other exception also returns false.
            try
            {
                while (stream.Position < stream.Length)
                {
                    // キーを読み込み
                    var key = ReadString(stream);

                    // データ読み込み
                    var length = ReadLength(stream);
                    if (length == 0)
                    {
                        if (isDebug)
                        {
                            AddError("SaveBuffer.Unpack_Ver_110 : unpack key [" + key + "] empty");
                        }
                        DataBuffer[key] = null;
                    }
                    else
                    {
                        // 残っているデータ量よりも長いものは失敗
                        if (length > stream.Length - stream.Position)
                        {
                            if (isDebug)
                            {
                                AddError("SaveBuffer.Unpack_Ver_110 : unpack [" + key + "] data less");
                            }
                            return false;
                        }
                        var readData = new byte[length];
                        stream.Read(readData, 0, length);
                        DataBuffer[key] = readData;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                AddError("SaveBuffer.Unpack_Ver_110 : exception error");
            }
            return false;
        }

        // キー情報なし。順序構造
        private bool Unpack_Ver_First(Stream stream)
        {
            // Keys come from PackKeys, so unpacking needs the same list in the same order as
            // packing. A different order assigns data to the wrong keys without any error, as long
            // as the lengths fit.
            foreach (var key in PackKeys)
            {
                var length = ReadLength(stream);
                if (length == 0)
                {
                    if (isDebug)
                    {
                        AddError("SaveBuffer.Unpack_Ver_First : unpack key [" + key + "] empty");
                    }
                    DataBuffer[key] = null;
                }
                else
                {
                    // 残っているデータ量よりも長いものは失敗
                    if (length > stream.Length - stream.Position)
                    {
                        if (isDebug)
                        {
                            AddError("SaveBuffer.Unpack_Ver_First : unpack [" + key + "] data less");
                        }
                        return false;
                    }
                    var readData = new byte[length];
                    stream.Read(readData, 0, length);
                    DataBuffer[key] = readData;
                }
            }

            // Leftover bytes after the last pack key show that the data held more entries than
            // PackKeys lists, and the result is rejected.
            if (stream.Position < stream.Length)
            {
                if (isDebug)
                {
                    AddError("SaveBuffer.Unpack_Ver_First : unpack data over");
                }
                return false;
            }

            return true;
        }


        /// <summary>
        /// 文字列を書き込む
        /// </summary>
        /// <param name="str"></param>
        protected void WriteString(Stream stream, string str)
        {
            // The length prefix counts UTF-8 bytes, not characters: "é" is written as 02 C3 A9.
            var data = System.Text.Encoding.UTF8.GetBytes(str);
            WriteLength(stream, data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// サイズを書き込む
        /// </summary>
        /// <param name="length"></param>
        protected void WriteLength(Stream stream, int length)
        {
            // Uses a variable-length encoding with 7 bits per byte, lowest bits first, and the
            // high bit set when more bytes follow. Example: 300 is 0b1_0010_1100. Its low seven
            // bits, 0x2C, get the continuation bit and become 0xAC; the remaining 2 becomes 0x02,
            // so 300 is written as AC 02. Zero still writes a single 00 byte, and a negative int
            // is reinterpreted as UInt32 and takes five bytes.
            UInt32 l = (UInt32)length;
            byte temp;

            do
            {
                temp = (byte)(l & 0x7F);
                l >>= 7;

                temp |= (byte)((l == 0) ? 0 : (1 << 7));
                stream.WriteByte(temp);
            }
            while (temp >= (1 << 7));
        }

        /// <summary>
        /// 文字列を読み込む
        /// </summary>
        /// <returns></returns>
        protected string ReadString(Stream stream)
        {
            try
            {
                // Any exception while reading the length or the bytes yields null instead of a
                // key.
                var length = ReadLength(stream);
                byte[] bytes = new byte[length];
                stream.Read(bytes, 0, length);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// サイズを読み込む
        /// </summary>
        /// <returns></returns>
        protected int ReadLength(Stream stream)
        {
            // Inverse of WriteLength: AC 02 gives 0x2C | (2 << 7) = 300. At most five bytes are
            // accepted, at shifts 0, 7, 14, 21 and 28. A sixth continuation byte throws, which
            // Unpack_Ver_110 and ReadString catch.
            UInt32 result = 0;
            int readByte;
            int bit = 0;
            do
            {
                if (bit >= 32)
                {
                    throw new System.Exception();
                }
                readByte = stream.ReadByte();
                result |= (UInt32)((readByte & 0x7F) << bit);
                bit += 7;
            }
            while (readByte >= 0x80);

            return (int)result;
        }


        #region 各型に変換

        /// <summary>
        /// 文字列を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetString(string key, string value)
        {
            // 汎用性
            if (string.IsNullOrEmpty(value))
            {
                // Null and empty strings are stored as a null entry rather than removed, so the
                // key survives and GetString returns null for it.
                DataBuffer[key] = null;
                return;
            }

            byte[] data = System.Text.Encoding.UTF8.GetBytes(value);
            DataBuffer[key] = data;
            if (isDebug)
            {
                AddError("string " + key + " : " + value);
            }
        }

        /// <summary>
        /// 文字列を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetString(string key)
        {
            try
            {
                string ret = null;
                // A missing key, a null entry and empty data all end with this method returning
                // null.
                if (DataBuffer.TryGetValue(key, out var bytes))
                {
                    if (bytes != null && bytes.Length > 0)
                    {
                        ret = System.Text.Encoding.UTF8.GetString(bytes);
                    }
                }
                if (isDebug)
                {
                    AddError("string " + key + " : " + ret.ToString());
                }
                return ret;
            }
            catch { }

            if (isDebug)
            {
                AddError("string " + key + " : error");
            }
            return null;
        }

        /// <summary>
        /// boolを設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetBool(string key, bool value)
        {
            // Stored as exactly one byte, 1 or 0, because TryGetBool accepts only one-byte
            // entries.
            DataBuffer[key] = new byte[] { (value) ? (byte)1 : (byte)0 };
            if (isDebug)
            {
                AddError($"bool {key} : {value}");
            }
        }

        /// <summary>
        /// boolを取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool GetBool(string key)
        {
            // Failure and a null entry both give false here; callers that must tell them apart use
            // TryGetBool.
            if (TryGetBool(key, out var val))
            {
                return val;
            }
            return false;
        }

        /// <summary>
        /// boolを取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool TryGetBool(string key, out bool val)
        {
            val = false;
            if (DataBuffer.TryGetValue(key, out var bytes))
            {
                // 未設定はtrue
                if (bytes == null)
                {
                    return true;
                }

                // Any nonzero byte counts as true. Entries of any other length, such as a
                // four-byte int stored under the same key, fail the check.
                if (bytes.Length == 1)
                {
                    val = bytes[0] != 0;
                    if (isDebug)
                    {
                        AddError($"bool {key} : {val}");
                    }
                    return true;
                }
            }
            if (isDebug)
            {
                AddError("bool " + key + " : error");
            }
            return false;
        }



        /// <summary>
        /// int を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetInt(string key, int val)
        {
            using (Stream stream = new MemoryStream())
            {
                // BitConverter writes the four bytes in the machine's byte order, which TryGetInt
                // reads back with BitConverter.ToInt32.
                byte[] buffer = BitConverter.GetBytes(val);
                stream.Write(buffer, 0, buffer.Length);

                DataBuffer[key] = buffer;
            }
            if (isDebug)
            {
                AddError($"int {key} : {val}");
            }
        }

        /// <summary>
        /// int を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int GetInt(string key)
        {
            // Returns 0 both on failure and for a null entry, like GetBool.
            if (TryGetInt(key, out var val))
            {
                return val;
            }
            return 0;
        }

        /// <summary>
        /// int を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool TryGetInt(string key, out int val)
        {
            val = 0;
            if (DataBuffer.TryGetValue(key, out var bytes))
            {
                // 未設定はtrue
                if (bytes == null)
                {
                    return true;
                }

                // Only exactly four bytes decode. A one-byte bool or a longer array under the key
                // returns false with val 0.
                if (bytes.Length == 4)
                {
                    val = BitConverter.ToInt32(bytes, 0);
                    if (isDebug)
                    {
                        AddError($"int {key} : {val}");
                    }
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// float を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetFloat(string key, float val)
        {
            using (Stream stream = new MemoryStream())
            {
                byte[] buffer = BitConverter.GetBytes(val);
                stream.Write(buffer, 0, buffer.Length);
                DataBuffer[key] = buffer;
            }
            if (isDebug)
            {
                AddError($"float {key} : {val}");
            }
        }

        /// <summary>
        /// float を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public float GetFloat(string key)
        {
            if (TryGetFloat(key, out var val))
            {
                return val;
            }
            return 0.0f;
        }

        /// <summary>
        /// float を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool TryGetFloat(string key, out float val)
        {
            val = 0.0f;
            if (DataBuffer.TryGetValue(key, out var bytes))
            {
                // 未設定はtrue
                if (bytes == null)
                {
                    return true;
                }

                // The four bytes are reinterpreted as an IEEE single, so an int stored under the
                // same key also passes this length check and decodes as a different number.
                if (bytes.Length == 4)
                {
                    val = BitConverter.ToSingle(bytes, 0);
                    if (isDebug)
                    {
                        AddError($"float {key} : {val}");
                    }
                    return true;
                }
            }
            return false;
        }

        // -----------------------
        /// <summary>
        /// int[] を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetIntArray(string key, int[] array)
        {
            using (Stream stream = new MemoryStream())
            {
                // 配列に分解する
                foreach (var val in array)
                {
                    byte[] buffer = BitConverter.GetBytes(val);
                    stream.Write(buffer, 0, buffer.Length);
                }
                byte[] newBuffer = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(newBuffer, 0, (int)stream.Length);
                DataBuffer[key] = newBuffer;
            }
            if (isDebug)
            {
                AddError($"int[] " + key + " : ");
            }
        }

        /// <summary>
        /// int[] を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int[] GetIntArray(string key)
        {
            if (DataBuffer.TryGetValue(key, out var bytes) && bytes != null)
            {
                int componentSize = sizeof(int);
                // Integer division drops a trailing partial element: 10 bytes give 2 ints and the
                // last 2 bytes are ignored. An entry shorter than four bytes, including one stored
                // from an empty array, returns null just like a missing key.
                int cnt = bytes.Length / componentSize;
                int index = 0;

                if (cnt > 0)
                {
                    int[] arr = new int[cnt];
                    for (int i = 0; i < cnt; ++i)
                    {
                        arr[i] = BitConverter.ToInt32(bytes, index);
                        index += componentSize;
                    }

                    if (isDebug)
                    {
                        AddError($"int[] " + key + " : ");
                    }
                    return arr;
                }


            }

            if (isDebug)
            {
                AddError("int[] " + key + " : error");
            }
            return null;
        }





        /// <summary>
        /// float[] を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetFloatArray(string key, float[] array)
        {
            using (Stream stream = new MemoryStream())
            {
                // 配列に分解する
                foreach (var val in array)
                {
                    byte[] buffer = BitConverter.GetBytes(val);
                    stream.Write(buffer, 0, buffer.Length);
                }
                byte[] newBuffer = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(newBuffer, 0, (int)stream.Length);
                DataBuffer[key] = newBuffer;
            }
            if (isDebug)
            {
                AddError($"float[] " + key + " : ");
            }
        }

        /// <summary>
        /// float[] を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public float[] GetFloatArray(string key)
        {

            if (DataBuffer.TryGetValue(key, out var bytes) && bytes != null)
            {
                int componentSize = sizeof(float);
                // Same layout and truncation rule as GetIntArray, with four-byte floats.
                int cnt = bytes.Length / componentSize;
                int index = 0;


                if (cnt > 0)
                {
                    float[] arr = new float[cnt];
                    for (int i = 0; i < cnt; ++i)
                    {
                        arr[i] = BitConverter.ToSingle(bytes, index);
                        index += componentSize;
                    }

                    if (isDebug)
                    {
                        AddError($"float[] " + key + " : ");
                    }

                    return arr;
                }
            }

            if (isDebug)
            {
                AddError("float[] " + key + " : error");
            }
            return null;
        }


        /// <summary>
        /// byte[] を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetByteArray(string key, byte[] array)
        {
            // Stores a reference to the caller's array. A null array keeps the key with a null
            // entry instead of removing it.
            DataBuffer[key] = array;
            if (isDebug)
            {
                AddError("byte[] " + key + " : ");
            }
        }

        /// <summary>
        /// byte[] を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public byte[] GetByteArray(string key)
        {
            // A key that is present with a null value returns null without the error trace, unlike
            // a missing key.
            if (!DataBuffer.TryGetValue(key, out var data))
            {
                if (isDebug)
                {
                    AddError("byte[] " + key + " : error");
                }
                return null;
            }
            else if (isDebug)
            {
                AddError("byte[] " + key + " : ");
            }
            return data;
        }

        // -----------------------
        /// <summary>
        /// ISaveData用の処理
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool OnSaveDataProcess(ISaveData obj, bool isNeedPack = false)
        {
            // Pack keys are fetched before OnSaveData, so with isNeedPack a missing key list fails
            // before the object writes anything. When keys exist, the object's values are packed
            // and DataBuffer is emptied, so the serialized buffer carries only PackedDataBuffer.
            var keys = obj.GetSavePackKeys();
            if (isNeedPack && keys == null)
            {
                return false;
            }
            obj.OnSaveData(this);

            if (keys != null)
            {
                ClearPackKeys();
                AddPackKeys(keys);
                Pack();
            }
            return true;
        }

        /// <summary>
        /// Reverses OnSaveDataProcess: the same GetSavePackKeys list rebuilds DataBuffer before
        /// OnLoadData reads it. The object is registered with SaveLoadManager before OnLoadData, so
        /// SaveLoad later calls OnAfterLoad on it even if OnLoadData reports failure. A false from
        /// OnLoadData only records an error; only an unpack failure makes this method return false.
        /// </summary>
        public bool OnLoadDataProcess(ISaveData obj)
        {
            // パックしているものなら展開
            var keys = obj.GetSavePackKeys();
            if (keys != null)
            {
                ClearPackKeys();
                AddPackKeys(keys);
                if (!Unpack())
                {
                    AddError($"{nameof(SaveBuffer)}.{nameof(OnLoadDataProcess)} : " + "Unpack error");
                    return false;
                }
            }

            SaveLoadManager.Instance.AddSaveDataObject(obj);

            if (!obj.OnLoadData(this))
            {
                string className = obj.GetType().Name;
                AddError($"{nameof(SaveBuffer)}.{nameof(OnLoadDataProcess)} : " + "OnLoadError : " + className);
            }

            return true;
        }

        public void OnDebugDataProcess(ISaveData obj, SaveDebugText text)
        {
            // パックしているものなら展開
            var keys = obj.GetSavePackKeys();
            if (keys != null)
            {
                ClearPackKeys();
                AddPackKeys(keys);
                if (!Unpack())
                {
                    text.Add("unpack error!");
                    return;
                }
            }

            // The indentation wraps the object's own debug lines so they nest under the key line
            // that SaveLoad.OnDebug adds.
            text.IncrementIndent();
            obj.OnDebugData(this, text);
            text.DecrementIndent();
        }

        #endregion
    }
}
