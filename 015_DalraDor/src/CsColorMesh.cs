/*
 * Builds a one-colour quad mesh from two corner points. SetSquare fills the vertex, colour and
 * index lists and raises IsUpdate. Update then passes the lists to the mesh setters before the
 * base update.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalraDor
{
    public class CsColorMesh : CsMeshRenderer
    {
        Material material = null;

		protected override void Awake()
		{
			base.Awake();

            Initialize();
		}

		protected override void Update()
		{
			if (IsUpdate)
			{
				UpdateMesh();
			}

			base.Update();
		}

        /// <summary>
        /// 初期化
        /// </summary>
        void Initialize()
        {
            // Instantiate gives this object its own copy of the loaded material, so changes to it
            // do not reach the shared asset.
            var material = Object.Instantiate( Resources.Load("Materials/PlaneMaterial") as Material);
            this.SetMaterials( new Material[]{material} );
        }

        /// <summary>
        /// データをクリアする
        /// </summary>
        void Clear()
        {
            VertexList.Clear();
            ColorList.Clear();
            Triangles.Clear();
        }

        /// <summary>
        /// メッシュの更新
        /// </summary>
        void UpdateMesh()
        {
			this.SetVertices(VertexList.ToArray());
            this.SetColors(ColorList);
            this.SetTriangles(Triangles.ToArray(), 0);
        }

        public List<Vector3> VertexList { get; protected set; } = new List<Vector3>();
        public List<Color32> ColorList { get; protected set; } = new List<Color32>();
        List<int> Triangles = new List<int>();

        void SetColorList(Color32 color)
        {
            // Adds one colour entry for each vertex present now, so it must run after the vertices
            // are added.
            ColorList.AddRange(System.Linq.Enumerable.Range(0, VertexList.Count).Select(_ => color));
        }

		public void SetSquare(Vector3 p0, Vector3 p1, Color32 color)
		{
			Clear();
			Vector3 pos0, pos1, pos2, pos3;
			pos0 = p0;
			pos2 = p1;
			// The two other corners take the average z. For p0 (0,0,0) and p1 (10,5,4), pos1 is
			// (10,0,2) and pos3 is (0,5,2).
			float middleZ = (p0.z + p1.z) / 2.0f;
			pos1.x = p1.x;
			pos1.y = p0.y;
			pos1.z = middleZ;
			pos3.x = p0.x;
			pos3.y = p1.y;
			pos3.z = middleZ;

			VertexList.Add(pos0);
			VertexList.Add(pos1);
			VertexList.Add(pos2);
			VertexList.Add(pos3);

            // Two triangles, 0-1-2 and 0-2-3, share the diagonal from p0 to p1.
            Triangles = new List<int> {0,1,2, 0,2,3};
            SetColorList(color);

            IsUpdate = true;
		}

    }
}
