/*
 * Exercises the package and file layer against one temporary data root. A shared fixture writes
 * loose files, a folder map, password-protected zip packages and ATX images, then points the
 * process-wide PackageManager and FileManager at that root. The tests check tag-to-folder mapping,
 * which copy wins between a loose file and the zip, cache eviction, ATX block and mesh building,
 * texture decoding, and when a collected bundle package unloads. All tests share the packages the
 * fixture opened.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using DalraDor.File;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.FileSystem
{
	/// <summary>
	/// One data root for the process-wide PackageManager/FileManager: loose files, config/folder.json,
	/// a password zip package (data.dat) and ATX images.
	/// </summary>
	public class DataRoot : IDisposable
	{
		public const string Password = "test-pass";
		/// <summary>
		/// A GUID-named folder under the temp path keeps each run's files apart; Dispose deletes
		/// it.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "dalradorfile-" + Guid.NewGuid().ToString("N"));
		public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAE0lEQVR42mP4z8DwHwyBNAgwAABIyQj4xTT9BQAAAABJRU5ErkJggg==");

		public DataRoot()
		{
			// SCENE has two subfolders chosen by prefix, so names starting with ev go to scene/ev.
			// The entry with the empty tag is the fallback for unknown tags.
			Write("config/folder.json", Encoding.UTF8.GetBytes(@"{""dataTypes"":[
				{""tag"":""SCENE"",""ext"":""txt"",""sub"":[{""prefix"":"""",""path"":""scene""},{""prefix"":""ev"",""path"":""scene/ev""}]},
				{""tag"":""IMAGE"",""ext"":""atx"",""sub"":[{""prefix"":"""",""path"":""image""}]},
				{""tag"":"""",""ext"":""txt"",""sub"":[{""prefix"":"""",""path"":""etc""}]}]}"));
			Write("scene/op.txt", Encoding.UTF8.GetBytes("loose"));
			Write("scene/ev/ev01.txt", Encoding.UTF8.GetBytes("ev"));
			Write("etc/misc.txt", Encoding.UTF8.GetBytes("default"));
			Write("image/ev01a.atx", Atx());
			// Only the first 40 bytes of a valid image, so reading it must fail instead of
			// returning a partial image.
			Write("image/broken.atx", Atx()[..40]);
			// This zip also holds an op.txt, which the loose file shadows. bad.dat is the same
			// bytes and is later opened with a wrong password.
			var zip = Zip(("@version", "3"), ("scene/op.txt", "zipped"), ("scene/zonly.txt", "only in zip"));
			Write("data.dat", zip);
			Write("bad/bad.dat", zip);

			// Packages are opened only after the manager has the root, and folder.json is read
			// only after that.
			PackageManager.InitializeInstance(Root);
			PackageManager.Instance.OpenPackages("", Root, Password);
			Assert.True(FileManager.Instance.ReadInfoTable("config/folder.json"));
		}

		void Write(string name, byte[] data)
		{
			var path = Path.Combine(Root, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllBytes(path, data);
		}

		static byte[] Zip(params (string name, string text)[] entries)
		{
			var ms = new MemoryStream();
			// The using block ends before ToArray because disposing the ZipOutputStream finishes
			// the archive; MemoryStream.ToArray still works after the stream is closed.
			using (var zip = new ZipOutputStream(ms) { Password = Password })
			{
				foreach (var (name, text) in entries)
				{
					zip.PutNextEntry(new ZipEntry(name));
					var data = Encoding.UTF8.GetBytes(text);
					zip.Write(data, 0, data.Length);
				}
			}
			return ms.ToArray();
		}

		/// <summary>The layout documented in AtxImage.cs: canvas 640x480, picture "ev01,a,2" of two blocks, a "mask" block.</summary>
		static byte[] Atx()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(AtxImageBase.Signature);
			w.Write(640); w.Write(480);
			// The first two blocks differ in name only by letter case, and the tests read both of
			// them under the lowercase name.
			w.Write(3);
			Block(w, "Ev01,A,2", 0, 100, 50, 200, 300, 200, 350, "norm");
			Block(w, "ev01,a,2", 1, 150, 60, 50, 40, 0, 0, "mul ");
			Block(w, "mask", 0, 10, 20, 30, 30, 0, 0, "norm");
			// One attribute record of six ints, whose last value is read back as its colour, then
			// one texture named t0 holding the PNG bytes.
			w.Write(1);
			foreach (var v in new[] { 5, 1, 2, 3, 4, 0x112233 }) w.Write(v);
			w.Write(1);
			w.Write("t0"); w.Write(Png.Length); w.Write(Png);
			return ms.ToArray();
		}

		/// <summary>An image of count buttons side by side, gap apart, each in 4 states (ids (b + 1) * 100 + state).</summary>
		internal static byte[] Buttons(string name, int count, int width, int height, int gap)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(AtxImageBase.Signature);
			// No gap after the last button: 3 buttons 40 wide with a gap of 10 give 3 * 50 - 10 =
			// 140.
			w.Write(count * (width + gap) - gap); w.Write(height);
			w.Write(count * 4);
			for (int b = 0; b < count; b++)
				for (int state = 0; state < 4; state++)
					Block(w, name, (b + 1) * 100 + state, b * (width + gap), 0, width, height, 0, 0, "norm");
			w.Write(0);
			w.Write(1);
			w.Write("t0"); w.Write(Png.Length); w.Write(Png);
			return ms.ToArray();
		}

		internal static void Block(BinaryWriter w, string name, int id, int x, int y, int width, int height, int ax, int ay, string blend)
		{
			w.Write(name);
			// The id is written twice, then position, size, the two anchor values and a zero, then
			// the blend name and four floats.
			foreach (var v in new[] { id, id, x, y, width, height, ax, ay, 0 }) w.Write(v);
			w.Write(blend);
			foreach (var v in new[] { 0f, 1f, 1f, 0f }) w.Write(v);
		}

		public void Dispose()
		{
			// An IOException from the delete is swallowed, so disposal does not throw it.
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// xUnit builds one DataRoot for all classes in this collection and does not run them in
	/// parallel.
	/// </summary>
	[CollectionDefinition("PackageManager", DisableParallelization = true)]
	public class PackageManagerCollection : ICollectionFixture<DataRoot> { }

	[Collection("PackageManager")]
	public class FileSystemTests
	{
		readonly DataRoot data;
		public FileSystemTests(DataRoot data) { this.data = data; }

		static FileManager Fm => FileManager.Instance;

		// A bundle package left to the collector unloads its bundle on the main thread's turn (its context), not on the finalizer thread.
		[Fact]
		public void BundlePackageLeftToTheCollectorUnloadsOnTheMainThread()
		{
			var path = Path.Combine(data.Root, "bundle");
			using (var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create))
			using (var w = new StreamWriter(zip.CreateEntry("assets/data/ui/a.txt").Open()))
				w.Write("in bundle");
			// The test expects work posted to this context to wait until main.Run is called.
			var main = new Runtime.Core.EngineBaseTests.PostQueue();
			var before = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(main);
			try
			{
				// Leave is marked NoInlining so that no local in this method keeps the package
				// reachable; only the returned file stays reachable.
				var file = Leave(path);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				// After the finalizers have run, the file is still readable because the unload has
				// only been posted.
				Assert.Equal("in bundle", Encoding.UTF8.GetString(file.ReadBytes()));
				main.Run();
				// Running the queue performs the unload, after which reads return null.
				Assert.Null(file.ReadBytes());
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(before);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static global::DalraDor.File.File Leave(string bundle)
		{
			var package = new PackageAssetBundle();
			Assert.True(package.OpenPackage(bundle));
			return package.GetFile("ui/a.txt");
		}

		[Fact]
		public void TaggedReadsFollowFolderJson()
		{
			// Loose files (highest version) shadow the zip package's copy.
			Assert.Equal("loose", Fm.ReadString("SCENE", "op"));
			Assert.Equal(Package.PackageType.RawFile, Fm.GetPackageType("SCENE", "op"));
			// The longest matching prefix picks the folder; unknown tags use the "" entry.
			Assert.Equal("ev", Fm.ReadString("SCENE", "ev01"));
			// NO_SUCH_TAG has no entry, so the empty-tag entry maps misc to etc/misc.txt.
			Assert.Equal("default", Fm.ReadString("NO_SUCH_TAG", "misc"));
			Assert.Null(Fm.ReadString("SCENE", "missing"));
		}

		[Fact]
		public void PasswordZipPackageIsReadAndAWrongPasswordThrows()
		{
			Assert.Equal("only in zip", Fm.ReadString("SCENE", "zonly"));
			Assert.Equal(Package.PackageType.Zip, Fm.GetPackageType("SCENE", "zonly"));
			// Opening reads @version, which a wrong password cannot decrypt; nothing is added.
			Assert.Throws<ZipException>(() => PackageManager.Instance.OpenPackage("bad.dat", Path.Combine(data.Root, "bad"), true, "wrong"));
			Assert.Equal("only in zip", Fm.ReadString("SCENE", "zonly"));
		}

		class SmallCache : FileCache
		{
			public SmallCache() : base("SCENE") { CacheLimit = 12; }
		}

		[Fact]
		public void CacheLoadsByNameAndDropsTheOldestClosedEntryOverTheLimit()
		{
			var cache = new SmallCache();
			Assert.Null(cache.Open(new[] { "missing" }));
			Assert.Equal("op.txt", cache.Open(new[] { "op" }));
			Assert.Equal("loose", Encoding.UTF8.GetString(cache.Read("op").ReadBytes()));
			// The size is added by the load's callback, after Read already returns.
			Assert.True(SpinWait.SpinUntil(() => cache.CacheSize == 5, 5000));
			cache.Close("op");
			Assert.Equal("zonly.txt", cache.Open(new[] { "zonly" }));
			// op's 5 bytes plus zonly's 11 make 16, which exceeds the limit of 12, so the closed
			// op entry is dropped and 11 bytes remain.
			Assert.True(SpinWait.SpinUntil(() => cache.CacheSize == 11, 5000));
			Assert.Null(cache.Read("op"));
			Assert.Equal("only in zip", Encoding.UTF8.GetString(cache.Read("zonly").ReadBytes()));
		}

		[Fact]
		public void AtxImageLoadsBlocksAnchorsAndBuildsPictureMeshes()
		{
			var atx = Fm.ReadAtxImage("IMAGE", "ev01a");
			Assert.Equal(2, atx.texture2D[0].width);
			Assert.Equal(480, atx.GetCanvasInfo().Height);
			Assert.Equal(3, atx.layoutInfo.Block.Count);
			Assert.Equal(150, atx.GetBlockInfo("ev01,a,2", 1).offsetX);
			Assert.Equal(20, atx.GetBlockInfo("MASK").offsetY);
			Assert.Equal(0x112233, atx.GetAttributeInfoList()[0].color);
			Assert.Null(Fm.ReadAtxImage("IMAGE", "broken"));

			// A scene picture: read by its base name, every block of the name at canvas positions.
			var scene = new AtxFileInfo("ev01,a,2", null);
			Assert.True(scene.Load());
			Assert.Equal(2, scene.TextureCount);
			// Six indices per block: two blocks start at 0 and 6, and the list ends at 12.
			Assert.Equal(new[] { 0, 6, 12 }, scene.StartIndex);
			Assert.Equal(new Vector3(100, -50, 0), scene.Vertices[0]);
			// The y axis is negated: block 0 at (100, 50), sized 200x300, ends at (300, 350),
			// which is stored as (300, -350).
			Assert.Equal(new Vector3(300, -350, 0), scene.Vertices[1]);
			// Block 1, at (150, 60) and sized 50x40, lies inside block 0, so the bounding box is
			// block 0's rectangle.
			Assert.Equal(new Rect(100, 50, 200, 300), scene.BoundingBox);
			Assert.Equal(new RectInt(150, 60, 50, 40), scene.RectangleList[1]);
			Assert.Equal(new Vector2(200, 350), scene.Anchor);
			Assert.Equal("mul ", scene.TextureSets[0].TextureIndexList[1].blendMode);

			// One part in FES position mode is placed from its own top-left.
			var part = new AtxFileInfo(atx, "ev01,a,2", 1, null, false);
			Assert.True(part.Load());
			Assert.Equal(new Rect(0, 0, 50, 40), part.BoundingBox);
			// The anchor is the part's offset negated, so (150, 60) becomes (-150, -60), and the
			// box starts at 0, 0.
			Assert.Equal(new Vector2(-150, -60), part.Anchor);
			Assert.Equal(new Vector2(0, 0), part.EmbeddedAnchor);

			var none = new AtxFileInfo(atx, "nomask", 0, null, true);
			// No block is named nomask, so Load fails and the width stays zero.
			Assert.False(none.Load());
			Assert.Equal(0, none.Width);
		}

		[Fact]
		public void TexturesDecodeThroughRegisteredLoadersThenLoadImage()
		{
			// The loader answers only for .webp names; for other names it returns null, so they
			// fall through to LoadImage, which rejects the two junk bytes.
			global::DalraDor.File.File.RegistExpansionTextureLoader((name, bytes, ro) => name.EndsWith(".webp") ? new Texture2D(3, 3) : null);
			Assert.Equal(3, new FileMem("a.webp", new byte[] { 1 }).ReadTexture2D().width);
			Assert.Equal(2, new FileMem("b.png", DataRoot.Png).ReadTexture2D().width);
			Assert.Null(new FileMem("c.png", new byte[] { 1, 2 }).ReadTexture2D());
		}
	}
}
