/*
 * Displays one loaded Atx picture, or a plain color box, as a Unity mesh under this object, with
 * one submesh and one material per texture entry. LoadImage fills an AtxFileInfo, builds the mesh
 * and materials, and attaches a child holding a MeshFilter and MeshRenderer. Depending on the
 * owner's flags, it then adds a mask or blur sub-renderer or replaces the mesh with a blurred
 * render-texture quad. Later calls such as SetColor, SetStencil, ChangeShader and
 * SetRenderingOrder go through the cached meshRenderer, so they only reach the image after a load.
 * ClearObject and DestroyObject release what a load built and unlock the image.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DalraDor
{
    //// Graphic１つで１つ
    public class AtxImageGameObject : AtxImageBaseGameObject
    {
        /// <summary>
        /// Fraction of the bounding-box size used for the composite render texture; static, so
        /// every instance uses the same value. At 0.5, a 400 by 300 box gets a 200 by 150 texture.
        /// </summary>
        private static float compositedTextureScale = 0.5f;

        /// <summary>
        /// Chosen per load in LoadImage: Simple for 3D targets, which then use a composite texture;
        /// HD for the rest, which use an ImageBlur sub-renderer.
        /// </summary>
        private enum BlurType
        {
            Simple,
            HD,
        }

        /// <summary>
        /// Set by Initialize, or directly by the parent in MakeMask; most rendering paths
        /// dereference it without a null check.
        /// </summary>
        private CsGraphic OwnerGraphic;

        /// <summary>
        /// Child created by MakeMeshRenderer; destroyed through the child loop in ClearObject or
        /// explicitly in DestroyObject.
        /// </summary>
        private GameObject rendererObject = null;
        /// <summary>
        /// The materials built for the current image; ReleaseMaterials and ClearObject destroy each
        /// one except customMaterial, which may be shared.
        /// </summary>
        private Material[] materials = null;
        /// <summary>
        /// Cached by MakeMeshRenderer; while null, the setters below store their values and return
        /// early.
        /// </summary>
        private MeshRenderer meshRenderer = null;
        private MeshFilter meshFilter = null;

        //// プライホリティが上のマスクか
        private bool isMaskMode = false;
        //// それ以外の処理をもたせる用
        private SubRenderer subRenderer = null;

        /// <summary>
        /// Set when a load or ChangeBlur adds a sub-renderer or composite; the next LateUpdate
        /// reapplies the order and invalidates the owner, then clears it.
        /// </summary>
        private bool preInvaridate = false;

        /// <summary>
        /// Stencil reference that SetStencil remembers, so the value survives a reload and is
        /// reapplied to new materials.
        /// </summary>
        private int Stencil = 1;

        //// カレント色
        private Color currentColor = Color.white;
        /// <summary>
        /// Set by ChangeShader; when present, GetMaterial builds every material from this shader
        /// instead of the resource materials.
        /// </summary>
        private Shader customShader = null;
        /// <summary>
        /// Set by ChangeMaterial; GetMaterial then hands this same instance to every slot, so it is
        /// never destroyed with the per-image materials, only in ChangeMaterial and OnDestroy.
        /// </summary>
        private Material customMaterial = null;

        /// <summary>
        /// Layer last applied to the children; Enable keeps it across a disable so a later enable
        /// restores it.
        /// </summary>
        private int subRendererLayer = 0;

        //// コンポジットテクスチャ
        private CsGraphicRenderTexture compositedTexture = null;
        /// <summary>
        /// Camera and source-mesh objects used once to fill compositedTexture; both are destroyed
        /// in DestroyComposite.
        /// </summary>
        private GameObject CompositeCameraObject = null;
        private GameObject CompositeRendererObject = null;
        /// <summary>
        /// Set by ClearObject so the composite is released in the next LateUpdate; DestroyComposite
        /// resets it, so a composite rebuilt before then is not removed.
        /// </summary>
        private bool reserveCompositeDestroy = false;

        //// ブラーの種類
        private BlurType blurType = BlurType.Simple;

        //// Atxが刈られないようにロック
        private bool lockedAtx = false;

        //// ステンシル
        private int enableStencil = (int)UnityEngine.Rendering.CompareFunction.Always;

        //// Atx
        private AtxImageGameObject maskImage;
        /// <summary>
        /// The loaded image description; null after ClearObject, and checked by most methods before
        /// they touch the image.
        /// </summary>
        private AtxFileInfo AtxFileInfo;

        /// <summary>
        /// Submesh and material count of the loaded image, or 0 when nothing is loaded.
        /// </summary>
        private int TextureCount => AtxFileInfo?.TextureCount ?? 0;

        void Start()
        {
        }

        void LateUpdate()
        {
            // Deferred until after the frame's updates so that the sub-renderer or composite
            // created during a load gets the rendering order and an owner refresh.
            if (preInvaridate)
            {
                SetRenderingOrder(orderInLayer);
                OwnerGraphic.Invalidate();
                preInvaridate = false;
            }

            subRenderer?.Update();

            // Runs after subRenderer.Update, so the composite cleared by ClearObject is destroyed
            // at the end of the same frame.
            if (reserveCompositeDestroy)
            {
                DestroyComposite();
            }
        }

        void OnDestroy()
        {
            //// カスタムマテリアルは必要になるのでここでＤｅｌｅｔｅ
            if (customMaterial != null)
            {
                // ClearObject and ReleaseMaterials skip the custom material because it may be in
                // several slots, so it is destroyed only here or when it is replaced.
                Destroy(customMaterial);
                customMaterial = null;
            }

            // DestroyComposite and UnlockAtx both tolerate having nothing to release, so this runs
            // safely after ClearObject or DestroyObject.
            DestroyComposite();
            UnlockAtx();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="cg"></param>
        public override void Initialize(CsGraphic cg)
        {
            // Only stores the owner; the mesh and materials are built later by a LoadImage or
            // CreateColorBox call.
            OwnerGraphic = cg;

            //// Mesh<--->Filter
            //// 						-> MeshRenderer(Materialを持つ)		-> Imageの表示
            //// UV <------------------>	h
        }

        /// <summary>
        ///  破棄
        /// </summary>
        public override void DestroyObject()
        {
            // Disposes the sub-renderer before the renderer child is destroyed.
            if (subRenderer != null)
            {
                subRenderer.Dispose();
                subRenderer = null;
            }

            if (rendererObject != null)
            {
                Destroy(rendererObject);
                rendererObject = null;
            }
            
            // Unlocks while AtxFileInfo is still set, because UnlockAtx reaches the image through
            // it.
            UnlockAtx();
            SystemResource.Instance.ResourceRelease();
        }

        /// <summary>
        /// クリアする
        /// </summary>
        public override void ClearObject()
        {
            rectangleList.Clear();

            // Destroys every child, including the renderer object and the mask child, so
            // rendererObject is only nulled afterwards.
            foreach (Transform t in transform)
            {
                Destroy(t.gameObject);
            }

            rendererObject = null;

            if (materials != null)
            {
                foreach (Material mat in materials)
                {
                    // Skips the custom material, which OnDestroy or ChangeMaterial releases.
                    if (mat != customMaterial)
                    {
                        Destroy(mat);
                    }
                }
                materials = null;
            }

            if (subRenderer != null)
            {
                subRenderer.Dispose();
                subRenderer = null;
                // Returns any remaining children to layer 0 and resets the remembered layer.
                SetSubRendererLayer(0);
            }

            if (maskImage != null)
            {
                // The mask is a full AtxImageGameObject of its own, so it releases its materials
                // and lock before its object is destroyed.
                maskImage.ClearObject();
                maskImage.DestroyObject();
                Destroy(maskImage.gameObject);
                maskImage = null;
            }

            // The composite is not released here; it is released in the next LateUpdate, or
            // earlier if a new composite is created first.
            reserveCompositeDestroy = true;

            isMaskMode = false;
            meshFilter = null;
            meshRenderer = null;

            // Unlock must come before AtxFileInfo is nulled, because UnlockAtx reaches the image
            // through it.
            UnlockAtx();
            AtxFileInfo = null;
            gameObject.name = "Cleared Image";
            SystemResource.Instance.ResourceRelease();
        }

        /// <summary>
        ///  プレーンが変更した際の
        /// </summary>
        /// <param name="pl"></param>
        public override void ChangePlane(CsPlane pl)
        {
            //// sub renderがあったら変更してやる
            if (subRenderer != null)
            {
                // The clip rectangle comes from the owner's linked plane, so the sub-renderer and
                // every material must be refreshed when the plane changes.
                subRenderer.ChangePlane();
            }

            if (rendererObject != null)
            {
                // Reads the component from the child, not the cached meshRenderer, so this works
                // on whatever renderer the child currently holds.
                MeshRenderer re = rendererObject.GetComponent<MeshRenderer>();
                if (re != null)
                {
                    foreach (Material mat in re.materials)
                    {
                        SetMaterialParam(mat);
                    }
                }
            }
        }

        /// <summary>
        /// Difから、Imageを構築し、Visibleになるように設定
        /// </summary>
        /// <param name="dif"></param>
        /// <param name="flip"></param>
        /// <returns></returns>
        public override bool LoadImage(string dif, ImageFlipAttribute flip = null)
        {
            // Only this overload builds the mask child after a successful load; the AtxImage
            // overloads do not.
            gameObject.name = "atxGraphic : " + dif;

            // The ClearObject call below renames the object to "Cleared Image", and the private
            // LoadImage keeps whatever name it finds, so the name set here does not survive the
            // load.
            var atxFileInfo = new AtxFileInfoUnity(dif, flip);

            ////モードチェック

            ClearObject();
            if (LoadImage(atxFileInfo))
            {
                MakeMask(atxFileInfo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Difから、Imageを構築し、Visibleになるように設定
        /// </summary>
        /// <param name="dif"></param>
        /// <param name="flip"></param>
        /// <returns></returns>
        public override bool LoadImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
        {
            // The name uses only the id; as above, ClearObject renames the object before the
            // private load runs.
            gameObject.name = string.Format("atxGraphic : {0}", id);
            var atxFileInfo = new AtxFileInfoUnity(atxImage, filename, id, flip, false);

            ////モードチェック
            ClearObject();
            bool ret = LoadImage(atxFileInfo);


            return ret;
        }

        /// <summary>
        /// パターンファイルをロード
        /// </summary>
        /// <param name="atxImage"></param>
        /// <param name="difname"></param>
        /// <param name="id"></param>
        /// <param name="flip"></param>
        /// <returns></returns>
        public override bool LoadPatternImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
        {
            // No ClearObject call comes before this load, so anything already built under this
            // object is still in place when the new mesh child is added.
            gameObject.name = string.Format("atxGraphic : {0}", id);
            var atxFileInfo = new AtxFileInfoUnity(atxImage, filename, id, flip, false);
            var ret = LoadImage(atxFileInfo);

            return ret;
        }


        private bool LoadImage(AtxFileInfo atxFileInfo)
        {
            // The name is read and written back around the field assignments, leaving it as it was
            // at entry.
            string gameobject_name = gameObject.name;

            // 3D targets get the composite-texture blur; 2D targets get the ImageBlur
            // sub-renderer.
            if (OwnerGraphic.IsTarget3D)
            {
                blurType = BlurType.Simple;
            }
            else
            {
                blurType = BlurType.HD;
            }

            this.AtxFileInfo = atxFileInfo;
            gameObject.name = gameobject_name;
            // Passes the readable flag through so TryGetPixel can later read pixels from the
            // loaded textures.
            atxFileInfo.IsTextureReadable = this.IsTextureReadable;

            //// ファイルロード
            if (!atxFileInfo.Load())
            {
                ////ファイル読み込みに失敗しました
                return false;
            }

            // Locked only after a successful Load; on failure the method returns before any lock
            // is taken, and the caller's ClearObject has already unlocked any previous image.
            LockAtx();

            //// アトリビュートの取得
            GetAttribute(atxFileInfo);

            var flip = atxFileInfo.imageFlipAttribute as ImageFlipAttribute;

            AtxMeshGroup.TextureSet[] textures = atxFileInfo.TextureSets;

            boundingBox = atxFileInfo.BoundingBox;
            rectangleList = atxFileInfo.RectangleList;

            // Each texture set can hold several index entries; together they must not exceed
            // TextureCount, because n below indexes an array of that size.
            var texCount = atxFileInfo.TextureCount;
            //// メッシュの構築
            var mesh = CreateMesh(atxFileInfo);

            imageAnchor = atxFileInfo.Anchor;
            imageEmbeddedAnchor = atxFileInfo.EmbeddedAnchor;

            imageOffset = atxFileInfo.BoundingBox.position;

            //// マテリアルの構築
            var materials = new Material[texCount];
            int n = 0;
            foreach (var tex in textures)
            {

                foreach (var texIndex in tex.TextureIndexList)
                {
                    // GetMaterial may set isMaskMode as a side effect when the flip attribute
                    // carries a mask flag; that is what the branch after the mesh is built checks.
                    GetMaterial(flip, true, texIndex.blendMode, out materials[n]);

                    var atxFileInfo2 = atxFileInfo.atxImage as AtxImage;

                    if (atxFileInfo2 != null)
                    {
                        // Textures are assigned only when the image holds an entry at that index;
                        // otherwise the material keeps its default texture.
                        if (atxFileInfo2.texture2D.Count > texIndex.textureNo)
                        {
                            materials[n].mainTexture = atxFileInfo2.texture2D[texIndex.textureNo];
                        }
                    }
                    n++;
                }
            }

            //// Graphicの構築
            rendererObject = MakeMeshRenderer(mesh, materials, flip);
            // Applies the stored stencil reference to the materials the new renderer now holds.
            SetStencil(Stencil);


            // A mask image uses an ImageMask sub-renderer on layer 8 and invalidates the owner now
            // and once more in the next LateUpdate.
            if (isMaskMode)
            {
                subRenderer = new ImageMask(OwnerGraphic);
                subRenderer.Create();
                SetSubRendererLayer(8);
                OwnerGraphic.Invalidate();
                preInvaridate = true;
            }
            else
            {
                // Blur is only applied above a level of 1.0; a level of exactly 1.0 loads the
                // image unblurred.
                if (OwnerGraphic.GetBlurLevel() > 1.0f)
                {
                    if (blurType == BlurType.Simple)
                    {
                        // Replaces the mesh and materials just built with a single quad showing
                        // the blurred render texture.
                        CreateCompositedTexture(compositedTextureScale);
                    }
                    else
                    {
                        subRenderer = new ImageBlur(OwnerGraphic, OwnerGraphic.GetBlurLevel());
                        subRenderer.Create();
                        SetSubRendererLayer(8);
                    }
                    preInvaridate = true;
                }
            }

            // Applies the order to the main renderer and to any sub-renderer created above.
            SetRenderingOrder(orderInLayer);

            return true;
        }

        private void MakeMask(AtxFileInfo atxFileInfo)
        {
            // The mask child is reused across loads when it exists; otherwise a new child object
            // named "mask" is created.
            if (maskImage != null)
            {
                maskImage.ClearObject();
            }
            else
            {
                var maskobj = new GameObject("mask");
                maskImage = maskobj.AddComponent<AtxImageGameObject>();
            }

            // The child has no Initialize call, so the owner is copied in directly before it
            // loads.
            maskImage.OwnerGraphic = OwnerGraphic;
            maskImage.transform.SetParent(transform);
            maskImage.transform.localPosition = Vector3.zero;
            maskImage.transform.localScale = Vector3.one;

            // When the image has no usable mask block, the child is cleared and dropped, leaving
            // ShowMask to return false.
            if (!maskImage.LoadMask(atxFileInfo))
            {
                maskImage.ClearObject();
                Destroy(maskImage);
                maskImage = null;
                return;
            }

            // One step above the main image in sorting order, so the mask draws over it.
            maskImage.SetRenderingOrder(orderInLayer + 1);

            var blockInfo = atxFileInfo.atxImage.GetBlockInfo("mask");
            // The block offset is applied only when the file name contains a comma; X is negated
            // and Y kept.
            if (((blockInfo != null) && (atxFileInfo.FileName.Contains(','))))
            {
                maskImage.transform.localPosition = new Vector3(-blockInfo.offsetX, blockInfo.offsetY, 0);
            }

            // The mask starts hidden; ShowMask toggles it.
            maskImage.gameObject.SetActive(false);
        }

        private bool LoadMask(AtxFileInfo atxFileInfo)
        {
            // MakeMaskName returns "mask" whatever it is given, so the block named "mask" is read
            // from the same AtxImage.
            string filename = MakeMaskName(atxFileInfo.FileName);

            if (filename != null)
            {
                var newfileInfo = new AtxFileInfoUnity(atxFileInfo.atxImage, filename, 0, atxFileInfo.imageFlipAttribute, true);
                newfileInfo.Load();

                // A zero width or height is treated as no mask being present.
                if (newfileInfo.Width == 0 || newfileInfo.Height == 0)
                {
                    return false;
                }

                LoadImage(newfileInfo);
                return true;
            }

            return false;
        }

        private string MakeMaskName(string difname)
        {
            // The incoming name is replaced by the constant block name.
            difname = "mask";
            return difname;
        }

        public override bool ShowMask(bool show)
        {
            if (maskImage != null)
            {
                maskImage.gameObject.SetActive(show);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds each slot with GetMaterial and reassigns textures; the array passed in must
        /// hold at least TextureCount entries, since n indexes it.
        /// </summary>
        public override void ReloadMaterials(Material[] materials = null)
        {
            if (this.AtxFileInfo == null)
            {
                return;
            }

            // Without an argument the stored materials array is refilled in place; ChangeBlur
            // instead passes a new array and installs it itself.
            if (materials == null)
            {
                materials = this.materials;
            }

            var flip = this.AtxFileInfo.imageFlipAttribute as ImageFlipAttribute;
            AtxMeshGroup.TextureSet[] textures = this.AtxFileInfo.TextureSets;

            //// マテリアルの構築
            if (textures != null)
            {
                int n = 0;
                foreach (var tex in textures)
                {
                    foreach (var texIndex in tex.TextureIndexList)
                    {
                        GetMaterial(flip, true, texIndex.blendMode, out materials[n]);

                        var atxFileInfo2 = this.AtxFileInfo.atxImage as AtxImage;

                        if (atxFileInfo2 != null)
                        {
                            materials[n].mainTexture = atxFileInfo2.texture2D[texIndex.textureNo];
                        }
                        n++;
                    }

                }
            }
        }

        public override void ChangeBlur()
        {
            // Tears down the current blur or mask sub-renderer and returns the children to layer 0
            // before the blur is rebuilt for the new level.
            if (subRenderer != null)
            {
                subRenderer.Dispose();
                subRenderer = null;
                SetSubRendererLayer(0);
            }

            // Checked before DestroyComposite, which nulls the field.
            bool hadComposite = (compositedTexture != null);
            DestroyComposite();

            // The original mesh and materials come back once the composite is gone.
            if (hadComposite && (this.AtxFileInfo != null) && (this.AtxFileInfo.atxImage != null) && (meshFilter != null))
            {
                // The composite path had replaced the mesh with one quad and released the original
                // materials, so both are rebuilt from the file info here.
                meshFilter.mesh = CreateMesh(this.AtxFileInfo);
                var materials = new Material[TextureCount];
                ReloadMaterials(materials);
                meshRenderer.materials = materials;
                this.materials = materials;
                SetStencil(Stencil);
            }

            // Same choice as in LoadImage: above 1.0, Simple builds a composite texture and HD
            // adds an ImageBlur sub-renderer; otherwise the image stays as rebuilt above.
            if (OwnerGraphic.GetBlurLevel() > 1.0f)
            {
                if (blurType == BlurType.Simple)
                {
                    if ((this.AtxFileInfo != null) && (this.AtxFileInfo.atxImage != null))
                    {
                        CreateCompositedTexture(compositedTextureScale);
                    }
                }
                else
                {
                    subRenderer = new ImageBlur(OwnerGraphic, OwnerGraphic.GetBlurLevel());
                    subRenderer.Create();
                    SetSubRendererLayer(8);
                }

                preInvaridate = true;
            }

            // Reapplies the order to the new sub-renderer.
            SetRenderingOrder(orderInLayer);
        }

        /// <summary>
        /// 指定色、指定サイズの四角を作成
        /// </summary>
        /// <param name="color"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public override bool CreateColorBox(Color32 color, Vector2 size)
        {
            // ClearObject also unlocks and drops any loaded image, so TextureCount is 0 afterwards
            // for a color box.
            ClearObject();
            gameObject.name = "atxGraphic : (ColorBox)";
            //// メッシュの構築
            var mesh = CreateMesh(size);
            imageAnchor = Vector2.zero;
            imageOffset = Vector2.zero;

            //// マテリアルの構築
            var materials = new Material[1];
            {
                int n = 0;
                // A null attribute skips the mask checks, and "norm" maps to an empty blend
                // prefix, so the plain material for the current color mode is used.
                GetMaterial(null, true, "norm", out materials[n]);

                // A white texture makes the drawn color equal to _Color.
                materials[0].mainTexture = Texture2D.whiteTexture;
                currentColor = color;
                materials[0].SetColor("_Color", color);
            }

            // Runs before the renderer exists, so only the Stencil field is affected; the
            // materials pick it up through SetMaterialParam.
            SetStencil(Stencil);

            //// Graphicの構築
            rendererObject = MakeMeshRenderer(mesh, materials, null);

            SetRenderingOrder(orderInLayer);

            return true;
        }

        /// <summary>
        /// アトリビュートを取る
        /// </summary>
        /// <param name="items"></param>
        private void GetAttribute(AtxFileInfo atxFileInfo)
        {
            Attribute = atxFileInfo.atxImage.GetAttributeInfoList();
        }

        /// <summary>
        /// メッシュ作成
        /// </summary>
        /// <returns></returns>
        private Mesh CreateMesh(AtxFileInfo atxFileInfo)
        {
            var mesh = new Mesh();

            // One submesh per texture entry, matched to the materials array by index.
            mesh.subMeshCount = atxFileInfo.TextureCount;
            mesh.SetVertices(atxFileInfo.Vertices);
            mesh.SetUVs(0, atxFileInfo.Uvs);

            int[] startIndex = atxFileInfo.StartIndex;
            List<int> indexList = atxFileInfo.IndexList;

            // StartIndex holds one more entry than there are submeshes; for {0, 6, 12}, submesh 0
            // gets indices 0 to 5 and submesh 1 gets indices 6 to 11.
            for (int j = 0; j < startIndex.Length - 1; j++)
            {
                mesh.SetTriangles(indexList.GetRange(startIndex[j], startIndex[j + 1] - startIndex[j]), j);
            }


            //// メッシュ確定
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            return mesh;
        }

        /// <summary>
        /// 固定メッシュ
        /// </summary>
        /// <param name="texCount"></param>
        /// <param name="bb"></param>
        /// <param name="anchor"></param>
        /// <param name="startIndex"></param>
        /// <param name="indexList"></param>
        /// <returns></returns>
        private Mesh CreateMesh(Vector2 size)
        {
            // Builds a size.x by size.y quad with its top-left corner at the origin, extending
            // down along negative Y.
            var mesh = new Mesh();

            mesh.subMeshCount = 1;

            List<Vector3> Vertices = new List<Vector3>();
            // Vertices 0 and 1 are opposite corners, the layout TryGetPixel assumes for every
            // group of four vertices.
            Vertices.Add(new Vector3(0, 0, 0));
            Vertices.Add(new Vector3(size.x, -size.y, 0));
            Vertices.Add(new Vector3(size.x, 0, 0));
            Vertices.Add(new Vector3(0, -size.y, 0));

            List<Vector2> Uvs = new List<Vector2>();
            // UV (0,0) sits at the top-left vertex and (1,1) at the bottom-right, so V rises as Y
            // falls.
            Uvs.Add(new Vector2(0, 0));
            Uvs.Add(new Vector2(1, 1));
            Uvs.Add(new Vector2(1, 0));
            Uvs.Add(new Vector2(0, 1));

            List<int> IndexList = new List<int>();
            IndexList.Add(0);
            IndexList.Add(3);
            IndexList.Add(1);
            IndexList.Add(0);
            IndexList.Add(1);
            IndexList.Add(2);

            mesh.SetVertices(Vertices);
            mesh.SetUVs(0, Uvs);
            mesh.SetTriangles(IndexList, 0);

            return mesh;
        }



        //// Atximageの場合
        private GameObject MakeMeshRenderer(Mesh mesh, Material[] materials, ImageFlipAttribute attribute)
        {
            // The child holds the filter and renderer; the parent keeps its transform free for the
            // owner to move.
            var go = new GameObject();

            //// Filter設定
            var ft = go.AddComponent<MeshFilter>();
            // sharedMesh is assigned, so this mesh object is used directly rather than copied.
            ft.sharedMesh = mesh;

            //// Renderer設定
            var re = go.AddComponent<MeshRenderer>();
            re.materials = materials;
            var fff = re.bounds;

            // Cached for the setters and for TryGetPixel.
            meshFilter = ft;
            meshRenderer = re;

            //// 親子関係設定
            go.transform.SetParent(this.gameObject.transform, false);

            // The flip attribute becomes a local rotation of the child, not a change to the
            // vertices or UVs.
            SetRotation(go, attribute);

            //// マテリアルを保持
            this.materials = materials;

            return go;
        }

        private void SetRotation(GameObject go, ImageFlipAttribute attribute)
        {
            float x_rot = 0.0f;
            float y_rot = 0.0f;
            float z_rot = 0.0f;

            if (attribute != null)
            {
                //// フリップ・リバース、ミラー・テクスチャで使用
                if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.VerticalFlip))
                {
                    // A 180-degree turn about an axis in the image plane turns the quad over;
                    // vertical flip turns about Y.
                    y_rot = 180.0f;
                }
                if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.HorizontalFlip))
                {
                    x_rot = 180.0f;
                }
                // The rotation flags are checked in order, so if more than one is set the last one
                // present wins; Rot270 over Rot180 over Rot90.
                if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Rot90))
                {
                    z_rot = -90.0f;
                }
                if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Rot180))
                {
                    z_rot = -180.0f;
                }
                if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Rot270))
                {
                    z_rot = -270.0f;
                }
            }

            //// 回転テスト
            Quaternion qu;
            qu = Quaternion.Euler(x_rot, y_rot, z_rot);

            go.transform.localRotation = qu;
        }

        /// <summary>
        /// １つのPictureの１つのマテリアルを取る
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        private bool GetMaterial(ImageFlipAttribute attribute, bool dif, string blendMode, out Material mat)
        {
            // Priority is custom material, then custom shader, then mask material, then the blend
            // and color-mode resource material.
            if (customMaterial != null)
            {
                // The same instance goes into every slot.
                mat = customMaterial;
                SetMaterialParam(mat);
                return true;
            }

            if (customShader != null)
            {
                mat = new Material(customShader);
                SetMaterialParam(mat);
                return true;
            }

            //// マスク（アルファチャンネルー反転）の判定
            bool isMask = false;
            Color maskColor = Color.clear;
            mat = null;

            if (attribute != null)
            {
                // Only the first mask flag found is used, and it selects one channel of _Mask:
                // Mask gives red, Mask1 green, Mask2 blue and Mask3 alpha.
                if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Mask))
                {
                    isMask = true;
                    maskColor.r = 1.0f;
                }
                else if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Mask1))
                {
                    isMask = true;
                    maskColor.g = 1.0f;
                }
                else if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Mask2))
                {
                    isMask = true;
                    maskColor.b = 1.0f;
                }
                else if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.Mask3))
                {
                    isMask = true;
                    maskColor.a = 1.0f;
                }
            }

            if (isMask)
            {
                mat = GameObject.Instantiate(Resources.Load("Materials/ImageMaskMaterial1") as Material);
                mat.SetColor("_Mask", maskColor);

                Rect rect = OwnerGraphic.GetLinkPlaneRect();
                Vector4 v = new Vector4(rect.xMin, rect.yMin, rect.xMax, rect.yMax);

                mat.SetVector("_ClipRect", v);

                // Read by LoadImage after all materials are built, to attach an ImageMask
                // sub-renderer.
                isMaskMode = true;
            }
            else
            {
                string cmode = "";

                var nowColorMode = OwnerGraphic.GetColorMode();

                switch (nowColorMode)
                {
                    case CsGraphic.ColorMode.Mono:
                        {
                            cmode = "Mono";
                        }
                        break;

                    case CsGraphic.ColorMode.Sepia:
                        {
                            cmode = "Sepia";
                        }
                        break;

                    case CsGraphic.ColorMode.NP:
                        {
                            cmode = "NP";
                        }
                        break;

                    case CsGraphic.ColorMode.Normal:
                    default:
                        {
                            cmode = "";
                        }
                        break;
                }

                // Builds the resource path; for blend "scrn" in Sepia on a 2D target it is
                // "Materials/AtxImageMaterialScrnSepia", and for "norm" in Normal mode it is
                // "Materials/AtxImageMaterial".
                string blendModePrefix = this.BlendModeToShaderPrefix(blendMode);

                if (OwnerGraphic.IsTarget3D)
                {
                    mat = GameObject.Instantiate(Resources.Load("Materials/AtxImage3DMaterial" + blendModePrefix + cmode) as Material);
                }
                else
                {
                    mat = GameObject.Instantiate(Resources.Load("Materials/AtxImageMaterial" + blendModePrefix + cmode) as Material);
                }

                SetMaterialParam(mat);
            }

            return true;
        }

        /// <summary>
        /// ブレンドモードからシェーダー名の接頭辞を取る
        /// </summary>
        /// <param name="blendMode"></param>
        /// <returns></returns>
        private string BlendModeToShaderPrefix(string blendMode)
        {
            string prefix = "";

            // Keys are four-character blend codes, so two of them end in a space; an unknown code
            // falls through to no prefix, the normal material.
            switch (blendMode)
            {
                case "dark":
                    prefix = "Dark";
                    break;
                case "mul ":
                    prefix = "Mul";
                    break;
                case "idiv":
                    prefix = "Idiv";
                    break;
                case "lbrn":
                    prefix = "Lbrn";
                    break;
                case "dkcl":
                    prefix = "Dkcl";
                    break;
                case "lite":
                    prefix = "Lite";
                    break;
                case "scrn":
                    prefix = "Scrn";
                    break;
                case "div ":
                    prefix = "Div";
                    break;
                case "lddg":
                    prefix = "Lddg";
                    break;
                case "lgcl":
                    prefix = "Lgcl";
                    break;
                case "over":
                    prefix = "Over";
                    break;
                case "slit":
                    prefix = "Slit";
                    break;
                case "hlit":
                    prefix = "Hlit";
                    break;
                case "vlit":
                    prefix = "Vlit";
                    break;
                case "llit":
                    prefix = "Llit";
                    break;
                case "plit":
                    prefix = "Plit";
                    break;
                case "hmix":
                    prefix = "Hmix";
                    break;
                case "diff":
                    prefix = "Diff";
                    break;
                case "smud":
                    prefix = "Smud";
                    break;
                case "fsub":
                    prefix = "Fsub";
                    break;
                case "fdiv":
                    prefix = "Fdiv";
                    break;
                case "norm":
                default:
                    break;
            }

            return prefix;
        }

        /// <summary>
        /// 合成コンポジット用のマテリアルを取る
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        private bool GetCompositeMaterial(out Material mat)
        {
            mat = null;

            // Only the Simple blur type gets the blur material here; in every other case the quad
            // uses a plain sprite material.
            if (OwnerGraphic.GetBlurLevel() > 1.0f)
            {
                if (blurType == BlurType.Simple)
                {
                    mat = GameObject.Instantiate(Resources.Load("Materials/ImageBlurMaterial") as Material);
                    mat.SetFloat("_Blur", OwnerGraphic.GetBlurLevel());
                }
            }

            if (mat == null)
            {
                mat = new Material(Shader.Find("Sprites/Default"));
            }

            SetMaterialParam(mat);

            return true;
        }

        private void SetMaterialParam(Material mat)
        {
            // Applies the current tint so every new material matches the last SetColor.
            mat.SetColor("_Color", currentColor);

            Rect rect = Rect.zero;

            //// コンストラクタではnullが入ってくる
            if (OwnerGraphic != null)
            {
                rect = OwnerGraphic.GetLinkPlaneRect();
            }

            var v = new Vector4(0, 0, 0, 0);

            // A zero rectangle means no clipping, and the material's own _ClipRect is kept.
            if (rect != Rect.zero)
            {
                v = new Vector4(rect.xMin, rect.yMin, rect.xMax, rect.yMax);
            }
            if (v != Vector4.zero)
            {
                mat.SetVector("_ClipRect", v);
            }

            // Applies the current Equal or Always comparison so new materials follow the last
            // EnableStencil call.
            mat.SetInt("_StencilComp", this.enableStencil);
        }

        public override void Invalidate()
        {
            if (subRenderer != null)
            {
                subRenderer.Invalidate();
            }
        }

        /// <summary>
        ///  Enableの際の処理
        /// </summary>
        /// <param name="enable"></param>
        public override void Enable(bool enable)
        {
            if (subRenderer != null)
            {
                subRenderer.Enable(enable);
            }

            // Kept so that disabling does not lose the layer; for example, with layer 8 active,
            // disabling puts the children on 0 but keeps 8 here, and enabling restores 8.
            int layer = this.subRendererLayer;

            if (enable)
            {
                SetSubRendererLayer(layer);
            }
            else
            {
                SetSubRendererLayer(0);
                this.subRendererLayer = layer;
            }

            rendererObject?.SetActive(enable);

            // Disabling the component also stops LateUpdate, so deferred invalidation and
            // composite release wait until it is enabled again.
            this.enabled = enable;
        }

        private void SetSubRendererLayer(int layer)
        {
            Transform tr;

            // GetComponentInChildren returns this object's own Transform first, so the loop walks
            // the direct children: the renderer child and the mask child.
            tr = this.gameObject.GetComponentInChildren<Transform>();
            if (tr != null)
            {
                foreach (Transform child in tr)
                {
                    child.gameObject.layer = layer;
                }
            }

            this.subRendererLayer = layer;
        }

        /// <summary>
        /// Colorを変更する
        /// </summary>
        /// <param name="col"></param>
        public override void SetColor(Color col)
        {
            // Stored first, so materials built later by GetMaterial or SetMaterialParam use the
            // new color even when no renderer exists yet.
            currentColor = col;
            if (meshRenderer == null)
            {
                return;
            }

            if (meshRenderer.materials == null)
            {
                return;
            }

            foreach (Material m in meshRenderer.materials)
            {
                m.SetColor("_Color", col);
            }
        }

        public override void SetStencil(int stencil)
        {
            // Stored first, so LoadImage and CreateColorBox can reapply it to new materials.
            Stencil = stencil;

            if (meshRenderer == null)
            {
                return;
            }

            if (meshRenderer.materials == null)
            {
                return;
            }

            foreach (Material m in meshRenderer.materials)
            {
                m.SetInt("_Stencil", stencil);
            }
        }

        public override void EnableStencil(bool enable)
        {
            // Equal restricts drawing to pixels whose stencil matches the reference set by
            // SetStencil; Always turns the test off.
            this.enableStencil = enable ? (int)UnityEngine.Rendering.CompareFunction.Equal : (int)UnityEngine.Rendering.CompareFunction.Always;

            if (meshRenderer == null)
            {
                return;
            }

            if (meshRenderer.materials == null)
            {
                return;
            }

            foreach (Material m in meshRenderer.materials)
            {
                m.SetInt("_StencilComp", this.enableStencil);
            }
        }

        /// <summary>
        /// 描画順の変更
        /// </summary>
        /// <param name="order"></param>
        public override void SetRenderingOrder(int order)
        {
            // Stored so reloads and deferred invalidation reapply the same order.
            orderInLayer = order;

            if (meshRenderer != null)
            {
                meshRenderer.sortingOrder = order;
                // The sorting layer is always reset to "Default"; only the order varies.
                meshRenderer.sortingLayerName = "Default";
            }

            if (subRenderer != null)
            {
                subRenderer.SetRenderingOrder(order);
            }
        }

        /// <summary>
        /// シェーダー変更
        /// </summary>
        /// <param name="shader"></param>
        public override void ChangeShader(Shader shader)
        {
            // Stored for GetMaterial, so materials built later use this shader as well.
            customShader = shader;

            if (meshRenderer == null)
            {
                return;
            }

            if (meshRenderer.materials != null)
            {
                foreach (Material m in meshRenderer.materials)
                {
                    m.shader = shader;
                }
            }
        }

        /// <summary>
        /// マテリアル変更
        /// </summary>
        /// <param name="mat"></param>
        public override void ChangeMaterial(Material mat)
        {
            //// メインテクスチャを利用できないので
            if (customMaterial != null)
            {
                // The old custom material is destroyed when it is replaced, but materials already
                // on the renderer are not rebuilt here; a later load or reload picks up the new
                // one.
                Destroy(customMaterial);
            }
            customMaterial = mat;
        }

        /// <summary>
        /// アンカーを取得する.
        /// </summary>
        /// <returns>The real anchor.</returns>
        public override Vector2 GetRealAnchor()
        {
            // Returns the first layout block's anchor, or zero when no image or block exists.
            if (this.AtxFileInfo == null)
                return Vector2.zero;
            if (this.AtxFileInfo.atxImage == null)
                return Vector2.zero;
            if (this.AtxFileInfo.atxImage.layoutInfo.Block.Count == 0)
                return Vector2.zero;

            return new Vector2(this.AtxFileInfo.atxImage.layoutInfo.Block[0].anchorX, this.AtxFileInfo.atxImage.layoutInfo.Block[0].anchorY);
        }

        /// <summary>
        /// 指定座標から色を取る
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public override bool TryGetPixelByOffset(Vector2 pos, out Color32 color32, byte limitAlpha = 128)
        {
            if (meshRenderer == null || meshFilter == null)
            {
                color32 = default;
                return false;
            }
            Mesh mesh = meshFilter.mesh;

            // Converts a top-down offset into mesh space: X is shifted by the mesh's left edge,
            // and Y is flipped inside the bounds. With min (-50,-100), size (100,200) and offset
            // (10,20), the point is (-40, 200 - 1 - 20 - 100 = 79).
            pos.x = pos.x + mesh.bounds.min.x;
            pos.y = mesh.bounds.size.y - 1.0f - pos.y + mesh.bounds.min.y;

            return TryGetPixel(pos, out color32, limitAlpha);
        }

        /// <summary>
        /// 指定座標から色を取る
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public override bool TryGetPixel(Vector2 pos, out Color32 color32, byte limitAlpha = 128)
        {
            color32 = default(Color32);

            //// 無かったら失敗
            if (meshRenderer == null || meshFilter == null)
            {
                return false;
            }

            Mesh mesh = meshFilter.mesh;

            //// Meshからは三次元で取る
            Vector3 point = new Vector3(pos.x, pos.y, mesh.bounds.center.z);

            // The Z of the point is taken from the bounds centre, so only X and Y decide the
            // containment test.
            if (!mesh.bounds.Contains(point))
            {
                //// バウンディングボックスの外側なのでだめ
                return false;
            }

            //// メッシュの頂点と、UV
            List<Vector3> vertex = new List<Vector3>();
            mesh.GetVertices(vertex);

            List<Vector2> uvList = new List<Vector2>();
            mesh.GetUVs(0, uvList);

            //// マテリアル(テクスチャ)も
            Material[] materials = meshRenderer.materials;

            // Vertices are read in groups of four per quad, with vertices i and i+1 as opposite
            // corners; leftover vertices are ignored.
            int groupCount = (vertex.Count / 4);

            for (int i = 0, groupIndex = 0; groupIndex < groupCount; i += 4, groupIndex++)
            {
                Vector3 startMeshPoint = vertex[i];
                Vector3 endMeshPoint = vertex[i + 1];

                var xminmax = (startMeshPoint.x < endMeshPoint.x) ? (startMeshPoint.x, endMeshPoint.x) : (endMeshPoint.x, startMeshPoint.x);
                var yminmax = (startMeshPoint.y < endMeshPoint.y) ? (startMeshPoint.y, endMeshPoint.y) : (endMeshPoint.y, startMeshPoint.y);

                //// テクスチャグループのクアッドのバウンディングボックス判定
                if (pos.x < xminmax.Item1 || pos.x > xminmax.Item2 || pos.y < yminmax.Item1 || pos.y > yminmax.Item2)
                {
                    continue;
                }

                //// 四角の特定
                //// ここでのuは0.0f=>1.0fの値
                //// この位置のUV座標を取る必要がある
                //// 求め方
                //// u = (p.x - meshStart.X) / (MeshEnd.X - MeshStart.X)
                //// v = (p.y - meshStart.Y) / (MeshEnd.Y - MeshStart.Y)

                float u = (pos.x - startMeshPoint.x) / (endMeshPoint.x - startMeshPoint.x);
                float v = (pos.y - startMeshPoint.y) / (endMeshPoint.y - startMeshPoint.y);

                //// それぞれのクアッドにUVが割り当てられているので
                //// 色を取りたい座標の四角を特定する
                Vector2 startUv = uvList[i];
                Vector2 endUv = uvList[i + 1];

                //// この四角のUVの座標が判明します
                //// sUV.X <-------- uvX -------> eUV.X

                float uvX = ((endUv.x - startUv.x) * u) + startUv.x;
                // Interpolates linearly between the corner UVs; for u = 0.25 with corner UVs 0.5
                // and 1.0, uvX = 0.5 * 0.25 + 0.5 = 0.625.
                float uvY = ((endUv.y - startUv.y) * v) + startUv.y;

                //// 特定できたので、実際のテクスチャと座標から幅・高さを特定して色を取る

                int meshIndex = -1;
                // The material is found through the submesh whose triangle list uses vertex i,
                // since submesh index and material index match.
                for (int subIndex = 0; subIndex < mesh.subMeshCount; subIndex++)
                {
                    //// i番目
                    int[] triangleIndex = mesh.GetTriangles(subIndex);
                    if (triangleIndex.Contains(i))
                    {
                        meshIndex = subIndex;
                        break;
                    }
                }

                if (meshIndex >= 0)
                {
                    if (materials[meshIndex].mainTexture is Texture2D tex)
                    {
                        // Texel coordinates are truncated toward zero; GetPixel needs a readable
                        // texture, which is why LoadImage passes IsTextureReadable on.
                        int width = (int)(tex.width * uvX);
                        int height = (int)(tex.height * uvY);

                        var gettingColor = (tex as Texture2D).GetPixel(width, height);
                        color32 = gettingColor;
                        // A pixel below the alpha limit does not end the search; the next quad is
                        // tried, and color32 keeps the last sampled color even when false is
                        // returned.
                        if (color32.a >= limitAlpha)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void CreateCompositedTexture(float texscale)
        {
            // Resets reserveCompositeDestroy as well, so a release queued by ClearObject does not
            // remove the texture built here.
            DestroyComposite();

            if (this.AtxFileInfo == null)
            {
                return;
            }

            compositedTexture = new CsGraphicRenderTexture();
            // Sized from the bounding box times the scale, truncated to whole pixels; a 401 by 300
            // box at 0.5 gives 200 by 150.
            compositedTexture.CreateRenderTexture((int)(boundingBox.width * texscale), (int)(boundingBox.height * texscale));

            // The vertex extents, not the stored bounding box, place the camera and shape the
            // final quad.
            Rect bbox = GetBoundingBoxFromVertex();

            CompositeCameraObject = CreateCompositeCamera(bbox, texscale);
            CompositeRendererObject = CreateCompositeRenderer();

            // Renders once, right away; the texture is not refreshed afterwards.
            CompositeRender(CompositeCameraObject);

            SwitchToCompositedTexture(bbox, texscale);
        }

        private GameObject CreateCompositeCamera(Rect bbox, float texscale)
        {
            if (this.AtxFileInfo == null)
            {
                return null;
            }

            GameObject cameraObject = new GameObject("CompositeCamera");
            var cam = cameraObject.AddComponent<Camera>();

            cam.orthographic = true;
            // Half the texture height scaled back to world units; a 150-pixel texture at 0.5 gives
            // 150, so the view spans 300 units vertically.
            cam.orthographicSize = compositedTexture.renderTexture.height * (1f / texscale) / 2.0f;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color32((byte)0, (byte)0, (byte)0, (byte)0);

            var pos = OwnerGraphic.BaseGameObject.transform.position;
            // Clips one unit on either side of the owner's Z, where CreateCompositeRenderer places
            // the source mesh.
            cam.nearClipPlane = pos.z - 1.0f;
            cam.farClipPlane = pos.z + 1.0f;

            //// 規定のレイヤー以外は見えない様にする
            cam.cullingMask = CullingMask.GetMask(CullingMask.Layer.AtxComposite);

            //// レンダリング先はテクスチャ
            cam.targetTexture = compositedTexture.renderTexture;

            //// バウンディングの中心点にカメラをもってくる必要がある
            Vector2 bboxSize = AtxFileInfo.BoundingBox.size;

            cameraObject.transform.position = new Vector3(
                bbox.x + (bboxSize.x / 2.0f),
                bbox.y + (bboxSize.y / 2.0f),
                0.0f
                );

            return cameraObject;
        }

        private GameObject CreateCompositeRenderer()
        {
            if (this.AtxFileInfo == null)
            {
                return null;
            }

            GameObject meshObject = new GameObject("CompositeMesh");
            var re = meshObject.AddComponent<MeshRenderer>();

            //// メッシュ作成と割り当て
            Mesh mesh = CreateMesh(this.AtxFileInfo);

            var filter = meshObject.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;

            //// カメラ（コンポジットレンダラー用）のレイヤーに属させて
            //// 本体では表示されないようにする
            meshObject.layer = 11;

            //// 本体位置と揃えておく
            var pos = OwnerGraphic.BaseGameObject.transform.position;
            meshObject.transform.position = new Vector3(0, 0, pos.z);

            //// テクスチャ・マテリアルの作成
            var flip = this.AtxFileInfo.imageFlipAttribute as ImageFlipAttribute;
            AtxMeshGroup.TextureSet[] textures = this.AtxFileInfo.TextureSets;

            // Refreshes the shared bounding box and rectangle list from the file info.
            boundingBox = this.AtxFileInfo.BoundingBox;
            rectangleList = this.AtxFileInfo.RectangleList;

            Material[] materials = new Material[this.AtxFileInfo.TextureCount];

            int n = 0;
            foreach (var tex in textures)
            {
                foreach (var texIndex in tex.TextureIndexList)
                {
                    // Builds its own materials through GetMaterial, since the main renderer's
                    // materials are released once the composite takes over.
                    GetMaterial(flip, true, texIndex.blendMode, out materials[n]);

                    var atxFileInfo2 = this.AtxFileInfo.atxImage as AtxImage;
                    if (atxFileInfo2 != null)
                    {
                        materials[n].mainTexture = atxFileInfo2.texture2D[texIndex.textureNo];
                    }
                    n++;
                }
            }

            re.materials = materials;

            return meshObject;
        }

        private void CompositeRender(GameObject cam)
        {
            if (compositedTexture != null)
            {
                //// カメラを取って、Rendして
                Camera camComponent = cam.GetComponent<Camera>();
                if (camComponent != null)
                {
                    // Renders immediately into the target texture instead of waiting for the
                    // camera's normal frame render.
                    camComponent.Render();
                }
            }
        }

        private void DestroyComposite()
        {
            if (CompositeCameraObject != null)
            {
                Destroy(CompositeCameraObject);
                CompositeCameraObject = null;
            }

            if (CompositeRendererObject != null)
            {
                // The renderer's material is destroyed before its object.
                MeshRenderer re = CompositeRendererObject.GetComponent<MeshRenderer>();
                if (re != null)
                {
                    if (re.material != null)
                    {
                        Destroy(re.material);
                        re.material = null;
                    }
                }

                Destroy(CompositeRendererObject);
                CompositeRendererObject = null;
            }

            if (compositedTexture != null)
            {
                // Clears, then disposes, the render texture wrapper.
                compositedTexture.ClearGraphic();
                compositedTexture.Dispose();
                compositedTexture = null;
            }

            reserveCompositeDestroy = false;
        }

        private void SwitchToCompositedTexture(Rect bbox, float texscale)
        {
            //// メッシュ作成と割り当て
            Mesh mesh = CreateCompositeMesh(bbox, texscale);

            // The child's filter and renderer are swapped in place, so the same renderer object
            // now shows the composite quad.
            var filter = rendererObject.GetComponent<MeshFilter>();
            if (filter != null)
            {
                filter.mesh = mesh;
            }

            //// マテリアルを割り当てる
            var renderer = rendererObject.GetComponent<MeshRenderer>();

            //// マテリアル設定
            //// 通常のマテリアルは開放（512✕512×４だそうで）
            ReleaseMaterials();

            Material mat;

            GetCompositeMaterial(out mat);
            mat.mainTexture = compositedTexture.renderTexture;

            // One material is enough because the quad has a single submesh.
            Material[] materials = new Material[1];
            materials[0] = mat;

            renderer.materials = materials;
        }

        private void ReleaseMaterials()
        {
            if (materials != null)
            {
                foreach (Material mat in materials)
                {
                    if (mat != customMaterial)
                    {
                        Destroy(mat);
                    }
                }
                materials = null;
            }
        }

        private Mesh CreateCompositeMesh(Rect bbox, float texscale)
        {
            if (compositedTexture == null)
            {
                return null;
            }

            if (rendererObject == null)
            {
                return null;
            }

            Mesh mesh = new Mesh();

            //// mesh
            boundingBox = this.AtxFileInfo.BoundingBox;
            // Read but not used in the quad below.
            Vector2 offset = this.AtxFileInfo.Anchor;

            Vector3[] vertices = new Vector3[4];
            // Vertices 0 and 1 are the min and max corners, matching the four-vertex group layout
            // that TryGetPixel expects.
            vertices[0].x = bbox.xMin;
            vertices[0].y = bbox.yMin;
            vertices[0].z = 0.0f;
            vertices[1].x = bbox.xMax;
            vertices[1].y = bbox.yMax;
            vertices[1].z = 0.0f;
            vertices[2].x = bbox.xMax;
            vertices[2].y = bbox.y;
            vertices[2].z = 0.0f;
            vertices[3].x = bbox.xMin;
            vertices[3].y = bbox.yMax;
            vertices[3].z = 0.0f;

            float texSize = 1.0f / texscale;

            // Texture size in world units; with a 200 by 150 texture at 0.5, w = 400 and h = 300.
            float w = compositedTexture.renderTexture.width * texSize;
            float h = compositedTexture.renderTexture.height * texSize;
            // Centres the vertex box inside the texture area; for a 380-wide box in w = 400, hw =
            // 10, so U runs from 0.025 to 0.975.
            float hw = (w - bbox.width) / 2.0f;
            float hh = (h - bbox.height) / 2.0f;
            float right = hw + bbox.width;
            float bottom = hh + bbox.height;

            Vector2[] uv = new Vector2[4];
            uv[0].x = hw / w;
            uv[0].y = hh / h;
            uv[1].x = right / w;
            uv[1].y = bottom / h;
            uv[2].x = right / w;
            uv[2].y = hh / h;
            uv[3].x = hw / w;
            uv[3].y = bottom / h;

            int[] triangles = new int[]
            {
                0, 3, 1,
                0, 1, 2
            };

            // 登録
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;

            // The bounds are set from the file's bounding box rather than recalculated from the
            // four vertices.
            mesh.bounds = new Bounds(boundingBox.min, boundingBox.size);
            mesh.RecalculateNormals();

            return mesh;
        }

        private Rect GetBoundingBoxFromVertex()
        {
            if (this.AtxFileInfo == null)
            {
                return Rect.zero;
            }

            if (this.AtxFileInfo.Vertices == null)
            {
                return Rect.zero;
            }

            // Starts at the extreme float values so the first vertex sets all four edges.
            float leftmost = float.MaxValue;
            float topmost = float.MaxValue;
            float rightmost = float.MinValue;
            float bottommost = float.MinValue;

            foreach (var v in this.AtxFileInfo.Vertices)
            {
                leftmost = Mathf.Min(leftmost, v.x);
                topmost = Mathf.Min(topmost, v.y);
                rightmost = Mathf.Max(rightmost, v.x);
                bottommost = Mathf.Max(bottommost, v.y);
            }

            // Y grows from topmost to bottommost here, so the rect's position is its lowest Y
            // corner.
            return new Rect(leftmost, topmost, rightmost - leftmost, bottommost - topmost);
        }

        private void LockAtx()
        {
            if (this.AtxFileInfo != null)
            {
                // The flag keeps Lock and Unlock paired, so repeated calls take or release at most
                // one lock on the image.
                if (this.lockedAtx == false)
                {
                    var atxFileInfo2 = this.AtxFileInfo.atxImage as AtxImage;
                    if (atxFileInfo2 != null)
                    {
                        atxFileInfo2.Lock();
                        this.lockedAtx = true;
                    }
                }
            }
        }

        private void UnlockAtx()
        {
            if (this.AtxFileInfo != null)
            {
                // Releases only a lock this instance took; the flag stays set if the image cannot
                // be reached.
                if (this.lockedAtx)
                {
                    var atxFileInfo2 = this.AtxFileInfo.atxImage as AtxImage;
                    if (atxFileInfo2 != null)
                    {
                        atxFileInfo2.Unlock();
                        this.lockedAtx = false;
                    }
                }
            }
        }

        public override void Sleep()
        {
            if (subRenderer != null)
            {
                // Sleep and Resume affect only the sub-renderer; the main mesh renderer is left as
                // is.
                subRenderer.Sleep();
            }
        }

        public override void Resume()
        {
            if (subRenderer != null)
            {
                subRenderer.Resume();
            }
        }
    }
}
