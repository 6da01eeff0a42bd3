/*
 * Encodes any object directly with protobuf-net, with SaveSignatureBase supplying the input stream
 * and wrapping the output; unlike SaveSignatureISaveData, it needs no ISaveData implementation.
 */
using System.IO;
using ProtoBuf;

namespace DalraDor.File {
	public class SaveSignatureProtbuf : SaveSignatureBase {
		
		public SaveSignatureProtbuf()
		{

		}
		public
		override bool 
		TryReadHeader(byte[] inData)
		{
		    base.TryReadHeader(inData);
		    return true;
		}
		
		public
		override T Deserialize<T>() 
		{
		    using (var stream = CreateDeserializeMemoryStream())
		    {
		        var obj = Serializer.Deserialize<T>(stream);
		        return obj;
		    }
		}
		
		public
		override bool 
		Serialize<T>(T obj, out byte[] outData)
		{
		    using (var stream = new MemoryStream())
		    {
		        Serializer.Serialize(stream, obj);
		        // Passes its own tag to CreateOutputData, different from the one
		        // SaveSignatureISaveData passes.
		        outData = CreateOutputData("sprt", stream);
		        return true;
		    }
		}
	}
}
