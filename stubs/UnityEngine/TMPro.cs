// Plain stand-in for the Unity engine API (which cannot run here): TextMeshPro font data, the text mesh component and UnityEngine.TextCore glyph metrics.
using System.Collections.Generic;
using UnityEngine.TextCore;

namespace UnityEngine.TextCore
{
	public struct FaceInfo
	{
		public string familyName { get; set; }
		public float pointSize { get; set; }
		public float lineHeight { get; set; }
	}

	public struct GlyphMetrics
	{
		public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
		{
			this.width = width; this.height = height; horizontalBearingX = bearingX; horizontalBearingY = bearingY; horizontalAdvance = advance;
		}
		public float width { get; set; }
		public float height { get; set; }
		public float horizontalBearingX { get; set; }
		public float horizontalBearingY { get; set; }
		public float horizontalAdvance { get; set; }
	}

	public class Glyph
	{
		public uint index { get; set; }
		public GlyphMetrics metrics { get; set; }
	}
}

namespace TMPro
{
	public abstract class TMP_Asset : UnityEngine.Object
	{
		public FaceInfo faceInfo { get; set; }
	}

	public class TMP_TextElement
	{
		public uint unicode { get; set; }
		public Glyph glyph { get; set; }
	}

	public class TMP_Character : TMP_TextElement
	{
		public TMP_Character() { }
		public TMP_Character(uint unicode, Glyph glyph) { this.unicode = unicode; this.glyph = glyph; }
	}

	/// <summary>A text mesh in the scene: its text, font, size and colours (nothing is drawn).</summary>
	public class TextMeshPro : UnityEngine.MonoBehaviour
	{
		public string text { get; set; }
		public TMP_FontAsset font { get; set; }
		public float fontSize { get; set; }
		public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
		public UnityEngine.Color32 outlineColor { get; set; }
	}

	/// <summary>A font's face data and its characters by code point (filled by whoever builds the font).</summary>
	public class TMP_FontAsset : TMP_Asset
	{
		public Dictionary<uint, TMP_Character> characterLookupTable { get; } = new Dictionary<uint, TMP_Character>();
	}
}
