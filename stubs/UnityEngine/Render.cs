// Plain stand-in for the Unity engine API (which cannot run here): shaders, materials, meshes and renderers as state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		/// <summary>Every shader name resolves to one shader object per name (no shader code exists here).</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			// Any non-null name yields a shader here. Unity returns null for a name that matches
			// no shader.
			if (!s_shaders.TryGetValue(name, out var s) || IsDead(s)) s_shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	/// <summary>A material keeps its shader and the properties set on it.</summary>
	public class Material : Object
	{
		Dictionary<string, object> m_props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; m_props = new Dictionary<string, object>(source.m_props); renderQueue = source.renderQueue; }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public void SetColor(string name, Color value) => m_props[name] = value;
		public void SetFloat(string name, float value) => m_props[name] = value;
		public void SetInt(string name, int value) => m_props[name] = (float)value;
		public void SetVector(string name, Vector4 value) => m_props[name] = value;
		public void SetTexture(string name, Texture value) => m_props[name] = value;
		public Color GetColor(string name) => m_props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
		public float GetFloat(string name) => m_props.TryGetValue(name, out var v) && v is float f ? f : 0f;
		public int GetInt(string name) => (int)GetFloat(name);
		public Texture GetTexture(string name) => m_props.TryGetValue(name, out var v) ? v as Texture : null;
		internal override Object Clone()
		{
			var m = (Material)base.Clone();
			m.m_props = new Dictionary<string, object>(m_props);
			return m;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
		public void Clear() => m_props.Clear();
		public void SetColor(string name, Color value) => m_props[name] = value;
		public Color GetColor(string name) => m_props.TryGetValue(name, out var v) ? (Color)v : Color.clear;
	}

	public class Renderer : Component
	{
		Material[] m_materials = Array.Empty<Material>();
		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
		/// <summary>As in Unity, reading material gives the first material (an instance this renderer owns).</summary>
		public Material material { get => m_materials.Length > 0 ? m_materials[0] : null; set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; } }
		public Material[] materials { get => (Material[])m_materials.Clone(); set => m_materials = value == null ? Array.Empty<Material>() : (Material[])value.Clone(); }
		/// <summary>World-space bounds of the mesh (mesh renderers) or sprite (sprite renderers).</summary>
		public Bounds bounds
		{
			get
			{
				var local = this is SpriteRenderer sr ? sr.sprite?.bounds ?? default : GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
				var m = transform.localToWorldMatrix;
				Vector3 a = local.min, b = local.max, lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
				for (int i = 0; i < 8; i++)
				{
					var p = m.MultiplyPoint(new Vector3((i & 1) == 0 ? a.x : b.x, (i & 2) == 0 ? a.y : b.y, (i & 4) == 0 ? a.z : b.z));
					lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
					hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
				}
				var r = new Bounds(); r.SetMinMax(lo, hi); return r;
			}
		}
	}
	public sealed class MeshRenderer : Renderer { }
}

namespace UnityEngine
{
	using System.Linq;

	/// <summary>Vertex, UV, colour and per-submesh index data, with bounds and normals computed from it.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = Array.Empty<Vector3>();
		Vector2[] m_uv = Array.Empty<Vector2>();
		Color[] m_colors = Array.Empty<Color>();
		List<int[]> m_sub = new List<int[]> { Array.Empty<int>() };
		public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
		public Bounds bounds { get; set; }

