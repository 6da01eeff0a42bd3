using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using DalraDor.File;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Core
{
	public class EngineBaseTests
	{
		// The managers derived from SingletonMonoBehaviour are looked up in the scene, made when absent, and made again once destroyed.
		[Fact]
		public void SingletonMonoBehaviourFindsMakesAndRemakes()
		{
			var scene = new GameObject("scene").AddComponent<MessageManager>();
			Assert.Same(scene, MessageManager.Instance);
			UnityEngine.Object.Destroy(scene.gameObject);
			PlayerLoop.RunFrame();

			var made = MessageManager.Instance;
			Assert.NotSame(scene, made);
			Assert.Equal("MessageManager", made.gameObject.name);
			Assert.Same(made, SingletonMonoBehaviour<MessageManager>.Instance);
			UnityEngine.Object.Destroy(made.gameObject);
			PlayerLoop.RunFrame();
		}

		// The loader DalraDor registers decodes WebP (2x2 lossless: red green / blue half-white) top row up; other data goes on to LoadImage.
		[Fact]
		public void WebPLoaderDecodesAndLeavesOtherImagesToLoadImage()
		{
			global::DalraDor.File.File.RegistExpansionTextureLoader(new global::DalraDor.File.File.ExpansionTextureLoader(LoaderWebP.Loader));
			var webp = Convert.FromBase64String("UklGRjAAAABXRUJQVlA4TCMAAAAvAUAAEB8gEEjeHzqN+RcQFPwfnYCg6LrlImYPwg0YIvofAgA=");
			var tex = new FileMem("pic", webp).ReadTexture2D();
			Assert.Equal((2, 2, "pic"), (tex.width, tex.height, tex.name));
			Assert.Equal(new Color32[] { new(0, 0, 255, 255), new(255, 255, 255, 128), new(255, 0, 0, 255), new(0, 255, 0, 255) }, tex.GetPixels32());

			Assert.Null(LoaderWebP.Loader("bad", webp[..30], true));
			Assert.Equal(2, new FileMem("png", global::DalraDor.Tests.FileSystem.DataRoot.Png).ReadTexture2D().width);
		}

		// dic_reg marks an append only for a new entry; the global save keeps the table through Export/Import.
		[Fact]
		public void DictionaryAppendAndSaveRoundTrip()
		{
			var dic = new Cs2Dictionary("dic");
			dic.Appear("Sakura", 2);
			dic.Appear("Ume", 0);
			Assert.True(dic.IsApend());
			dic.ClearApend();
			dic.Appear("Sakura\tzensen", 2);
			Assert.False(dic.IsApend());

			var loaded = new Cs2Dictionary("dic");
			loaded.Import(dic.Export());
			Assert.Equal("0\tUme\n2\tSakura\tzensen", loaded.Export());
			Assert.False(loaded.IsApend());
			loaded.Appear("Ume", 0);
			Assert.False(loaded.IsApend());
		}

		// A dictionary of several layer types holds each of their layers, also where two types give the same number.
		[Fact]
		public void LayerDictionaryOfSeveralTypesKeepsLayersOfTheSameNumber()
		{
			CsLayerId.ClearId();
			var layer = new CsLayer();
			var graphic = new CsGraphic();
			Assert.Equal(layer.LayerId.IdNumber, graphic.LayerId.IdNumber);
			var layers = CsLayerId.GetLayerDictionary(new[] { LayerType.Layer, LayerType.Graphic });
			Assert.Equal(2, layers.Count);
			Assert.Same(layer, layers[layer.LayerId.LayerId]);
			Assert.Same(graphic, layers[graphic.LayerId.LayerId]);
			graphic.Dispose();
			layer.Dispose();
			CsLayerId.ClearId();
		}

		// A graphic left to the collector is disposed on the main thread's turn (its context), not on the finalizer thread.
		[Fact]
		public void GraphicsLeftToTheCollectorAreDisposedOnTheMainThread()
		{
			var main = new PostQueue();
			var before = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(main);
			try
			{
				var left = Leave(() => new CsGraphic(), () => new CsGraphicSimpleTexture(), () => new CsGraphicMeshContainer(), () => new CsGraphicMeshPacking(),
					() => new CsGraphicAtrasTexture(), () => new CsGraphicRenderTexture(), () => new CsGraphicCaptureTexture());
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Assert.All(left, w => Assert.False(((CsGraphic)w.Target).IsDispose));
				main.Run();
				Assert.All(left, w => Assert.True(((CsGraphic)w.Target).IsDispose));
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(before);
			}
		}

		// Made, dropped from the layer registry and the scene, and held only weakly (through finalization).
		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeakReference[] Leave(params Func<CsGraphic>[] make) => make.Select(m =>
		{
			var graphic = m();
			graphic.LayerId.Dispose();
			UnityEngine.Object.DestroyImmediate(graphic.BaseGameObject);
			return new WeakReference(graphic, true);
		}).ToArray();

		/// <summary>A main thread's context: what is posted to it runs when the thread takes its turn (Run).</summary>
		internal sealed class PostQueue : SynchronizationContext
		{
			readonly ConcurrentQueue<Action> posts = new();
			public override void Post(SendOrPostCallback d, object state) => posts.Enqueue(() => d(state));
			public void Run() { while (posts.TryDequeue(out var post)) post(); }
		}
	}
}
