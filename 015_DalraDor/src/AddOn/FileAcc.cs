/*
 * Static file helpers that resolve each name against the current data path and turn any exception
 * into a neutral result: null from Read and GetStream, false from Write and 0 from Size.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace DalraDor.AddOn
{
    public class FileAcc
    {
        public static string Read(String file)
        {
            String path = Path.Combine(SingletonMonoBehaviour<DalraDor>.Instance.GetCurrentDataPath(), file);
            try {
                byte[] bytes = null;
                // The whole file is read into one buffer and decoded as UTF-8.
                using (FileStream fs = System.IO.File.OpenRead(path)) {
                    bytes = new Byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                }
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            catch {
                return null;
            }
        }

        public static bool Write(String file, String text)
        {
            String path = Path.Combine(SingletonMonoBehaviour<DalraDor>.Instance.GetCurrentDataPath(), file);
            try {
                // OpenWrite does not truncate an existing file, so the length is reset first;
                // otherwise leftover bytes from longer old content would remain after the new
                // text.
                using (FileStream fs = System.IO.File.OpenWrite(path)) {
                    fs.SetLength(0);
                    var bytes = Encoding.UTF8.GetBytes(text);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }
                return true;
            }
            catch {
                return false;
            }
        }

        public static long Size(String file)
        {
            String path = Path.Combine(SingletonMonoBehaviour<DalraDor>.Instance.GetCurrentDataPath(), file);
            try {
                // A missing file makes FileInfo.Length throw, which the catch turns into 0.
                var info = new FileInfo(path);
                if (info == null)
                    return 0;

                return info.Length;
            }
            catch {
                return 0;
            }
        }

        public static FileStream GetStream(String file)
        {
            String path = Path.Combine(SingletonMonoBehaviour<DalraDor>.Instance.GetCurrentDataPath(), file);
            try {
                // The caller owns the returned stream and must dispose it.
                return System.IO.File.OpenRead(path);
            }
            catch {
                return null;
            }
        }
    }
}