		public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])value.Clone(); }
		public Color[] colors { get => (Color[])m_colors.Clone(); set => m_colors = (Color[])value.Clone(); }
		public int[] triangles { get => m_sub.SelectMany(s => s).ToArray(); set { m_sub = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); } }
		public int vertexCount => m_vertices.Length;
		public int subMeshCount
		{
			get => m_sub.Count;
			set { while (m_sub.Count < value) m_sub.Add(Array.Empty<int>()); if (value < m_sub.Count) m_sub.RemoveRange(value, m_sub.Count - value); }
		}

		public void Clear() { m_vertices = Array.Empty<Vector3>(); m_uv = Array.Empty<Vector2>(); m_colors = Array.Empty<Color>(); normals = Array.Empty<Vector3>(); m_sub = new List<int[]> { Array.Empty<int>() }; }
		public void SetVertices(List<Vector3> inVertices) => m_vertices = inVertices.ToArray();
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_vertices); }
		/// <summary>
		/// Only channel 0 is kept and other channels are dropped here. Unity stores several UV
		/// channels.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_uv = uvs.ToArray(); }
		public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (channel == 0) uvs.AddRange(m_uv); }
		public void SetColors(List<Color> inColors) => m_colors = inColors.ToArray();
		public void SetColors(List<Color32> inColors) => m_colors = inColors.Select(c => (Color)c).ToArray();
		public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_sub.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			// Indices are not checked against the vertex count here. Unity rejects triangles that
			// point past the last vertex.
			m_sub[submesh] = (int[])triangles.Clone();
			RecalculateBounds();
		}
		public int[] GetTriangles(int submesh) => (int[])m_sub[submesh].Clone();
		internal IEnumerable<int> AllIndices => m_sub.SelectMany(s => s);

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { bounds = default; return; }
			Vector3 lo = m_vertices[0], hi = lo;
			foreach (var v in m_vertices)
			{
				lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
				hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
			}
			var b = new Bounds(); b.SetMinMax(lo, hi); bounds = b;
		}

		public void RecalculateNormals()
		{
			var n = new Vector3[m_vertices.Length];
			foreach (var s in m_sub)
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					var f = Vector3.Cross(m_vertices[s[i + 1]] - m_vertices[s[i]], m_vertices[s[i + 2]] - m_vertices[s[i]]);
					n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
				}
			normals = n.Select(v => v.normalized).ToArray();
		}

		internal override Object Clone()
		{
			var m = (Mesh)base.Clone();
			m.m_sub = m_sub.Select(s => (int[])s.Clone()).ToList();
			return m;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_owned;
		/// <summary>As in Unity, reading mesh gives this filter its own copy of a shared mesh, or a new one when it has none.</summary>
		public Mesh mesh
		{
			get { if (m_mesh == null || !m_owned) { m_mesh = m_mesh == null ? new Mesh() : Instantiate(m_mesh); m_owned = true; } return m_mesh; }
			set { m_mesh = value; m_owned = true; }
		}
		public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_owned = false; } }
	}

	public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0);
		/// <summary>pivot is relative to the rect (0..1) as in Unity; the sprite keeps it in pixels.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
		{
			if (texture is null) throw new ArgumentNullException(nameof(texture));
			return new Sprite { name = texture.name, texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public SpriteMaskInteraction maskInteraction { get; set; }
	}

	public sealed class SpriteMask : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	public struct Ray
	{
		Vector3 m_direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_direction = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get => m_direction; set => m_direction = value.normalized; }
		public Vector3 GetPoint(float distance) => origin + m_direction * distance;
	}

	/// <summary>
	/// A camera holds its settings. Rendering draws nothing: it clears the target texture to the background colour (when
	/// the clear flags say so) and sends OnPostRender to the scripts on the camera's object, each frame for enabled cameras.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		static Camera() { PlayerLoop.Render += RenderAll; }
		float? m_aspect;

		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
		public bool allowHDR { get; set; } = true;
		public bool allowMSAA { get; set; } = true;
		public bool useOcclusionCulling { get; set; } = true;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture { get; set; }
		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}
		public float aspect
		{
			get { if (m_aspect.HasValue) return m_aspect.Value; var p = pixelRect; return p.height > 0 ? p.width / p.height : 1f; }
			set => m_aspect = value;
		}
		public void ResetAspect() => m_aspect = null;

		public void CopyFrom(Camera other)
		{
			allowHDR = other.allowHDR; allowMSAA = other.allowMSAA; useOcclusionCulling = other.useOcclusionCulling;
			backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; cullingMask = other.cullingMask; depth = other.depth;
			depthTextureMode = other.depthTextureMode; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; fieldOfView = other.fieldOfView;
			orthographic = other.orthographic; orthographicSize = other.orthographicSize; rect = other.rect; targetTexture = other.targetTexture; m_aspect = other.m_aspect;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation; transform.localScale = other.transform.localScale;
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			var p = pixelRect;
			float nx = (pos.x - p.x) / p.width * 2f - 1f, ny = (pos.y - p.y) / p.height * 2f - 1f;
			var rot = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + rot * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane), rot * Vector3.forward);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			var dir = rot * new Vector3(nx * t * aspect, ny * t, 1f);
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}

		public void Render()
		{
			// Skybox clears with backgroundColor here. Unity draws the skybox instead.
			if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox)) targetTexture.Fill(backgroundColor);
			PlayerLoop.SendToObject(gameObject, "OnPostRender");
		}

		static void RenderAll()
		{
			foreach (var c in FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth)) c.Render();
		}
	}

	public static class Graphics
	{
		/// <summary>Queues a mesh for drawing in Unity; nothing is drawn here.</summary>
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
	}

	public static class GL
	{
		/// <summary>Clears the active render texture to the colour (depth has no buffer here).</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			if (clearColor) RenderTexture.active?.Fill(backgroundColor);
		}
	}

	public struct LayerMask
	{
		static readonly string[] s_builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		/// <summary>
		/// Only built-in layer names are known here, so a layer the project defines gives -1, as an
		/// unknown name does in Unity.
		/// </summary>
		public static int NameToLayer(string layerName) => Array.IndexOf(s_builtin, layerName);
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public override string ToString() => $"{width} x {height}";
	}

	/// <summary>The window: its size changes through SetResolution; the host may set the display's resolution.</summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };
		/// <summary>
		/// The new size shows at once here. In Unity the switch takes effect when the current frame
		/// ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static Texture2D texture { get; private set; }
		public static Vector2 hotspot { get; private set; }
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; }
	}

	public static class GUIUtility
	{
		/// <summary>
		/// This is kept in memory only. Unity reads and writes the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
	public sealed class SortingGroup : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}

namespace UnityEngine.Scripting
{
	public static class GarbageCollector
	{
		public enum Mode { Disabled = 0, Enabled = 1, Manual = 2 }
	}
}
