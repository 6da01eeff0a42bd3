/*
 * Builds a mesh on its own GameObject from arrays handed in by callers and draws it with one
 * material per submesh. SetMaterials clears the mesh, so it comes first, followed by vertices,
 * UVs, triangles and colors. Setting vertices flags the mesh, and the next Update assigns it to
 * the filter and recalculates bounds and normals. The materials passed in are destroyed when they
 * are replaced or when the component is destroyed.
 */
using System.Linq;
using UnityEngine;

namespace DalraDor
{
	public class CsMeshRenderer : MonoBehaviour
	{
		public MeshRenderer MeshRenderer { get; protected set; } = null;
		protected MeshFilter MeshFilter = null;
		protected Mesh Mesh = null;
		protected int MaterialCount = 0;

		protected bool IsUpdate = false;
		protected Material[] materials = null;

		//----- -----

		protected virtual void Awake()
		{
			MeshFilter = this.gameObject.AddComponent<MeshFilter>();
			MeshRenderer = this.gameObject.AddComponent<MeshRenderer>();
			Mesh = new Mesh();
		}
		protected virtual void Start()
		{
		}
		protected virtual void Update()
		{
			if (IsUpdate)
			{
				PrepareRender();
				IsUpdate = false;
			}
		}
		protected virtual void OnDestroy()
		{
			ReleaseMaterials();
		}

		//----- -----

		private void PrepareRender()
		{
			MeshFilter.mesh = Mesh;
			Mesh.RecalculateBounds();
			Mesh.RecalculateNormals();
		}

		//----- -----

		public void SetMaterials(Material[] materials)
		{
			ReleaseMaterials();
			MaterialCount = materials.Length;

			MeshRenderer.materials = materials;
			if (Mesh == null)
			{
				Mesh = new Mesh();
			}
			else
			{
				Mesh.Clear();
			}
			Mesh.subMeshCount = this.MaterialCount;
			this.materials = materials;
		}

		public void SetVertices(Vector3[] vertices)
		{
			Mesh.vertices = vertices;
			IsUpdate = true;
		}

		public void SetUVs(Vector2[] uvs)
		{
			Mesh.uv = uvs;
		}

		public bool SetTriangles(int[] triangles, int subMesh = 0)
		{
			if (subMesh < 0)
			{
				return false;
			}
			// Submesh 0 is always accepted; any other index must be below the material count, so
			// with 2 materials, 1 passes and 2 fails.
			if (0 < subMesh && this.MaterialCount <= subMesh)
			{
				return false;
			}

			Mesh.SetTriangles(triangles, subMesh);
			return true;
		}

		public void SetColors(System.Collections.Generic.List<Color32> colors)
		{
			Mesh.SetColors(colors);
		}

		public virtual void SetColor(Color32 color)
		{
			var colors = new System.Collections.Generic.List<Color32>();
			// Makes one color per current vertex, so this must be called after SetVertices; with
			// no vertices the list is empty.
			colors.AddRange(Enumerable.Range(0, Mesh.vertexCount).Select(_ => color));
			SetColors(colors);
		}

		//----- -----

		private void ReleaseMaterials()
		{
			MaterialCount = 0;

			if (materials != null)
			{
				foreach (var m in materials)
				{
					Destroy(m);
				}
				materials = null;
			}
		}
	}
}
