/*
 * Stores objects that implement ISaveData as a protobuf-encoded SaveBuffer, filled by OnSaveData
 * when writing and passed to OnLoadData on a fresh instance when reading; SaveSignatureBase
 * supplies the input stream and wraps the output bytes.
 */
using System.IO;
using ProtoBuf;

namespace DalraDor.File
{
    public class SaveSignatureISaveData : SaveSignatureBase {
        public SaveSignatureISaveData()
		{

		}
		public
		override bool TryReadHeader(byte[] inData)
		{
		    base.TryReadHeader(inData);

		    return true;
		}
		
		public
		override T Deserialize<T>()
		{
		    using (var stream = CreateDeserializeMemoryStream())
		    {
		        var buffer = Serializer.Deserialize<SaveBuffer>(stream);
		        // When T does not implement ISaveData, the decoded buffer is discarded and a
		        // default-constructed T is returned.
		        var obj = new T();
		        if (obj is ISaveData saveData)
		        {
		            saveData.OnLoadData(buffer);
		        }
		        return obj;
		    }
		}
		
		public
		override bool Serialize<T>(T obj, out byte[] outData)
		{
		    using (var stream = new MemoryStream())
		    {
		        if (obj is ISaveData saveData)
		        {
		            var buffer = new SaveBuffer();
		            saveData.OnSaveData(buffer);
		            Serializer.Serialize(stream, buffer);
		        }
		        else
		        {
		            outData = null;
		            return false;
		        }
		        outData = CreateOutputData("ssd1", stream);
		        return true;
		    }
		}
    }
}
