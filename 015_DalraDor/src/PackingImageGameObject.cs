/*
 * Draws a set of registered mesh containers with Graphics.DrawMesh, one draw per submesh, each
 * using a material cached per texture. AddMeshContainer, UpdateMeshContainer and
 * EraseMeshContainer maintain a dictionary of nodes keyed by id; a node's materials are built when
 * it is added, or later when its update flag is seen during rendering. Materials come from two
 * caches, one for stencil meshes and one for non-stencil meshes, so nodes that share a texture
 * share a material. Rendering runs in LateUpdate unless RenderingNow already ran since the
 * previous LateUpdate, and it invalidates the owner's parent plane when something changed.
 * ClearObject destroys the children and every cached material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
    public class PackingImageGameObject : MonoBehaviour
    {
        public IReadOnlyList<RectInt> RectangleList => this.rectangleList;
        public List<LayoutInfo.AttributeInfo> Attribute { get; private set; }

        List<RectInt> rectangleList = new List<RectInt>();
        Dictionary<int, Node> meshList = new Dictionary<int, Node>();

        /// <summary>
        /// Caches keyed by texture, holding one material per texture in each; their materials are
        /// destroyed only in ClearObject.
        /// </summary>
        Dictionary<Texture2D, Material> materialList = new Dictionary<Texture2D, Material>();
        Dictionary<Texture2D, Material> materialNoStencilList = new Dictionary<Texture2D, Material>();

        /// <summary>
        /// Resource names under Materials/ used on a cache miss; SetMaterial replaces them.
        /// </summary>
        string stencilMaterialName = "FesCommonImageMaterial";
        string nonStencilMaterialName = "FesCommonImageNoStencilMaterial";

        CsGraphic OwnerGraphic;

        public int orderInLayer = 0;

        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// 描画タイミングがLateUPdate迄ずれ込むので抜けられた時の対策(要望対策)
        /// レンダリングする必要なければレンダリングしない。
        /// </summary>
        private void LateUpdate()
        {
            //LateUpdateが先に来る時はreturn
            if (this.stillRendering == false)
            {
                // Skips one LateUpdate after RenderingNow, so a frame that already rendered early
                // does not draw the meshes twice.
                Rendering();
            }
            // Reset on every LateUpdate, so the skip lasts for one call only.
            this.stillRendering = false;
        }
        bool stillRendering;

        public void RenderingNow()
        {
            //これを有効にすると演出の処理がおかしくなる
            //先行レンダリングし、LateUpdateで二重レンダリングすると、もたつく様になる
            Rendering();
            // If this runs after LateUpdate, the flag suppresses the next frame's LateUpdate
            // rendering instead.
            this.stillRendering = true;
            Debug.Log("RenderingNow");
        }

        public void Initialize(CsGraphic cg)
        {
            this.OwnerGraphic = cg;
        }

        public void ClearObject()
        {
            //子オブジェクトを破棄
            this.rectangleList.Clear();
            foreach (var i in this.transform)
            {
                GameObject.Destroy(((Transform)i).gameObject);
            }

            // Materials in node.materials are the shared cached ones, and they are destroyed here.
            // Both material lists are then also destroyed and cleared.
            foreach (var n in this.meshList.Values)
            {
                if(n.mesh != null)
                {
                    n.mesh.ClearGraphic();
                }
                if(n.materials != null)
                {
                    foreach(var m in n.materials)
                    {
                        GameObject.Destroy(m);
                    }
                }
            }

            this.meshList.Clear();

            if (this.materialList != null)
            {
                foreach (var m in this.materialList.Values)
                {
                    GameObject.Destroy(m);
                }
                this.materialList.Clear();
            }

            if (this.materialNoStencilList != null)
            {
                foreach (var m in this.materialNoStencilList.Values)
                {
                    GameObject.Destroy(m);
                }
                this.materialNoStencilList.Clear();
            }

            this.gameObject.name = "Cleared Image";

            //リソースを開放
            SystemResource.Instance.ResourceRelease();
        }

        bool preInvaridate = false;

        //メッシュの登録
        public void AddMeshContainer(int id, float pri,CsGraphicMeshContainer cg)
        {
            // A null container is ignored.
            if (cg != null)
            {
                if (this.meshList.ContainsKey(id) == false)
                {
                    // A new id gets its colour and materials right away.
                    Node n = new Node();
                    n.priority = pri;
					n.mesh = cg;
                    n.propertyBlock.Clear();
                    n.propertyBlock.SetColor("_Color", cg.Status.Color);
                    this.UpdateMaterial(n);

                    this.meshList.Add(id, n);
                }
                else
                {
                    // An existing id only has its priority and container swapped; its materials
                    // are rebuilt only after UpdateMeshContainer marks it.
                    var n = this.meshList[id];
                    n.priority = pri;
					n.mesh = cg;
                }
            }
        }

        public void SetMaterial(string stencil, string nonstencil)
        {
            // Only materials created after this call use the new names; cached materials keyed by
            // texture stay as they are.
            this.stencilMaterialName = stencil;
            this.nonStencilMaterialName = nonstencil;
        }

        //マテリアルの更新
        private void UpdateMaterial(Node node)
        {
            // With no textures, the node's materials are left unchanged, and Rendering skips any
            // node whose materials are null.
            if(node.mesh.Textures == null)
            {
                //テクスチャが未設定なので中断
                return;
            }

            int num = node.mesh.Textures.Length;

            // The array is reallocated only when the texture count changes.
            if (node.materials == null || node.materials.Length != num)
            {
                node.materials = new Material[num];
            }

            Rect cliprect = Rect.zero;

            if(OwnerGraphic != null)
            {
                cliprect = OwnerGraphic.GetLinkPlaneRect();
            }

            Vector4 c = Vector4.zero;

            // A zero rect leaves c at zero, so _ClipRect is not set; Rect (10, 20, 100, 50) gives
            // c = (10, 20, 110, 70).
            if(cliprect != Rect.zero)
            {
                c = new Vector4(cliprect.xMin, cliprect.yMin, cliprect.xMax, cliprect.yMax);
            }

            var matlist = materialList;

            //ステンシルがかかっていないものは別物
            if(node.mesh.enableStencil == false)
            {
                matlist = this.materialNoStencilList;
            }

            for (int i = 0; i < num; i++)
            {
                // A cache hit reuses the material as it was created, including the clip rect in
                // effect at that time.
                if (matlist.ContainsKey(node.mesh.Textures[i]) == false)
                {
                    Material mat;
                    if(node.mesh.enableStencil == true)
                    {
                        mat = Material.Instantiate<Material>((Resources.Load("Materials/" + stencilMaterialName) as Material));
                    }
                    else
                    {
                        mat = Material.Instantiate<Material>((Resources.Load("Materials/" + nonStencilMaterialName) as Material));
                    }
                    mat.mainTexture = node.mesh.Textures[i];
                    // -1 makes the material use its shader's render queue.
                    mat.renderQueue = -1;
                    if (c != Vector4.zero)
                    {
                        mat.SetVector("_ClipRect", c);
                    }
                    matlist.Add(node.mesh.Textures[i], mat);
                }
                node.materials[i] = matlist[node.mesh.Textures[i]];
            }

            // The colour goes into the per-node property block, so nodes that share a material
            // still get their own colour.
            node.propertyBlock.SetColor("_Color", node.mesh.Status.Color);
        }

        //メッシュの削除
        public void EraseMeshContainer(int id)
        {
            // Removing a node does not destroy its materials; they stay in the caches until
            // ClearObject.
            if (this.meshList.ContainsKey(id) == true)
            {
                this.meshList.Remove(id);
            }
        }

        public void UpdateMeshContainer(int id)
        {
			if (this.meshList.ContainsKey(id) == true)
			{
                // The flag is acted on in the next Rendering pass.
                this.meshList[id].update = true;
			}
        }

        /// <summary>
        /// レイヤー内のプレーンを変更
        /// </summary>
        /// <param name="pl"></param>
        public void ChangePlane(CsPlane pl)
        {

        }

        class Node
        {
            public float priority;
            public CsGraphicMeshContainer mesh;
            public bool update;
            public Material[] materials;
            public MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        }

        /// <summary>
        /// アトリビュート取得
        /// </summary>
        /// <param name="atxFileInfo"></param>
        private void GetAttribute(AtxFileInfo atxFileInfo)
        {
            this.Attribute = atxFileInfo.atxImage.GetAttributeInfoList();
        }

        public void SetRenderingOrder(int order)
        {
            this.orderInLayer = order;
        }

        void Rendering()
        {
            // Nothing is drawn unless the owner is a CsGraphicMeshPacking.
            var mesh = this.OwnerGraphic as CsGraphicMeshPacking;
            if (mesh != null)
            {
                // Non-short-circuit OR of the owner's mesh-changed flag and preInvaridate.
                bool invaridate = mesh.updateMesh | this.preInvaridate;

                //表示レイヤー(3D空間の背景だと、デフォルトが入った状態で表示を採取る。)
                int layer = LayerMask.NameToLayer("Default");

                Matrix4x4 basematrix = transform.localToWorldMatrix;

                foreach (var node in this.meshList.Values)
                {
                    //画像更新を含む時無効にする。
                    if (node.update == true)
                    {
                        this.UpdateMaterial(node);
                        node.update = false;
                        invaridate = true;
                    }

                    //モデル情報で表示する時
                    if (node.mesh.Status.IsDisplay == true && node.materials != null)
                    {
                        // The container's matrix is applied first, then this object's
                        // local-to-world matrix; submesh i is drawn with material i, and therefore
                        // with texture i.
                        Matrix4x4 ss = basematrix * node.mesh.matrix;
                        {
                            //広域命令
                            for (int i = 0; i < node.materials.Length; i++)
                            {
                                //マテリアルを変えながら、順次命令をセットする。
                                Graphics.DrawMesh(node.mesh.modelMesh, ss, node.materials[i], layer, null, i, node.propertyBlock);
                            }
                        }
                    }
                }

                // Any change in this pass invalidates the parent plane and clears the owner's
                // flag, so the next pass does not repeat the invalidation.
                if (invaridate == true)
                {
                    var plane = mesh.ParentLayer as CsPlane;
                    if(plane != null)
                    {
                        plane.Invalidate();
                    }
                    mesh.updateMesh = false;
                    this.preInvaridate = false;
                }
            }
        }
    }
}
