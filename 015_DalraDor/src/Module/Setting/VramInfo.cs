/*
 * Loads screen-layout settings from an XML file in the CONFIG area into lists of plane, image and
 * emote placements plus named rectangles and positions. The constructor reads planes from pl00
 * upward until the first missing tag (at most 32), a fixed six entries for each of four image
 * banks, and emote entries until the first gap, then the vram areas and two named positions. If
 * the file text is null the object stays empty. Vram coordinates, plane sizes, areas and named
 * positions are multiplied by the configured screen magnification and truncated to integers, while
 * shifts and view positions are kept as written.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Config;
using DalraDor.File;


namespace DalraDor.Module.Setting
{
	public class VramInfo
	{
		public class Plane
		{
			public bool enable;
			public Vector3 vram;
			public Vector3 size;
			public bool disp;
			public Vector3 shift;
			public Vector3 posAnchor;
			public Vector3 posView;
			public Vector3 posAnchor3D;
			public Vector3 posView3D;
		}
		public class Image
		{
			public int attachPlane;
			public Vector3 shift;
			public Vector3 posAnchor;
			public Vector3 posView;
			public Vector3 posView3D;
		}
		public class Emote
		{
			public Vector3 posView;
		}

		/// <summary>
		/// A plane's position in this list equals the number in its tag, because reading stops at
		/// the first missing index.
		/// </summary>
		public List<Plane> listPlane = new List<Plane>();
		public List<Image> listImageBG = new List<Image>();
		public List<Image> listImageCG = new List<Image>();
		public List<Image> listImageEG = new List<Image>();
		public List<Image> listImageFG = new List<Image>();
		public List<Emote> listEmote = new List<Emote>();
		public List<Emote> listEmoteFace = new List<Emote>();

		/// <summary>
		/// Keys are the child tag names under vram, excluding all.
		/// </summary>
		public Dictionary<string, RectInt> vramArea = new Dictionary<string, RectInt>();
		public Dictionary<string, Vector2Int> vramPos = new Dictionary<string, Vector2Int>();

		public VramInfo(string configFile = "vram.xml")
		{
			var text = FileManager.Instance.ReadString("CONFIG", configFile);
			if (text == null) return;
			var reader = new XmlReader(text, "document");
			if (reader == null) return;

			//--------------------------------------------------------------------
			for( int i = 0; i < 32; i++ )
			{
				Plane plane = ReadPlaneSetting(reader, i);
				if( plane == null ) break;

				listPlane.Add( plane );
			}

			// Image banks are not stopped at a gap: a missing tag still adds an entry with zero
			// positions and attachPlane 0, so each bank list holds exactly six entries.
			for( int i = 0; i < 6; i++ )
			{
				Image info = ReadImageSetting(reader, "bg", i);
				listImageBG.Add( info );

				info = ReadImageSetting(reader, "cg", i);
				listImageCG.Add( info );

				info = ReadImageSetting(reader, "eg", i);
				listImageEG.Add(info);

				info = ReadImageSetting(reader, "fg", i);
				listImageFG.Add(info);

			}

			// Emote lists stop at the first missing index, holding up to eight regular and three
			// face entries.
			for( int i = 0; i < 8; i++ )
			{
				Emote emote = ReadEmoteSetting(reader, i);
				if( emote == null ) break;
				listEmote.Add( emote );
			}

			for (int i = 0; i < 3; i++)
			{
				Emote emote = ReadEmoteFaceSetting(reader, i);
				if (emote == null) break;
				listEmoteFace.Add(emote);
			}

			//--------------------------------------------------------------------
			ReadVramArea(reader);

			//--------------------------------------------------------------------
			Vector2Int pos;
			// Both keys are added once per construction; each position defaults to (0, 0) when its
			// tags are absent.
			pos = ReadVramPosition(reader, "place");
			vramPos.Add("place", pos);
			pos = ReadVramPosition(reader, "jump");
			vramPos.Add("jump", pos);

		}

		private Plane ReadPlaneSetting(XmlReader reader, int index)
		{
			Plane plane = null;
			// Magnification applies only to vram and size; at 1.5, x=101 becomes 151.5 and is
			// truncated to 151, while shift and view positions stay unscaled.
			float scale = ConfigData.Instance.SystemSetting.ScreenMag;

			List<string> path = new List<string>();
			path.Add("plane");
			path.Add("pl" + index.ToString("00"));
			if( reader.IsExistTag(path) )
			{
				plane = new Plane();
				// Every plane that is returned has enable true; disp is false unless its tag says
				// otherwise.
				plane.enable = false;
				plane.vram.Set(0, 0, 0);
				plane.size.Set(0, 0, 0);
				plane.shift.Set(0, 0, 0);
				plane.posAnchor.Set(0, 0, 0);
				plane.posView.Set(0, 0, 0);

				plane.disp = false;
				plane.enable = true;
				// The default passed to ReadInt is the zeroed field, so a missing child tag yields
				// 0 before scaling.
				plane.vram.x = (int)(ReadInt(reader, ref path, "x", (int)plane.vram.x) * scale);
				plane.vram.y = (int)(ReadInt(reader, ref path, "y", (int)plane.vram.y) * scale);
				plane.size.x = (int)(ReadInt(reader, ref path, "width", (int)plane.size.x) * scale);
				plane.size.y = (int)(ReadInt(reader, ref path, "height", (int)plane.size.y) * scale);
				plane.shift.x = ReadInt(reader, ref path, "shift_x", (int)plane.shift.x);
				plane.shift.y = ReadInt(reader, ref path, "shift_y", (int)plane.shift.y);
				plane.disp = ReadBool(reader, ref path, "disp", plane.disp);

				path.Add("base");
				plane.posAnchor.x = ReadInt(reader, ref path, "x", (int)plane.posAnchor.x);
				plane.posAnchor.y = ReadInt(reader, ref path, "y", (int)plane.posAnchor.y);
				path.RemoveAt(path.Count - 1);

				path.Add("pos");
				plane.posView.x = ReadInt(reader, ref path, "x", (int)plane.posView.x);
				plane.posView.y = ReadInt(reader, ref path, "y", (int)plane.posView.y);
				path.RemoveAt(path.Count - 1);

				path.Add("base3d");
				plane.posAnchor3D.x = ReadInt(reader, ref path, "x", (int)plane.posAnchor3D.x);
				plane.posAnchor3D.y = ReadInt(reader, ref path, "y", (int)plane.posAnchor3D.y);
				plane.posAnchor3D.z = ReadInt(reader, ref path, "z", (int)plane.posAnchor3D.z);
				path.RemoveAt(path.Count - 1);

				// The 3D view position falls back to the 2D view position for x and y, so a plane
				// with only pos gets the same x and y here; z defaults to 0.
				path.Add("pos3d");
				plane.posView3D.x = ReadInt(reader, ref path, "x", (int)plane.posView.x);
				plane.posView3D.y = ReadInt(reader, ref path, "y", (int)plane.posView.y);
				plane.posView3D.z = ReadInt(reader, ref path, "z", 0);
			}

			return plane;
		}
		private Image ReadImageSetting(XmlReader reader, string bank, int index)
		{
			// Unlike the plane and emote readers, this never returns null.
			Image info = new Image();
			info.shift.Set(0, 0, 0);
			info.posAnchor.Set(0, 0, 0);
			info.posView.Set(0, 0, 0);
			info.posView3D.Set(0, 0, 0);

			List<string> path = new List<string>();
			path.Add( "image" );
			path.Add( bank + index.ToString("00") );
			if( reader.IsExistTag(path) )
			{
				info.attachPlane = ReadInt(reader, ref path, "pl", info.attachPlane);
				info.shift.x = ReadInt(reader, ref path, "shift_x", (int)info.shift.x);
				info.shift.y = ReadInt(reader, ref path, "shift_y", (int)info.shift.y);

				path.Add("base");
				info.posAnchor.x = ReadInt(reader, ref path, "x", (int)info.posAnchor.x);
				info.posAnchor.y = ReadInt(reader, ref path, "y", (int)info.posAnchor.y);
				path.RemoveAt(path.Count - 1);

				path.Add("pos");
				info.posView.x = ReadInt(reader, ref path, "x", (int)info.posView.x);
				info.posView.y = ReadInt(reader, ref path, "y", (int)info.posView.y);
				path.RemoveAt(path.Count - 1);

				path.Add("pos3d");
				// As with planes, pos3d x and y fall back to the 2D view position when absent.
				info.posView3D.x = ReadInt(reader, ref path, "x", (int)info.posView.x);
				info.posView3D.y = ReadInt(reader, ref path, "y", (int)info.posView.y);
				info.posView3D.z = ReadInt(reader, ref path, "z", 0);
			}

			return info;
		}

		private Emote ReadEmoteSetting(XmlReader reader, int index)
		{
			Emote emote = null;

			List<string> path = new List<string>();
			path.Add( "mpl" );
			path.Add( "mpl" + index.ToString("00") );
			// Entries live under mpl/mplNN, and only pos is read for each.
			if( reader.IsExistTag(path) )
			{
				emote = new Emote();
				emote.posView.Set(0, 0, 0);

				path.Add("pos");
				emote.posView.x = ReadInt(reader, ref path, "x", (int)emote.posView.x);
				emote.posView.y = ReadInt(reader, ref path, "y", (int)emote.posView.y);
				emote.posView.z = ReadInt(reader, ref path, "z", 0);
			}

			return emote;
		}

		private Emote ReadEmoteFaceSetting(XmlReader reader, int index)
		{
			Emote emote = null;

			List<string> path = new List<string>();
			path.Add("fmpl");
			path.Add("fmpl" + index.ToString("00"));
			if (reader.IsExistTag(path))
			{
				emote = new Emote();
				emote.posView.Set(0, 0, 0);

				path.Add("pos");
				emote.posView.x = ReadInt(reader, ref path, "x", (int)emote.posView.x);
				emote.posView.y = ReadInt(reader, ref path, "y", (int)emote.posView.y);
				emote.posView.z = ReadInt(reader, ref path, "z", 0);
			}

			return emote;
		}

		/*
		 *	XmlReader共通処理
		 */
		private int ReadInt(XmlReader reader, ref List<string> path, string tag, int def)
		{
			path.Add(tag);
			int value = reader.GetInt(path, def);
			path.RemoveAt(path.Count - 1);
			return value;
		}
		private bool ReadBool(XmlReader reader, ref List<string> path, string tag, bool def)
		{
			path.Add(tag);
			bool value = reader.GetBool(path, def);
			path.RemoveAt(path.Count - 1);
			return value;
		}
		/*
		 *	XmlReader vram用共通処理
		 */
		private void ReadVramArea(XmlReader reader)
		{
			float scale = ConfigData.Instance.SystemSetting.ScreenMag;
			List<string> path = new List<string>();
			path.Add( "vram" );

			var parent = reader.GetChildTag("vram");
			foreach( var name in parent )
			{
				// The all child is skipped; every other child's x, y, width and height are scaled
				// like plane sizes, and missing values give 0. A repeated child name would make
				// Dictionary.Add throw.
				if( name == "all" ) continue;

				path.Add( name );
				RectInt rect = new RectInt();
				rect.x = (int)(ReadInt(reader, ref path, "x", 0) * scale);
				rect.y = (int)(ReadInt(reader, ref path, "y", 0) * scale);
				rect.width  = (int)(ReadInt(reader, ref path, "width",  0) * scale);
				rect.height = (int)(ReadInt(reader, ref path, "height", 0) * scale);
				path.RemoveAt( path.Count - 1 );
				vramArea.Add(name, rect );
			}
		}
		/// <summary>
		/// Reads x and y directly under the given top-level tag, scaled and truncated.
		/// </summary>
		private Vector2Int ReadVramPosition(XmlReader reader, string tag)
		{
			float scale = ConfigData.Instance.SystemSetting.ScreenMag;
			List<string> path = new List<string>();
			path.Add(tag);
			Vector2Int pos = new Vector2Int();
			pos.x = (int)(ReadInt(reader, ref path, "x", 0) * scale);
			pos.y = (int)(ReadInt(reader, ref path, "y", 0) * scale);
			return pos;
		}
	}
}
