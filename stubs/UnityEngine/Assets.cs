// Plain stand-in for the Unity engine API (which cannot run here): text assets, asset bundles and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public byte[] bytes => m_bytes;
		public string text => Encoding.UTF8.GetString(m_bytes);
		public override string ToString() => text;
	}

	/// <summary>
	/// Unity's bundle format cannot be read here: the stand-in reads a bundle as a zip archive whose entries are its assets
	/// (names as paths, e.g. "assets/data/ui/a.png"). A file that is not such an archive gives null, as an invalid bundle does.
	/// </summary>
	public sealed class AssetBundle : Object
	{
		Dictionary<string, byte[]> m_assets;

		public static AssetBundle LoadFromFile(string path)
		{
			try
			{
				using var zip = ZipFile.OpenRead(path);
				var assets = new Dictionary<string, byte[]>();
				foreach (var e in zip.Entries.Where(e => e.Name.Length > 0))
				{
					using var s = e.Open();
					var ms = new MemoryStream();
					s.CopyTo(ms);
					assets[e.FullName.ToLowerInvariant()] = ms.ToArray();
				}
				return new AssetBundle { name = Path.GetFileName(path), m_assets = assets };
			}
			catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var req = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			req.Finish();
			return req;
		}

		public string[] GetAllAssetNames() => m_assets.Keys.ToArray();

		/// <summary>Finds an asset by its full path or its file name (with or without extension), ignoring case.</summary>
		public T LoadAsset<T>(string name) where T : Object
		{
			var key = m_assets.Keys.FirstOrDefault(k => Match(k, name));
			if (key == null) return null;
			var data = m_assets[key];
			var stem = Path.GetFileNameWithoutExtension(key);
			Object asset = typeof(T) == typeof(Texture2D) ? LoadTexture(data) :
				typeof(T) == typeof(AudioClip) ? AudioClip.FromOgg(stem, data) :
				typeof(T) == typeof(VideoClip) ? VideoClip.Read(stem, new MemoryStream(data)) :
				typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object) ? new TextAsset(data) : null;
			if (asset != null) asset.name = stem;
			return asset as T;
		}
		static Texture2D LoadTexture(byte[] data) { var t = new Texture2D(2, 2); return t.LoadImage(data) ? t : null; }
		static bool Match(string key, string name)
		{
			name = name.ToLowerInvariant().Replace('\\', '/');
			return key == name || Path.GetFileName(key) == name || Path.GetFileNameWithoutExtension(key) == name;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			var req = new AssetBundleRequest { asset = LoadAsset<T>(name) };
			req.Finish();
			return req;
		}

		public void Unload(bool unloadAllLoadedObjects) { m_assets = new Dictionary<string, byte[]>(); m_destroyed = true; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	/// <summary>
	/// No Resources folder is built into this stand-in: materials, shaders and audio mixers (engine-side assets) load as blank
	/// assets named after the path, one instance per path; anything else (text assets, textures ...) is not found.
	/// </summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, path.StartsWith("Materials/Shader/") ? typeof(Shader) : path.StartsWith("Materials/") ? typeof(Material) : null);
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		static Object Load(string path, Type type)
		{
			if (type != typeof(Material) && type != typeof(Shader) && type != typeof(AudioMixer)) return null;
			if (s_loaded.TryGetValue(path, out var o) && !Object.IsDead(o) && type.IsInstanceOfType(o)) return o;
			var name = path.Substring(path.LastIndexOf('/') + 1);
			o = type == typeof(Material) ? new Material((Shader)null) : type == typeof(Shader) ? Shader.Find(name) : new AudioMixer();
			o.name = name;
			return s_loaded[path] = o;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var k in s_loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToArray()) s_loaded.Remove(k);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}
