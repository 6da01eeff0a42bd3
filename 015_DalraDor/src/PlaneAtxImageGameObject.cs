/*
 * Builds and draws an image plane from ATX data as a mesh with one submesh and one material per
 * texture, placed under the owning plane's base object. LoadImage first releases any previous
 * image, then loads the new file info, locks its image, fills the MeshFilter mesh from vertices,
 * UVs and index ranges, and gives each texture index its own material. ClearObject and Dispose
 * unlock the image again, so the lock taken after a successful load is released when the image is
 * cleared or disposed. SetColor remembers its color, so materials created by later loads start
 * with it.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace DalraDor
{
    public class PlaneAtxImageGameObject : CsMeshRenderer
    {
        /// <summary>
        /// Set by Initialize and read by SetName and SetHierarchy, so Initialize must come first.
        /// </summary>
        private CsPlaneBase OwnerPlane;
        private AtxFileInfo AtxFileInfo;
        /// <summary>
        /// Starts as white; each new material gets this value as _Color.
        /// </summary>
        private Color currentColor = Color.white;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        public void Initialize(CsPlaneBase plane)
        {
            OwnerPlane = plane;
            SetHierarchy();
        }

        public void SetName()
        {
            name = "ImagePlane : " + OwnerPlane.KeyName;
        }

        public void SetHierarchy()
        {
            GameObject planeBackgroundBaseObject = OwnerPlane.PlaneBaseGameObject.gameObject;
            // worldPositionStays false keeps the local transform values, now relative to the
            // plane's base object.
            gameObject.transform.SetParent(planeBackgroundBaseObject.transform, false);
        }

        public void Dispose()
        {
            // Releases the lock only while image info is still held.
            UnlockAtx();
        }

        public bool LoadImage(string dif, ImageFlipAttribute flip = null)
        {
            AtxFileInfoUnity atxFileInfo = new AtxFileInfoUnity(dif, flip);
            return LoadImage(atxFileInfo);
        }

        public bool LoadImage(AtxImage atxImage, string filename, int id)
        {
            AtxFileInfoUnity atxFileInfo = new AtxFileInfoUnity(atxImage, filename, id);
            return LoadImage(atxFileInfo);
        }

        bool LoadImage(AtxFileInfo atxFileInfo)
        {
            // 読み込みリソースの開放
            ClearObject();

            // Assigned before Load because LockAtx reads this field; on failure it is cleared
            // again and no lock is taken.
            AtxFileInfo = atxFileInfo;

            // Readableを無効にする
            atxFileInfo.IsTextureReadable = false;

            if (atxFileInfo.Load() == false)
            {
                AtxFileInfo = null;
                return false;
            }

            LockAtx();

            var textureSets = atxFileInfo.TextureSets;
            int textureCount = atxFileInfo.TextureCount;

            // The MeshFilter's own mesh instance is filled in place.
            CreateMesh(atxFileInfo, MeshFilter.mesh);

            // テクスチャの数だけマテリアルを作る
            Material[] mat = new Material[textureCount];

            // i counts across every texture set, so the total number of TextureIndexList entries
            // must not exceed TextureCount, the length of mat. Submesh i gets material i.
            int i = 0; // メッシュグループ番号
            foreach (var textureset in textureSets)
            {
                // メッシュのマテリアル番号
                foreach (var mttr in textureset.TextureIndexList)
                {
                    GetMaterial(out mat[i]);

                    // The texture is set only when the image is an AtxImage; otherwise the
                    // material has no main texture.
                    if (atxFileInfo.atxImage is AtxImage image)
                    {
                        mat[i].mainTexture = image.texture2D[mttr.textureNo];
                    }
                    ++i;
                }
            }

            // マテリアルの設定
            SetMaterials(mat);

            return true;
        }

        /// <summary>
        /// 基準サイズを元に、メッシュを生成して返します
        /// </summary>
        /// <param name="atxFileInfo">メッシュ情報</param>
        /// <param name="mesh">メッシュを作成して格納するオブジェクト</param>
        /// <returns></returns>
        public Mesh CreateMesh(AtxFileInfo atxFileInfo, Mesh mesh)
        {
            // One submesh per texture, matching the materials built in LoadImage.
            mesh.subMeshCount = atxFileInfo.TextureCount;

            mesh.SetVertices(atxFileInfo.Vertices);
            mesh.SetUVs(0, atxFileInfo.Uvs);

            int[] startIndex = atxFileInfo.StartIndex;
            var IndexList = atxFileInfo.IndexList;
            // StartIndex holds boundaries, one more than the submesh count. Example: {0, 6, 12}
            // gives submesh 0 indices 0–5 and submesh 1 indices 6–11.
            for (int i = 0; i < startIndex.Length - 1; i++)
            {
                mesh.SetTriangles(IndexList.GetRange(startIndex[i], startIndex[i + 1] - startIndex[i]), i);
            }
            // Bounds and normals are computed after all vertices and triangles are set.
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            return mesh;
        }

        /// <summary>
        /// モデルビューマテリアルを取得します
        /// </summary>
        private bool GetMaterial(out Material mat)
        {
            // Each call instantiates a copy of the resource material, so per-material color
            // changes do not affect the shared asset.
            mat = Object.Instantiate(Resources.Load("Materials/PlaneMaterial") as Material);
            SetMaterialParam(mat);

            return true;
        }

        /// <summary>
        /// マテリアルにレンダリングパラメタを設定する
        /// </summary>
        private void SetMaterialParam(Material mat)
        {
            mat.SetColor("_Color", currentColor);
            // Turns stencil comparison off for this material.
            mat.SetInt("_StencilComp", (int)CompareFunction.Disabled);
        }

        public void SetColor(Color col)
        {
            // Stored before the checks, so materials created later use this color even when no
            // renderer exists yet.
            currentColor = col;
            if (MeshRenderer == null)
            {
                return;
            }
            if (MeshRenderer.materials == null)
            {
                return;
            }
            foreach (var mat in MeshRenderer.materials)
            {
                mat.SetColor("_Color", col);
            }
        }

        public void ClearObject()
        {
            // Destroys every child game object of this plane object.
            foreach (Transform child in transform)
            {
                Object.Destroy(child.gameObject);
            }

            // Unlock runs before the field is cleared, because UnlockAtx reads AtxFileInfo.
            UnlockAtx();
            AtxFileInfo = null;

            SystemResource.Instance.ResourceRelease();
        }

        public override void SetColor(Color32 color)
        {
            base.SetColor(color);
        }

        public void SetAlpha(byte alpha)
        {
        }

        /// <summary>
        /// ロード中まで保持させるためのロック
        /// </summary>
        private void LockAtx()
        {
            // A lock is taken only when the loaded image is an AtxImage; UnlockAtx applies the
            // same test.
            if (AtxFileInfo != null)
            {
                if (AtxFileInfo.atxImage is AtxImage image)
                {
                    image.Lock();
                }
            }
        }

        private void UnlockAtx()
        {
            if (AtxFileInfo != null)
            {
                if (AtxFileInfo.atxImage is AtxImage image)
                {
                    image.Unlock();
                }
            }
        }
    } // class PlaneAtxImageGameObject
} // namespace DalraDor
