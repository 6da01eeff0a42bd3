/*
 * Shows a captured RenderTexture as a centred quad whose material is chosen by render mode, and
 * lets its colour, alpha, shader levels and blend factors be changed afterwards. Initialize ties
 * the object to its CsCapturePlane and parents it under the layer's object. SetTexture builds the
 * quad once, and on each call it puts in a new material copy and destroys the previous one. The
 * setters that touch the material go through the renderer that SetTexture fetches, so they rely on
 * SetTexture having run first.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace DalraDor
{
    public class PlaneCaptureGameObject : CsMeshRenderer
    {
        CsCapturePlane OwnerPlane;

        /// <summary>
        /// Kept here so that SetAlpha can change only the alpha and then send the whole colour
        /// again.
        /// </summary>
        private Color32 Color = new Color32((byte)255, (byte)255, (byte)255, (byte)255);
        MeshRenderer meshRenderer;
        CsCapturePlane.RenderMode renderMode;
        CsCapturePlane.BlurMode blurMode;
        CsPlaneBase.BlendMode blendMode;
        /// <summary>
        /// Set once the quad is built, so later SetTexture calls only replace the material and
        /// leave the mesh sized to the first texture.
        /// </summary>
        bool makeMesh = false;

        //マテリアル
        Material instantiateMaterial;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        public void Initialize(CsCapturePlane plane)
        {
            OwnerPlane = plane;
            SetHierarchy();
        }

        /// <summary>エディター用の名前</summary>
        public void SetName()
        {
            name = "PlaneCapture : " + OwnerPlane.KeyName;
        }

        /// <summary>エディター用オブジェクトの階層</summary>
        public void SetHierarchy()
        {
            //親の PlaneBaseGameObject に登録
            var parent = OwnerPlane.ParentLayer;
            // With no parent layer, the object stays where it is in the hierarchy.
            if (parent == null) return;

            GameObject go = parent.BaseGameObject;
            gameObject.transform.SetParent(go.transform, false);
        }

        public void Dispose()
        {
            //マテリアル破棄
            if (meshRenderer != null && meshRenderer.material != null)
            {
                // The renderer's material copy is destroyed separately from the GameObject.
                Destroy(meshRenderer.material);
            }
            Destroy(gameObject);
        }

        public void SetTexture(CsCapturePlane.RenderMode mode, RenderTexture tex, Texture2D mask)
        {
            // The halves come from integer division before conversion to float. For example,
            // 1280x720 gives 640 and 360, so the quad spans -640..640 by -360..360 around the
            // object's origin. An odd width such as 1281 also gives 640, so x then runs from -640
            // to 641.
            float w2 = tex.width / 2;
            float h2 = tex.height / 2;

            this.renderMode = mode;

            if (!makeMesh)
            {
                Mesh mesh = this.gameObject.GetComponent<MeshFilter>().mesh;
                Vector3[] mesh_vertices = new Vector3[4];

                mesh_vertices[0].x = 0f - w2;
                mesh_vertices[0].y = 0f - h2;
                mesh_vertices[0].z = 0f;
                mesh_vertices[1].x = tex.width - w2;
                mesh_vertices[1].y = tex.height - h2;
                mesh_vertices[1].z = 0f;
                mesh_vertices[2].x = tex.width - w2;
                mesh_vertices[2].y = 0f - h2;
                mesh_vertices[2].z = 0f;
                mesh_vertices[3].x = 0f - w2;
                mesh_vertices[3].y = tex.height - h2;
                mesh_vertices[3].z = 0f;
                mesh.vertices = mesh_vertices;

                // The UV corners match the vertices: vertex 0 at the bottom left takes (0,0) and
                // vertex 1 at the top right takes (1,1), so the texture is drawn upright and fills
                // the quad.
                Vector2[] mesh_uv = new Vector2[4];
                mesh_uv[0].x = 0f;
                mesh_uv[0].y = 0f;
                mesh_uv[1].x = 1f;
                mesh_uv[1].y = 1f;
                mesh_uv[2].x = 1f;
                mesh_uv[2].y = 0f;
                mesh_uv[3].x = 0f;
                mesh_uv[3].y = 1f;
                mesh.uv = mesh_uv;

                // The two triangles (0,3,1) and (0,1,2) share the diagonal from bottom left to top
                // right and together cover the whole quad.
                int[] mesh_triangles = new int[6]
                {
                    0,
                    3,
                    1,
                    0,
                    1,
                    2
                };
                mesh.triangles = mesh_triangles;
                // The bounds are set to the texture size around the origin, matching the vertices,
                // so culling sees the full quad.
                mesh.bounds = new Bounds(Vector3.zero, new Vector3((float)tex.width, (float)tex.height));
                mesh.RecalculateNormals();

                makeMesh = true;
            }

            meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
            // Each mode loads its material from Resources and uses an Instantiate copy, so
            // property changes do not reach the shared asset. Any mode not listed falls back to
            // the Rdraw material.
            switch (renderMode)
            {
                case CsCapturePlane.RenderMode.Normal:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/PlaneMaterial") as Material);
                        meshRenderer.material.mainTexture = tex;
                        break;
                    }
                case CsCapturePlane.RenderMode.Rdraw:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/RdrawMaterial") as Material);
                        meshRenderer.material.mainTexture = tex;
                        break;
                    }
                case CsCapturePlane.RenderMode.Rwipe:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/RwipeMaterial") as Material);
                        // Rwipe takes the mask as a second texture, _MaskTex, alongside the
                        // captured image.
                        meshRenderer.material.SetTexture("_MainTex", tex);
                        meshRenderer.material.SetTexture("_MaskTex", mask);
                        break;
                    }
                case CsCapturePlane.RenderMode.RfmosMosaic:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/RfmosMosaicMaterial") as Material);
                        meshRenderer.material.mainTexture = tex;
                        break;
                    }
                case CsCapturePlane.RenderMode.RfmosBlur:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/RfmosBlurMaterial") as Material);
                        meshRenderer.material.mainTexture = tex;
                        break;
                    }
                case CsCapturePlane.RenderMode.Blur:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/ImageBlurMaterial") as Material);
                        meshRenderer.material.mainTexture = tex;
                        break;
                    }
                default:
                    {
                        meshRenderer.material = Instantiate(Resources.Load("Materials/RdrawMaterial") as Material);
                        meshRenderer.material.mainTexture = tex;
                        break;
                    }
            }

            // The previous call's copy is destroyed only after the new one is assigned. This means
            // the renderer never holds a destroyed material, and repeated calls leave only one
            // copy.
            if (instantiateMaterial != null)
            {
                //immediately はちょっと乱暴過ぎる
                Destroy(instantiateMaterial);   //あらかじめ Instantiate されたであろうマテリアルを破棄
            }
            instantiateMaterial = meshRenderer.material;

            var reso = SingletonClass<SystemData>.Instance.ScreenResolution;
            gameObject.transform.localPosition = new Vector3(0, 0, 5);
        }

        public override void SetColor(Color32 color)
        {
            Color = color;
            meshRenderer.material.color = Color;
        }

        public void SetAlpha(byte alpha)
        {
            Color.a = alpha;
            meshRenderer.material.color = Color;
        }
        public void SetAlpha(float alpha)
        {
            // Expects a value from 0 to 1; the product is truncated, so 0.5 gives 127.
            Color.a = (byte)(255 * alpha);
            meshRenderer.material.color = Color;
        }

        public void SetLevel(float lv)
        {
            // Only has an effect when the shader reads _Level; SetBlurLevel works the same way
            // with _Blur.
            meshRenderer.material.SetFloat("_Level", lv);
        }

        public void SetBlurMode(CsCapturePlane.BlurMode mode)
        {
            blurMode = mode;
        }

        public void SetBlurLevel(float level)
        {
            meshRenderer.material.SetFloat("_Blur", level);
        }

        public void SetActive(bool active)
        {
            this.gameObject.SetActive(active);
        }

        public void SetBlendMode(CsPlaneBase.BlendMode mode)
        {
            //Rdraw以外はブレンドメソッドをかけない
            if (this.renderMode != CsCapturePlane.RenderMode.Rdraw) return;

            float srcFactor, dstFactor;
            // Each mode maps to a fixed pair of numbers that is written to the shader's _SrcFactor
            // and _DstFactor. Any mode not listed uses the same pair as Normal.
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

            meshRenderer.material.SetFloat("_SrcFactor", srcFactor);
            meshRenderer.material.SetFloat("_DstFactor", dstFactor);
            blendMode = mode;
        }
    }
}
