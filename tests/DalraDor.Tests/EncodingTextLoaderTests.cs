/*
 * Writes bytes to temporary files and reads them back with EncodingTextLoader. UTF-8 with and
 * without a byte-order mark, Shift_JIS and ASCII must all decode to the original text, and a path
 * in a missing folder must give null.
 */
using System.IO;
using System.Text;
using DalraDor.Utility;
using Xunit;

namespace DalraDor.Tests
{
	public class EncodingTextLoaderTests
	{
		static string Load(byte[] data)
		{
			var path = Path.GetTempFileName();
			System.IO.File.WriteAllBytes(path, data);
			try { return new EncodingTextLoader().LoadText(path); }
			finally { System.IO.File.Delete(path); }
		}

		[Fact]
		public void DetectsUtf8WithAndWithoutBomShiftJisAndAscii()
		{
			var text = "吾輩は猫である";
			Assert.Equal(text, Load(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text))));
			Assert.Equal(text, Load(Encoding.UTF8.GetBytes(text)));
			// .NET Core has no Shift_JIS built in, and registering the code-pages provider lets
			// GetEncoding("shift_jis") succeed.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			Assert.Equal(text, Load(Encoding.GetEncoding("shift_jis").GetBytes(text)));
			Assert.Equal("plain text", Load(Encoding.ASCII.GetBytes("plain text")));
		}

		[Fact]
		public void MissingFileGivesNull()
		{
			Assert.Null(new EncodingTextLoader().LoadText(Path.Combine(Path.GetTempPath(), "no-such-dir-x", "a.txt")));
		}
	}

	static class ByteArrayExtension
	{
		public static byte[] Concat(this byte[] a, byte[] b)
		{
			var r = new byte[a.Length + b.Length];
			a.CopyTo(r, 0); b.CopyTo(r, a.Length);
			return r;
		}
	}
}
