/*
 * Packs a sequence of protobuf-encoded values into one byte stream, each prefixed by its length as
 * a 7-bit varint, and reads them back in the same order. A buffer is open for writing or for
 * reading, never both, and Close must come before it can be opened again. Values must be read with
 * the same types and in the same order they were written, since nothing records the type.
 */
using System;
using System.IO;
using ProtoBuf;

namespace DalraDor.File
{
    public class SerializeBuffer
    {
        /// <summary>
        /// Starts as Close, the enum's zero value, so a new buffer can be opened.
        /// </summary>
        private OpenStatus Status;
		/// <summary>
		/// Scratch stream that holds one encoded value at a time, so its length is known before the
		/// prefix is written.
		/// </summary>
		private Stream tempStream;
		private Stream writeStream;
		private byte[] readBuffer;
		private int bufferPointer;
		
		public bool IsClose => Status == OpenStatus.Close;
		public bool IsOpenRead => Status == OpenStatus.Read;
		public bool IsOpenWrite => Status == OpenStatus.Write;
		public int Length 
		{
			get {
			    switch (Status) 
				{
				case OpenStatus.Read:
					return readBuffer.Length;
				case OpenStatus.Write:
					return (int)writeStream.Length;
				}
				return 0;
			}
		}
		
		public int Position {
			get {
			    switch (Status)
			    {
			        case OpenStatus.Read:
			            return bufferPointer;
			        case OpenStatus.Write:
			            return (int)writeStream.Position;
			    }
			    return 0;
			}
		}
		
		public SerializeBuffer()
		{
		}
		~SerializeBuffer()
		{
		    Close();
		}
		public bool OpenWrite()
		{
		    if (!IsClose)
				return false;
			writeStream = new MemoryStream();
			tempStream = new MemoryStream();
			Status = OpenStatus.Write;
		    return true;
		}
		public bool OpenRead(Stream stream)
		{
		    if (!IsClose)
		        return false;
			// Only the bytes from the stream's current position to its end are copied.
			var length = (int)(stream.Length - stream.Position);
			readBuffer = new byte[length];
			stream.Read(readBuffer, 0, length);
		    return OpenRead(readBuffer);
		}
		
		public bool OpenRead(byte[] buffer)
		{
		    if (!IsClose)
		        return false;
			readBuffer = buffer;
			bufferPointer = 0;
			tempStream = new MemoryStream();
			Status = OpenStatus.Read;
		    return true;
		}
		
		public void Close()
		{
		    switch (Status) {
		    case OpenStatus.Read:
		        readBuffer = null;
				tempStream.Dispose();
				tempStream = null;
		        break;
		    case OpenStatus.Write:
		        writeStream.Dispose();
		        writeStream = null;
		        tempStream.Dispose();
		        tempStream = null;
		        break;
		    }
		    Status = OpenStatus.Close;
		}
		
		public byte[] GetBuffer()
		{
		    switch (Status) {
		    case OpenStatus.Read:
                var newBufferLength = readBuffer.Length;
                var newBuffer = new byte[newBufferLength];
                Buffer.BlockCopy(readBuffer, 0, newBuffer, 0, newBufferLength);
                return newBuffer;
		    case OpenStatus.Write:
		        // The result holds the bytes up to the current position; reading them back leaves
		        // the position at the end, so later writes still append.
		        var length = (int)writeStream.Position;
                var buffer = new byte[length];

                writeStream.Seek(0, SeekOrigin.Begin);
                writeStream.Read(buffer, 0, length);

                return buffer;

		    }
		    return null;
		}
		
		public bool Write<T>(T value)
		{
		    if (!IsOpenWrite)
		        return false;
			// Truncating first keeps the previous value's bytes out of this record.
			tempStream.SetLength(0);
			Serializer.Serialize(tempStream, value);
			var length = (int)tempStream.Length;
			
			WriteLength(length);
			
			tempStream.Seek(0, SeekOrigin.Begin);
			tempStream.CopyTo(writeStream);
		    return true;
		}
		
		public T Read<T>()
		{
		    if (!IsOpenRead)
		        return default(T);
			var length = ReadLength();
			tempStream.SetLength(0);
			// The record is copied out of readBuffer so the deserializer sees only this value's
			// bytes.
			tempStream.Write(readBuffer, bufferPointer, length);
			bufferPointer += length;
			tempStream.Seek(0, SeekOrigin.Begin);
		    return Serializer.Deserialize<T>(tempStream);
		}
		
		private void WriteByte(byte value)
		{
		    writeStream.WriteByte(value);
		}
		
		private byte ReadByte()
		{
		    return readBuffer[bufferPointer++];
		}
		
		/// <summary>
		/// Example: 300 is written as 0xAC then 0x02, that is, the low seven bits 0x2C with the
		/// continuation bit set, followed by the remaining 2.
		/// </summary>
		private void WriteLength(int len)
		{
		    var l = (uint)len;
		    byte d;
		    do {
		        d = (byte)(l & 0x7f);
		        l >>= 7;
		        d |= (byte)(l != 0 ? 0x80 : 0);
		        WriteByte(d);
		    }while (d >= 0x80);
		}
		
		private int ReadLength()
		{
		    var l = 0u;
			int c;
			int shift = 0;
			do {
				// A 32-bit length needs at most five bytes; a sixth continuation byte throws.
				if (shift >= 32)
					throw new Exception();
				c = ReadByte();
				l |= (uint)(c & 0x7f) << shift;
				shift += 7;
			}while (c >= 0x80);
			return (int)l;
		}
		
		private enum OpenStatus
		{
		    Close = 0,
			Read,
			Write
		}
    }
}
