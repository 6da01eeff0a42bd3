/*
 * Reads and writes a whole file at a path set through the constructor or SetPath, optionally with
 * a hash added at the end. SaveWithHash writes the data and then the hash of that data, using MD5
 * unless another algorithm is given. LoadWithHash splits the file at its length minus the hash
 * size, hashes the front part again, and returns that part only when the two hashes match. Every
 * load and save method catches exceptions and returns null or false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DalraDor.Utility
{
    public class BinaryFile
    {
        string filePath;

        public string FilePath
        {
            get
            {
                return filePath;
            }
        }

        public BinaryFile()
        {
        }

        /// <summary>
        /// パスを直接指定
        /// </summary>
        public BinaryFile(string path)
        {
            SetPath(path);
        }

        public void SetPath(string path)
        {
            filePath = path;
        }

        /// <summary>
        /// バイナリを読み込み
        /// </summary>
        public byte[] Load()
        {
            try
            {
                using (Stream stream = File.OpenRead(FilePath))
                {
                    int length = (int)stream.Length;
                    byte[] buf = new byte[length];
                    // A short read returns null rather than partial data.
                    if (length != stream.Read(buf, 0, length))
                    {
                        return null;
                    }
                    return buf;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// バイナリを保存
        /// </summary>
        public bool Save(byte[] data)
        {
            try
            {
                // The MemoryStream wraps data without copying it, and the stream overload rewinds
                // it and copies it into the file.
                var stream = new MemoryStream(data);
                return Save(stream);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// バイナリを保存
        /// </summary>
        public bool Save(Stream inputStream)
        {
            try
            {
                // Rewinds first so the whole stream is written even if the caller left it at the
                // end; a stream that cannot seek throws here, which gives false.
                inputStream.Seek(0, SeekOrigin.Begin);

                // File.Create truncates any existing file at the path.
                using (Stream stream = File.Create(FilePath))
                {
                    inputStream.CopyTo(stream);

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ハッシュ付きでバイナリを読み込み
        /// </summary>
        public byte[] LoadWithHash(HashAlgorithm hash = null)
        {
            try
            {
                if (hash == null)
                {
                    hash = MD5.Create();
                }
                // HashSize is in bits, so MD5's 128 bits become 16 trailing bytes.
                int hashSize = hash.HashSize / 8;

                using (Stream stream = File.OpenRead(FilePath))
                {
                    int length = (int)stream.Length;
                    // Example: a 116-byte file with MD5 gives 100 data bytes followed by 16 hash
                    // bytes. A file shorter than the hash makes this negative, the allocation
                    // throws, and null is returned.
                    int headerLength = length - hashSize;
                    byte[] buf = new byte[headerLength];
                    if (headerLength != stream.Read(buf, 0, headerLength))
                    {
                        return null;
                    }

                    byte[] savedHash = new byte[hashSize];
                    if (hashSize != stream.Read(savedHash, 0, hashSize))
                    {
                        return null;
                    }

                    // The hash is computed over the data part only, which is what SaveWithHash
                    // hashed.
                    byte[] hashData = hash.ComputeHash(buf);
                    if (!hashData.SequenceEqual(savedHash))
                    {
                        return null;
                    }

                    return buf;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// ハッシュ付きでバイナリを保存
        /// </summary>
        public bool SaveWithHash(byte[] data, HashAlgorithm hash = null)
        {
            try
            {
                var stream = new MemoryStream(data);
                return SaveWithHash(stream, hash);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ハッシュ付きでバイナリを保存
        /// </summary>
        public bool SaveWithHash(Stream inputStream, HashAlgorithm hash = null)
        {
            try
            {
                if (hash == null)
                {
                    hash = MD5.Create();
                }

                // The stream is read twice, once to hash it and once to copy it, so it must
                // support seeking.
                inputStream.Seek(0, SeekOrigin.Begin);

                byte[] hashData = hash.ComputeHash(inputStream);
                inputStream.Seek(0, SeekOrigin.Begin);

                using (Stream stream = File.Create(filePath))
                {
                    inputStream.CopyTo(stream);

                    // The hash goes after the data, where LoadWithHash expects to find it.
                    stream.Write(hashData, 0, hashData.Length);

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
