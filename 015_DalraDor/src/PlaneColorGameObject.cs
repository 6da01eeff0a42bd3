/*
 * Draws a solid, tinted rectangle for a CsColorPlane by building a quad mesh and material through
 * the CsMeshRenderer base. A size change only sets a flag, and Update rebuilds the mesh on the
 * next frame. Each rebuild destroys the old materials, creates a fresh white-textured one, and
 * applies the colour and the requested blend mode again. Blend requests are stored in the same way
 * and applied in LateUpdate when they differ from the mode last applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
    public class PlaneColorGameObject : CsMeshRenderer
    {
        CsColorPlane OwnerPlane;
        List<Vector3> Vertices = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();

        /// <summary>
        /// Holds the material copies this object made; ReleaseMaterials destroys each of them
        /// before a rebuild and on Dispose.
        /// </summary>
        public List<Material> Materials = new List<Material>();
        bool isUpdateMesh;
        /// <summary>
        /// The current tint is kept so that SetAlpha can change only the alpha and every rebuild
        /// can apply it again.
        /// </summary>
        private Color32 Color = new Color32((byte)255, (byte)255, (byte)255, (byte)255);

        /// <summary>この平面のサイズ</summary>
        Vector2Int plSize = new Vector2Int(1280, 720);

        //ブレンドモード
        CsPlaneBase.BlendMode blendMode;
        /// <summary>
        /// The requested mode, while blendMode holds the mode last written to the materials;
        /// LateUpdate compares the two.
        /// </summary>
        CsPlaneBase.BlendMode changeBlendMode;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            // The flag is cleared after the rebuild, so several SetSize calls in one frame cause
            // only one rebuild.
            if (isUpdateMesh)
            {
                UpdateMesh();
                isUpdateMesh = false;
            }
            base.Update();
        }

        void LateUpdate()
        {
            if (changeBlendMode != blendMode)
            {
                ChangeBlendMode(changeBlendMode);
            }
        }

        public void Initialize(CsColorPlane plane)
        {
            OwnerPlane = plane;
            SetHierarchy();
        }

        /// <summary>エディター用の名前</summary>
        public void SetName()
        {
            name = "PlaneColor : " + OwnerPlane.KeyName;
        }

        /// <summary>エディター用オブジェクトの階層</summary>
        public void SetHierarchy()
        {
            // Parents the object under the owner's base plane object rather than under the layer,
            // keeping its local transform values.
            GameObject go = OwnerPlane.PlaneBaseGameObject.gameObject;
            gameObject.transform.SetParent(go.transform, false);
        }

        public void Dispose()
        {
            // The GameObject itself stays in place; only drawing is switched off and the material
            // copies are freed.
            MeshRenderer.enabled = false;
            ReleaseMaterials();
        }

        void ReleaseMaterials()
        {
            if (Materials != null)
            {
                //マテリアル破棄
                foreach (var mate in Materials)
                {
                    if (mate != null) Destroy(mate);
                }
                Materials.Clear();
            }
        }

        /// <summary>直ちにメッシュを生成する</summary>
        public void UpdateNow()
        {
            // The flag is left set, so Update rebuilds the mesh once more on the next frame.
            UpdateMesh();
            isUpdateMesh = true;
        }

        void UpdateMesh()
        {
            // The old copies are released first, so each rebuild leaves exactly one new material.
            ReleaseMaterials();

            if (Materials == null)
            {
                Materials = new List<Material>();
            }

            UVs = new List<Vector2>();
            Vertices = new List<Vector3>();

            //マテリアル追加
            var mate = Instantiate(Resources.Load("Materials/PlaneMaterial") as Material);
            mate.mainTexture = Texture2D.whiteTexture;
            Materials.Add(mate);

            // Coordinates start at the top left and go downward as negative y, so a 1280x720 plane
            // spans x 0..1280 and y 0..-720 from the object's origin.
            float left = 0;
            float top = 0;
            float right = left + plSize.x;
            float bottom = top + plSize.y;

            float leftUV = 0;
            float topUV = 0;
            float rightUV = 1;
            float bottomUV = 1;

            //Vertices
            Vector3 leftTopVector3 = new Vector3(left, -top, 0);
            Vector3 leftBottomVector3 = new Vector3(left, -bottom, 0);
            Vector3 rightTopVector3 = new Vector3(right, -top, 0);
            Vector3 rightBottomVector3 = new Vector3(right, -bottom, 0);
            //UV
            Vector2 leftTopVector2 = new Vector2(leftUV, 1 - bottomUV);
            Vector2 leftBottomVector2 = new Vector2(leftUV, 1 - topUV);
            Vector2 rightTopVector2 = new Vector2(rightUV, 1 - bottomUV);
            Vector2 rightBottomVector2 = new Vector2(rightUV, 1 - topUV);

            //左下、左上、右上、右下
            Vertices.Add(leftBottomVector3);
            Vertices.Add(leftTopVector3);
            Vertices.Add(rightTopVector3);
            Vertices.Add(rightBottomVector3);

            UVs.Add(leftBottomVector2);
            UVs.Add(leftTopVector2);
            UVs.Add(rightTopVector2);
            UVs.Add(rightBottomVector2);

            SetMaterials(Materials.ToArray());
            SetVertices(Vertices.ToArray());
            SetUVs(UVs.ToArray());
            SetColor(Color);

            //ポリゴンの設定
            int[] triangles = new int[6];
            // Indices 0,1,2 and 2,3,0 form the triangles bottom left–top left–top right and top
            // right–bottom right–bottom left, which split the quad along that diagonal.
            triangles[0] = triangles[5] = 0;
            triangles[2] = triangles[3] = 2;
            triangles[1] = 1;
            triangles[4] = 3;
            SetTriangles(triangles, 0);

            //ブレンドモードを再設定
            ChangeBlendMode(changeBlendMode);
        }

        public void SetSize(Vector2Int size)
        {
            plSize = size;
            isUpdateMesh = true;
        }

        public override void SetColor(Color32 color)
        {
            Color = color;
            base.SetColor(color);
        }

        public void SetAlpha(byte alpha)
        {
            Color.a = alpha;
            base.SetColor(Color);
        }

        public void SetBlendMode(CsPlaneBase.BlendMode mode)
        {
            // Only stored here; LateUpdate applies it, and any rebuild before then uses it as
            // well.
            changeBlendMode = mode;
        }

        void ChangeBlendMode(CsPlaneBase.BlendMode mode)
        {
            // Writes the mode's pair of factors to every current material. If there are no
            // materials yet, only blendMode changes, and the next rebuild writes the factors.
            float srcFactor, dstFactor;
            switch (mode)
            {
                case CsPlaneBase.BlendMode.Normal: srcFactor = 5; dstFactor = 10; break;
                case CsPlaneBase.BlendMode.Add1: srcFactor = 5; dstFactor = 1; break;
                case CsPlaneBase.BlendMode.Add2: srcFactor = 1; dstFactor = 10; break;
                case CsPlaneBase.BlendMode.Multiple: srcFactor = 0; dstFactor = 3; break;
                case CsPlaneBase.BlendMode.Inversion: srcFactor = 4; dstFactor = 0; break;
                case CsPlaneBase.BlendMode.Double: srcFactor = 2; dstFactor = 1; break;
                default: srcFactor = 5; dstFactor = 10; break;
            }

            foreach (var mate in Materials)
            {
                mate.SetFloat("_SrcFactor", srcFactor);
                mate.SetFloat("_DstFactor", dstFactor);
            }

            blendMode = mode;
        }
    }
}
