/*
 * Holds one archive entry, either as a disk path read only when zipping or as bytes in memory,
 * which come from serializing an object or extracting a zip entry. Serialize and Deserialize
 * choose SaveBuffer encoding or plain protobuf depending on whether the type implements ISaveData.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ProtoBuf;

namespace DalraDor.File
{
    public class StreamFile
    {
        /// <summary>
        /// ExtractCreate refuses entries of one GiB or more.
        /// </summary>
        private const int MaxFileSize = 1024 * 1024 * 1024;
		public string FileName { get; private set; }
		public byte[] StreamData { get; private set; }
		
		public StreamFile(string fileName)
		{
		    FileName = fileName;
		}
		
		public bool WriteZip(ZipOutputStream zip, string fileName, string dirPath)
		{
		    var zipPath = dirPath.Length ==0 ? fileName : dirPath + "/" + fileName; 
			// With no in-memory bytes, FileName is treated as a disk path; a missing file adds no
			// entry and returns false.
			if (StreamData == null) // file read stream
			{
			    var fileInfo = new FileInfo(FileName);
			    if (!fileInfo.Exists) return false;
				using (Stream streamToZip = System.IO.File.OpenRead(fileInfo.FullName))
				{
					var zipEntry = new ZipEntry(zipPath);
					zip.PutNextEntry(zipEntry);
				    StreamUtils.Copy(streamToZip, zip, new byte[4096]);
					zip.CloseEntry();
				}
				return true;
			}
			// write memory
			if (StreamData.Length == 0)
			{
				zip.PutNextEntry(new ZipEntry(zipPath));
				zip.CloseEntry();
				return true;
			}
			using (Stream streamToZip = new MemoryStream(StreamData))
			{
				var zipEntry = new ZipEntry(zipPath);
				zip.PutNextEntry(zipEntry);
    			StreamUtils.Copy(streamToZip, zip, new byte[4096]);
				zip.CloseEntry();	
			}
		    return true;
		}
		
		public bool ExtractCreate(ZipInputStream zip, ZipEntry entry, string path)
		{
		    if (entry.Size >= MaxFileSize) return false;
			StreamData = new byte[entry.Size];
		    // The whole entry is read in one call, and a short read gives false.
		    return zip.Read(StreamData, 0, (int)entry.Size) == entry.Size;
		}
		
		public bool Serialize<T>(T obj)
		{
		    try {
				using (Stream stream = new MemoryStream())
				{
				    if (obj is ISaveData saveData)
				    {
				        var buffer = new SaveBuffer();
				        saveData.OnSaveData(buffer);
				        Serializer.Serialize(stream, buffer);
				    }
				    else
				    {
				        Serializer.Serialize(stream, obj);
				    }
					// StreamData is replaced only after encoding succeeds, so an exception leaves
					// the earlier bytes in place.
					StreamData = new byte[stream.Length];
					stream.Seek(0, SeekOrigin.Begin);
					stream.Read(StreamData, 0, (int)stream.Length);
				}
			}
			catch(System.Exception)
			{
				return false;
			}
		    return true;
		}
		
		public T Deserialize<T>()
            where T : class, new() 
		{
		    try
		    {
		        // A null StreamData makes the MemoryStream constructor throw, and the catch turns
		        // that into null.
		        using (Stream stream = new MemoryStream(StreamData))
		        {
			        if (typeof(ISaveData).IsAssignableFrom(typeof(T)))
			        {
				        var buffer = Serializer.Deserialize<SaveBuffer>(stream);
				        var obj = new T();
				        if (obj is ISaveData saveData)
				        {
					        saveData.OnLoadData(buffer);
				        }
				        return obj;       
			        }
			        return Serializer.Deserialize<T>(stream);
		        }
		    }
		    catch
		    {
			    return null;
		    }
		}
    }
}
