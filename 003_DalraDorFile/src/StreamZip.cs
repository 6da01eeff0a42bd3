/*
 * Reads and writes a whole zip archive through a root StreamFolder that holds the archive's folder
 * structure in memory.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ProtoBuf;

namespace DalraDor.File
{
    public class StreamZip
    {
		public StreamFolder RootFolder { get; private set; } = new StreamFolder();
        public StreamZip()
		{
		}
		
		public void Clear()
		{
			RootFolder.Clear();
		}
		
		public bool Write(string FileName)
		{
			var result = true;
			using (var outStream = System.IO.File.Create(FileName))
			{
				using (var zip = new ZipOutputStream(outStream))
				{
				    // The root's own path is empty, so top-level entries get no prefix, matching
				    // StreamFolder.WriteZip called with an empty path.
				    foreach (var d in RootFolder.Folders)
				    {
				        var folderPath = d.Key;
				        d.Value.WriteZip(zip, folderPath?? "");
				    }
				    foreach (var d in RootFolder.Files)
				    {
				        d.Value.WriteZip(zip, d.Key, "");
				    }
				}
			}
			return result;
		}
		
		public bool Read(string FileName)
		{
			// Clearing first means the tree holds only the archive just read; results for single
			// entries are ignored, so the method returns true unless an exception escapes.
			Clear();
			using (var inStream = System.IO.File.OpenRead(FileName))
			{
				using (var zip= new ZipInputStream(inStream))
				{
				    ZipEntry entry= null;
				    while ((entry = zip.GetNextEntry()) != null)
				    {
				        RootFolder.ExtractCreate(zip, entry, entry.Name);
				    }
				}
			}
		    return true;
		}
		
		public T Deserialize<T>(string path)
            where T : class, new()
		{
		    return RootFolder.Deserialize<T>(path);
		}
    }
}
