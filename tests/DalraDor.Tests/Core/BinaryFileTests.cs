/*
 * Checks that SaveWithHash appends the MD5 digest of the data, and that LoadWithHash returns the
 * data only while that digest matches, even though plain Load still returns tampered bytes.
 */
using System.IO;
using System.Security.Cryptography;
using DalraDor.Utility;
using Xunit;

namespace DalraDor.Tests.Core
{
	public class BinaryFileTests
	{
		[Fact]
		public void SaveWithHashLoadsBackAndRejectsTamperedOrShortFile()
		{
			var path = Path.GetTempFileName();
			try
			{
				var data = new byte[] { 1, 2, 3, 250, 0, 9 };
				var file = new BinaryFile(path);
				Assert.True(file.SaveWithHash(data));
				var raw = System.IO.File.ReadAllBytes(path);
				Assert.Equal(MD5.HashData(data), raw[data.Length..]);
				Assert.Equal(data, new BinaryFile(path).LoadWithHash());

				raw[2] ^= 0x40;
				System.IO.File.WriteAllBytes(path, raw);
				Assert.Null(file.LoadWithHash());
				Assert.Equal(raw, file.Load());
				// Five bytes are fewer than the 16-byte digest alone, so LoadWithHash has nothing
				// it can check.
				System.IO.File.WriteAllBytes(path, new byte[5]);
				Assert.Null(file.LoadWithHash());
			}
			finally { System.IO.File.Delete(path); }
		}
	}
}
