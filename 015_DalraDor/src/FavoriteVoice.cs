/*
 * Manages favorite voice entries, each holding a message text, PCM file names and encoded
 * thumbnail bytes, stored one per number as protobuf data in the save folder. GetInfo loads an
 * entry on first access, and it stays cached by number until Close or CloseAll removes it. Regist
 * replaces the cached entry and writes it to disk. GetThumbnail decodes its texture once, and the
 * texture is destroyed when the entry is released.
 */
using System;
using DalraDor.Save;
using ProtoBuf;

namespace DalraDor
{
	public class FavoriteVoice : SingletonClass<FavoriteVoice>
	{
		[ProtoContract]
		class FavoriteVoiceInfo
		{
			/// <summary>
			/// Has no ProtoMember, so the decoded texture is never serialized and exists only while
			/// the entry is cached.
			/// </summary>
			public UnityEngine.Texture2D expandThumbnail { get; set; }
			[ProtoMember(1)] public string MessageText;
			[ProtoMember(2)] public string[] PcmFiles;
			[ProtoMember(3)] public byte[] ThumbnailData;
		}

		private System.Collections.Generic.Dictionary<int, FavoriteVoiceInfo> OpenedFavoriteVoiceTable
			= new System.Collections.Generic.Dictionary<int, FavoriteVoiceInfo>();

		/// <summary>
		/// Returns true at once for a cached number; a failed load caches nothing, so a later call
		/// reads the file again.
		/// </summary>
		public bool Open(int no)
		{
			if(OpenedFavoriteVoiceTable.ContainsKey(no)){
				return true;
			}
			var path = GetFavoriteVoiceFilePath(no);
			var info = Open(path);
			if(info == null)
			{
				return false;
			}
			OpenedFavoriteVoiceTable.Add(no, info);
			return true;
		}

		FavoriteVoiceInfo Open(string path)
		{
			// Any exception while reading or deserializing becomes a null result.
			try
			{
				using (var io = SaveIO.Create(path, SaveIO.AccessMode.Read))
				{
					var data = io.ReadBytes(path, true);
					if(data == null)
					{
						return null;
					}
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
					{
						return Serializer.Deserialize<FavoriteVoiceInfo>(ms);
					}
				}
			}
			catch
			{
				return null;
			}
		}

		public void Close(int no)
		{
			// The texture is destroyed before the entry is removed, because afterwards it could no
			// longer be reached.
			ReleaseThumbnail(no);
			if(OpenedFavoriteVoiceTable.ContainsKey(no)){
				OpenedFavoriteVoiceTable.Remove(no);
			}
		}

		public void CloseAll()
		{
			foreach(var it in OpenedFavoriteVoiceTable)
			{
				ReleaseThumbnail(it.Key);
			}
			OpenedFavoriteVoiceTable.Clear();
		}

		void ReleaseThumbnail(int no)
		{
			if (OpenedFavoriteVoiceTable.ContainsKey(no))
			{
				var info = OpenedFavoriteVoiceTable[no];
				if(info != null && info.expandThumbnail != null)
				{
					UnityEngine.Object.Destroy(info.expandThumbnail);
					info.expandThumbnail = null;
				}
			}
		}

		FavoriteVoiceInfo GetInfo(int no)
		{
			Open(no);
			if (OpenedFavoriteVoiceTable.ContainsKey(no))
			{
				return OpenedFavoriteVoiceTable[no];
			}
			return null;
		}

		public string GetMessageText(int no)
		{
			var info = GetInfo(no);
			if (info == null)
			{
				return null;
			}
			return info.MessageText;
		}

		public string[] GetVoices(int no)
		{
			var info = GetInfo(no);
			if (info == null)
			{
				return null;
			}
			return info.PcmFiles;
		}

		public CsGraphicMeshContainer GetThumbnail(int no, int width, int height)
		{
			var info = GetInfo(no);
			if (info == null)
			{
				return null;
			}
			if(info.ThumbnailData == null)
			{
				return null;
			}
			var tex = info.expandThumbnail;
			// The bytes are decoded only when no texture is cached; later calls reuse it until the
			// entry is released.
			if (tex == null)
			{
				tex = new UnityEngine.Texture2D(1, 1);
				if (!UnityEngine.ImageConversion.LoadImage(tex, info.ThumbnailData, true))
				{
					return null;
				}
			}
			var config = SingletonClass<global::DalraDor.Config.ConfigData>.Instance;
			var w = (float) config.SaveInfo.ThumbnailWidth;
			var h = (float) config.SaveInfo.ThumbnailHeight;
			var rect = new UnityEngine.Rect(0, 0, w, h);
			var obj = new CsGraphicMeshContainer();
			obj.CreateFromTexture(tex, rect);

			// A zero width or height keeps the configured thumbnail size; otherwise the mesh is
			// scaled, so a width of 320 against a configured 160 gives 2.
			if (width != 0 && height != 0)
			{
				var scl_x = width / w;
				var scl_y = height / h;
				obj.SetStatusScale(new UnityEngine.Vector3(scl_x, scl_y, 1.0f));
			}
			info.expandThumbnail = tex;
			return obj;
		}

		public void Regist(int no, string messageText, string[] voices, byte[] thumbnail)
		{
			// Closing first destroys any old texture and frees the key, so the Add below never
			// meets a duplicate.
			Close(no);
			var info = new FavoriteVoiceInfo();
			info.MessageText = messageText;
			info.PcmFiles = voices;
			info.ThumbnailData = thumbnail;
			OpenedFavoriteVoiceTable.Add(no, info);

			Save(no, info);
		}

		private string GetFavoriteVoiceFilePath(int no)
		{
			var config = SingletonClass<global::DalraDor.Config.ConfigData>.Instance;
			var base_path = config.SaveFolder + "/";
			// Number 7 gives favoritevoice0007.dat in the configured save folder.
			var path = string.Format("{0}favoritevoice{1:D4}.dat", base_path, no);
			return path;
		}

		bool Save(int no, FavoriteVoiceInfo info)
		{
			var path = GetFavoriteVoiceFilePath(no);
			using (var io = SaveIO.Create(path, SaveIO.AccessMode.Write))
			{
				using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
				{
					Serializer.Serialize(ms, info);
					if (io.WriteBytes(path, ms.ToArray(), true) == false)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
