/*
 * Adds off-screen render effects to a graphic's plane. Each sub-renderer creates orthographic
 * cameras under the plane's VRAM object that render chosen layers into square power-of-two render
 * textures. It then shows those textures on quads placed at the plane's mask object, using blur or
 * mask materials. SubRenderer supplies the lifecycle: Create builds every object, Invalidate
 * re-renders, Sleep releases GPU objects, and Resume rebuilds them and reapplies the stored
 * sorting order and enable flag. ImageBlur chains three passes through layers 8, 9 and 10 and
 * spreads its rendering over frames driven by Update. ImageBlur2 and ImageMask use a single camera
 * and render as soon as Invalidate is called.
 */
using UnityEngine;

namespace DalraDor
{
    #region Mask ImageBlur

    /// <summary>
    /// Three-pass blur in which each pass's quad sits on the layer the next camera culls to, so
    /// camera 1 captures the quad that shows texture 0 and camera 2 captures the quad that shows
    /// texture 1.
    /// </summary>
    internal class ImageBlur : SubRenderer
    {
        /// <summary>
        /// The five arrays are indexed by pass. Camera i renders into texture i, and quad i shows
        /// texture i through renderer i.
        /// </summary>
        public GameObject[] blurCameraGameObject = new GameObject[3];
        public Camera[] blurCamera = new Camera[3];
        public RenderTexture[] blurTexture = new RenderTexture[3];
        public GameObject[] blurRenderGameObject = new GameObject[3];
        public MeshRenderer[] blurRenderer = new MeshRenderer[3];

        /// <summary>
        /// Blur strength, passed as "_Blur" to the first two pass materials only.
        /// </summary>
        private float Level;

        /// <summary>
        /// Frames of rendering still pending: Invalidate arms it at 2 and each Update that renders
        /// decrements it.
        /// </summary>
        private int renderCounter;
        /// <summary>
        /// Textures are allocated at half the power-of-two plane size, and CreateMesh multiplies by
        /// this again to get back to plane units.
        /// </summary>
        private const int SCALE = 2;

        public ImageBlur(CsGraphic cg, float level)
            : base(cg)
        {
            Level = level;
        }

        public override void Dispose()
        {
            Release();
        }

        public override void Create()
        {
            // With no CsPlane link there is no VRAM object to parent to, so nothing is built and
            // the arrays stay null.
            if (OwnerGraphic.GetLinkPlane() as CsPlane == null)
            {
                return;
            }

            // Order matters: CreateMesh reads blurTexture and blurCamera, and CreateMaskRenderer
            // adds components to the quads CreateMesh made.
            CreateCamera();
            CreateTexture();
            CreateMesh();
            CreateMaskRenderer();

            // Camera 0 sees layer 8, camera 1 sees layer 9 and camera 2 sees layer 10.
            blurCamera[0].cullingMask = 1 << 8;
            blurCamera[1].cullingMask = 1 << 9;
            blurCamera[2].cullingMask = 1 << 10;

            // Quad 0 feeds camera 1 and quad 1 feeds camera 2. Quad 2 keeps layer 0, which none of
            // these three cameras render.
            blurRenderGameObject[0].layer = 9;
            blurRenderGameObject[1].layer = 10;
        }

        public override void Update()
        {
            // The deferred rendering armed by Invalidate happens here, one pass chain per call.
            _Invalidate();
        }

        public override void ChangePlane()
        {
            if (OwnerGraphic.GetLinkPlane() as CsPlane == null)
            {
                return;
            }

            // The cameras, textures and quads depend on the plane's objects and size, so they are
            // rebuilt from scratch for the new plane.
            Release();
            Create();
        }

        private void CreateCamera()
        {
            var plane = OwnerGraphic.GetLinkPlane() as CsPlane;
            if (plane == null)
            {
                return;
            }
            
            for (int i = 0; i < 3; ++i)
            {
                var go = new GameObject(string.Format("BlurCamera{0}", i));

                blurCamera[i] = go.AddComponent<Camera>();
                blurCamera[i].orthographic = true;
                blurCamera[i].clearFlags = CameraClearFlags.SolidColor;
                blurCamera[i].backgroundColor = new Color32(0, 0, 0, 0);
                // A negative near plane on an orthographic camera also captures objects slightly
                // behind the camera's z.
                blurCamera[i].nearClipPlane = -1f;
                blurCamera[i].farClipPlane = 1000f;
                blurCamera[i].allowHDR = false;
                
                // worldPositionStays is false so the localPosition set next is relative to the
                // VRAM object.
                go.transform.SetParent(plane.PlaneVramGameObject.transform, false);

                var size = OwnerGraphic.GetLinkPlaneSize();
                // Centers the camera on the plane, whose y runs downward: an 800x600 plane puts
                // the camera at (400, -300, 0).
                go.transform.localPosition = new Vector3(size.x / 2, -size.y / 2, 0f);
                
                blurCameraGameObject[i] = go;
            }
        }

        private void CreateTexture()
        {
            var size = OwnerGraphic.GetLinkPlaneSize();

            // Rounds each side up to a power of two, halves it, then makes the texture square on
            // the larger side. For 800x600 that gives 1024x1024, then 512x512. For 1280x720 it
            // gives 2048x1024, then 1024x512, then 1024x1024.
            int width = 1, height = 1;

            while (width < (int)size.x)
            {
                width = width << 1;
            }

            while (height < (int)size.y)
            {
                height = height << 1;
            }

            width /= SCALE;
            height /= SCALE;
            
            if (width >= height) height = width;
            else width = height;

            // All three passes share one size, with a 16-bit depth buffer each.
            blurTexture[0] = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
            blurTexture[1] = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
            blurTexture[2] = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
        }

        private void CreateMesh()
        {
            var plane = OwnerGraphic.GetLinkPlane() as CsPlane;
            if (plane == null)
            {
                return;
            }

            for (int i = 0; i < 3; ++i)
            {
                blurRenderGameObject[i] = new GameObject(string.Format("BlurRenderer{0}", i));
                blurRenderGameObject[i].transform.SetParent(plane.PlaneVramGameObject.transform, false);
                // The quad takes the mask object's world position, then its local z is pushed to
                // 100 in front of the cameras, which sit at local z 0.
                blurRenderGameObject[i].transform.position = plane.PlaneVramMaskGameObject.transform.position;

                var pos = blurRenderGameObject[i].transform.localPosition;
                pos.z = 100f;
                blurRenderGameObject[i].transform.localPosition = pos;

                // Converts the texture back to plane units: a 512-texel side gives 1024 units, and
                // orthographicSize 512 makes the square view 1024 units high, so each texel covers
                // 2 units.
                float width = blurTexture[i].width * SCALE;
                float height = blurTexture[i].height * SCALE;
                blurCamera[i].targetTexture = blurTexture[i];
                blurCamera[i].orthographicSize = height / 2f;

                // The quad is sized from the mask object's local scale, not from the texture.
                var grSize = plane.PlaneVramMaskGameObject.transform;
                float w = grSize.localScale.x;
                float h = grSize.localScale.y;
                float halfW = w / 2;
                float halfH = h / 2;
                
                var mesh = blurRenderGameObject[i].AddComponent<MeshFilter>().mesh;
                
                // Corners in order: bottom-left, top-right, bottom-right, top-left. The uv and
                // triangle arrays below follow this order.
                var vertices = new Vector3[]
                {
                    new Vector3(-halfW, -halfH, 0),
                    new Vector3(+halfW, +halfH, 0),
                    new Vector3(+halfW, -halfH, 0),
                    new Vector3(-halfW, +halfH, 0)
                };
                mesh.vertices = vertices;
                
                var uv = new Vector2[4];
                // Crops the centered w by h region out of the larger captured square. With width
                // 1024 and w 800, u is (1024 - 800) / 2 / 1024 = 0.109375, so u runs from 0.109375
                // to 0.890625 and spans exactly 800 units.
                var u = (width - w) / 2 / width;
                var v = (height - h) / 2 / height;
                
                uv[0].x = u;
                uv[0].y = v;
                
                uv[1].x = 1 - u;
                uv[1].y = 1 - v;
                
                uv[2].x = 1 - u;
                uv[2].y = v;
                
                uv[3].x = u;
                uv[3].y = 1 - v;
                
                mesh.uv = uv;
                
                // Two triangles, (0,3,1) and (0,1,2), cover the quad. Seen from the cameras
                // looking along +z, they wind clockwise, which Unity treats as front-facing.
                var triangles = new[] { 0, 3, 1, 0, 1, 2 };
                mesh.triangles = triangles;
                
                // Bounds are set to the quad size around its local origin.
                var bounds = new Bounds(Vector3.zero, new Vector3(w, h));
                mesh.bounds = bounds;
                
                mesh.RecalculateNormals();
            }
        }

        private void CreateMaskRenderer()
        {
            blurRenderer[0] = blurRenderGameObject[0].AddComponent<MeshRenderer>();
            // Each material is an instantiated copy, so setting _Blur, the texture and the clip
            // rect does not change the loaded asset. Release destroys these copies.
            blurRenderer[0].material = Object.Instantiate(Resources.Load("Materials/ImageBlurMaterialX") as Material);
            blurRenderer[0].material.mainTexture = blurTexture[0];
            blurRenderer[0].material.SetFloat("_Blur", Level);
            
            // The plane rectangle goes to each shader as (xMin, yMin, xMax, yMax) in _ClipRect.
            var rect = OwnerGraphic.GetLinkPlaneRect();
            var vec = new Vector4(rect.xMin, rect.yMin, rect.xMax, rect.yMax);
            blurRenderer[0].material.SetVector("_ClipRect", vec);
            
            blurRenderer[1] = blurRenderGameObject[1].AddComponent<MeshRenderer>();
            blurRenderer[1].material = Object.Instantiate(Resources.Load("Materials/ImageBlurMaterialY") as Material);
            blurRenderer[1].material.mainTexture = blurTexture[1];
            blurRenderer[1].material.SetFloat("_Blur", Level);
            blurRenderer[1].material.SetVector("_ClipRect", vec);

            blurRenderer[2] = blurRenderGameObject[2].AddComponent<MeshRenderer>();
            // The final pass uses a plain image material with no _Blur, and it only applies the
            // clip rect.
            blurRenderer[2].material = Object.Instantiate(Resources.Load("Materials/AtxImageMaterial") as Material);
            blurRenderer[2].material.mainTexture = blurTexture[2];
            blurRenderer[2].material.SetVector("_ClipRect", vec);
        }

        public override void Invalidate()
        {
            // Arms only when idle, so repeated calls while frames are pending do not extend the
            // count. One Invalidate therefore yields two rendered Update frames.
            if (renderCounter == 0) renderCounter = 2;
        }

        private void _Invalidate()
        {
            // Passes run in order 0, 1, 2 within a frame, so each camera captures the quad showing
            // the texture the previous camera has just rendered.
            if (renderCounter <= 0) return;
            
            for (int i = 0; i < 3; ++i)
            {
                if (blurCameraGameObject[i] != null)
                {
                    blurCameraGameObject[i].SetActive(true);

                    if (blurCamera[i] != null)
                    {
                        blurCamera[i].Render();
                    }

                    // The camera object is deactivated after its manual Render, whatever its state
                    // was before.
                    blurCameraGameObject[i].SetActive(false);
                }
            }
            
            // The owner graphic is invalidated after every pass chain, once for each pending
            // frame.
            OwnerGraphic.Invalidate();
            renderCounter -= 1;
        }

        public override void Enable(bool enable)
        {
            base.Enable(enable);
            // Cameras and quads are toggled together. This stores the flag in the base class first
            // so that Resume can reapply it.
            for (int i = 0; i < 3; ++i)
            {
                if (blurCameraGameObject[i] != null)
                {
                    blurCameraGameObject[i].SetActive(enable);
                }

                if (blurRenderGameObject[i] != null)
                {
                    blurRenderGameObject[i].SetActive(enable);
                }
            }
        }

        public override void SetRenderingOrder(int order)
        {
            base.SetRenderingOrder(order);
            // All three quads get the same sorting order on the "Default" sorting layer. The base
            // call records the order so that Resume can reapply it.
            if (blurRenderer[0] != null)
            {
                blurRenderer[0].sortingOrder = order;
                blurRenderer[0].sortingLayerName = "Default";
            }
            
            if (blurRenderer[1] != null)
            {
                blurRenderer[1].sortingOrder = order;
                blurRenderer[1].sortingLayerName = "Default";
            }
            
            if (blurRenderer[2] != null)
            {
                blurRenderer[2].sortingOrder = order;
                blurRenderer[2].sortingLayerName = "Default";
            }
        }

        public override void Sleep()
        {
            base.Sleep();
            // Releases every Unity object but keeps Level, the stored order and the enable flag
            // for Resume.
            Release();
        }

        public override void Resume()
        {
            base.Resume();
            // Rebuilds for the current plane. The order is reapplied only if one was ever set,
            // because -1 means unset. The enable flag is reapplied so that sleeping does not
            // change visibility.
            Create();
            if (renderingOrder != -1) SetRenderingOrder(renderingOrder);
            Enable(enable);
        }

        /// <summary>
        /// Every array slot is nulled after destruction, so a second call finds nothing to destroy
        /// and Create can fill the slots again.
        /// </summary>
        private void Release()
        {
            for (int i = 0; i < 3; ++i)
            {
                if (blurCameraGameObject[i] != null)
                {
                    Object.Destroy(blurCameraGameObject[i]);
                    blurCameraGameObject[i] = null;
                }

                blurCamera[i] = null;

                if (blurTexture[i] != null)
                {
                    blurTexture[i].Release();
                    blurTexture[i] = null;
                }

                if (blurRenderer[i] != null)
                {
                    Object.Destroy(blurRenderer[i].material);
                    Object.Destroy(blurRenderer[i]);
                    blurRenderer[i] = null;
                }

                if (blurRenderGameObject[i] != null)
                {
                    Object.Destroy(blurRenderGameObject[i]);
                    blurRenderGameObject[i] = null;
                }
            }
        }
    }

    #endregion

    #region Mask ImageBlur

    /// <summary>
    /// Single-pass blur: one camera on layer 8 renders into a full power-of-two square texture,
    /// with no halving. The quad shows it with ImageBlurMaterial, and rendering happens immediately
    /// on each Invalidate.
    /// </summary>
    internal class ImageBlur2 : SubRenderer
    {
        public GameObject blurCameraGameObject;
        public Camera blurCamera;
        public RenderTexture blurTexture;
        public GameObject blurRenderGameObject;
        public MeshRenderer blurRenderer;

        private float Level;

        public ImageBlur2(CsGraphic cg, float level)
            : base(cg)
        {
            // The strength passed to the shader is ten times the given level: a level of 0.5
            // becomes a _Blur of 5.
            Level = level * 10;
        }

        /// <summary>
        /// Destroys the camera object, frees the texture and destroys the material copy, renderer
        /// and quad object.
        /// </summary>
        public override void Dispose()
        {
            if ((blurCameraGameObject != null))
            {
                UnityEngine.Object.Destroy(blurCameraGameObject);
                blurCameraGameObject = null;
            }

            if ((blurTexture != null))
            {
                blurTexture.Release();
                blurTexture = null;
            }

            blurCamera = null;

            if ((blurRenderer != null))
            {
                UnityEngine.Object.Destroy(blurRenderer.material);
                UnityEngine.Object.Destroy(blurRenderer);
                blurRenderer = null;
            }

            if ((blurRenderGameObject != null))
            {
                UnityEngine.Object.Destroy(blurRenderGameObject);
            }
        }

        public override void Create()
        {
            // CreateMesh reads blurTexture and blurCamera, and CreateMaskRenderer uses the quad
            // object, so this order is required.
            CreateCamera();
            CreateTexture();
            CreateMesh();
            CreateMaskRenderer();

            blurCamera.cullingMask = 1 << 8;
        }

        private void CreateCamera()
        {
            var plane = OwnerGraphic.GetLinkPlane() as CsPlane;
            if (plane == null)
            {
                return;
            }
            
            var go = new GameObject("BlurCamera");

            blurCamera = go.AddComponent<Camera>();
            blurCamera.orthographic = true;
            blurCamera.clearFlags = CameraClearFlags.SolidColor;
            blurCamera.backgroundColor = new Color32(0, 0, 0, 0);
            blurCamera.nearClipPlane = -1f;
            blurCamera.farClipPlane = 1000f;
            blurCamera.allowHDR = false;

            go.transform.SetParent(plane.PlaneVramGameObject.transform, false);
            var size = OwnerGraphic.GetLinkPlaneSize();
            // Centers the camera on the plane, whose y runs downward, as in ImageBlur.
            go.transform.localPosition = new Vector3(size.x / 2, -size.y / 2, 0f);

            blurCameraGameObject = go;
        }

        private void CreateTexture()
        {
            Vector2 size = OwnerGraphic.GetLinkPlaneSize();

            // Rounds each side up to a power of two and makes the texture square on the larger
            // side, without halving: 800x600 gives 1024x1024.
            int width = 1, height = 1;

            while (width < (int)size.x)
            {
                width = width << 1;
            }

            while (height < (int)size.y)
            {
                height = height << 1;
            }

            if (width >= height) height = width;
            else width = height;

            blurTexture = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
        }

        private void CreateMesh()
        {
            var plane = OwnerGraphic.GetLinkPlane() as CsPlane;
            if (plane == null)
            {
                return;
            }

            blurRenderGameObject = new GameObject("BlurRenderer");
            blurRenderGameObject.transform.SetParent(plane.PlaneVramGameObject.transform, false);
            blurRenderGameObject.transform.position = plane.PlaneVramMaskGameObject.transform.position;

            var pos = blurRenderGameObject.transform.localPosition;
            pos.z = 100f;
            blurRenderGameObject.transform.localPosition = pos;

            // The texture is used at full scale, so a 1024 side gives orthographicSize 512 and one
            // texel per plane unit.
            float width = blurTexture.width;
            float height = blurTexture.height;
            blurCamera.targetTexture = blurTexture;
            blurCamera.orthographicSize = height / 2;

            var grSize = plane.PlaneVramMaskGameObject.transform;
            float w = grSize.localScale.x;
            float h = grSize.localScale.y;
            float halfW = w / 2;
            float halfH = h / 2;

            var mesh = blurRenderGameObject.AddComponent<MeshFilter>().mesh;
            
            var vertices = new Vector3[]
            {
                new Vector3(-halfW, -halfH, 0),
                new Vector3(+halfW, +halfH, 0),
                new Vector3(+halfW, -halfH, 0),
                new Vector3(-halfW, +halfH, 0)
            };
            mesh.vertices = vertices;

            var uv = new Vector2[4];
            // Crops the centered mask-sized region: with width 1024 and w 800, u is 0.109375 and
            // uInv is 0.890625.
            float u = (width - w) / 2 / width;
            float v = (height - h) / 2 / height;
            var uInv = 1 - u;
            var vInv = 1 - v;
            
            uv[0].x = u;
            uv[0].y = v;

            uv[1].x = uInv;
            uv[1].y = vInv;

            uv[2].x = uInv;
            uv[2].y = v;

            uv[3].x = u;
            uv[3].y = vInv;

            mesh.uv = uv;

            // Same two triangles and corner order as ImageBlur's quad.
            var triangles = new[] { 0, 3, 1, 0, 1, 2 };
            mesh.triangles = triangles;

            var bounds = new Bounds(Vector3.zero, new Vector3(w, h));
            mesh.bounds = bounds;

            mesh.RecalculateNormals();
        }

        private void CreateMaskRenderer()
        {
            blurRenderer = blurRenderGameObject.AddComponent<MeshRenderer>();
            blurRenderer.material = Object.Instantiate(Resources.Load("Materials/ImageBlurMaterial") as Material);
            blurRenderer.material.mainTexture = blurTexture;
            blurRenderer.material.SetFloat("_Blur", Level);

            var rect = OwnerGraphic.GetLinkPlaneRect();
            var vec = new Vector4(rect.xMin, rect.yMin, rect.xMax, rect.yMax);

            blurRenderer.material.SetVector("_ClipRect", vec);
        }

        public override void Invalidate()
        {
            // Renders synchronously on every call, with no deferral or frame counting.
            blurCamera.Render();
        }

        public override void SetRenderingOrder(int order)
        {
            if (blurRenderer != null)
            {
                blurRenderer.sortingOrder = order;
                blurRenderer.sortingLayerName = "Default";
            }
        }
    }

    #endregion

    #region Mask ImageMask

    /// <summary>
    /// Single-camera mask: the camera renders layer 8 into a square power-of-two texture, and a
    /// quad with ImageMaskMaterial2 shows it at the plane's mask position. Each Create step skips
    /// an object that already exists, so Create only fills in what is missing.
    /// </summary>
    internal class ImageMask : SubRenderer
    {
        public GameObject maskCameraGameObject;
        public Camera maskCamera;
        public RenderTexture maskTexture;
        public GameObject maskRenderGameObject;
        public MeshRenderer maskRenderer;

        public ImageMask(CsGraphic cg)
            : base(cg)
        {
            // Starting at 0 instead of the base's -1 means Resume always reapplies an order, even
            // if SetRenderingOrder was never called.
            this.renderingOrder = 0;
        }

        public override void Dispose()
        {
            Release();
        }

        public override void Create()
        {
            CreateCamera();
            CreateTexture();
            CreateMesh();
            CreateMaskRenderer();

            if (maskCamera != null)
            {
                maskCamera.cullingMask = 1 << 8;
            }
        }

        public override void ChangePlane()
        {
            if (OwnerGraphic.GetLinkPlane() as CsPlane == null) return;

            // Dispose nulls every field through Release, so the existence checks in the Create
            // steps do not block the rebuild.
            Dispose();
            Create();
        }
        
        private void CreateCamera()
        {
            if (maskCameraGameObject != null)
            {
                return;
            }
            
            var plane = OwnerGraphic.GetLinkPlane() as CsPlane;
            if (plane == null)
            {
                return;
            }

            var go = new GameObject("MaskCamera");

            maskCamera = go.AddComponent<Camera>();
            maskCamera.orthographic = true;
            maskCamera.clearFlags = CameraClearFlags.SolidColor;
            maskCamera.backgroundColor = new Color32(0, 0, 0, 0);
            maskCamera.nearClipPlane = -1f;
            maskCamera.farClipPlane = 1000f;
            maskCamera.allowHDR = false;

            if (plane != null) go.transform.SetParent(plane.PlaneVramGameObject.transform, false);
            var size = OwnerGraphic.GetLinkPlaneSize();
            // Centers the camera on the plane, whose y runs downward.
            go.transform.localPosition = new Vector3(size.x / 2, -size.y / 2, 0f);

            maskCameraGameObject = go;
        }

        private void CreateTexture()
        {
            if (maskTexture != null)
            {
                return;
            }

            Vector2 size = OwnerGraphic.GetLinkPlaneSize();

            // Rounds each side up to a power of two and makes the texture square on the larger
            // side: 800x600 gives 1024x1024.
            int width = 1, height = 1;

            while (width < (int)size.x)
            {
                width = width << 1;
            }

            while (height < (int)size.y)
            {
                height = height << 1;
            }

            if (width >= height) height = width;
            else width = height;

            maskTexture = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
        }

        private void CreateMesh()
        {
            if (maskRenderGameObject != null)
            {
                return;
            }

            maskRenderGameObject = new GameObject("MaskRenderer");

            var plane = OwnerGraphic.GetLinkPlane() as CsPlane;
            if (plane == null) return;

            maskRenderGameObject.transform.SetParent(plane.PlaneVramGameObject.transform, false);

            Transform planeMaskGameObjectTransform;
            // A CsFesPlane supplies its own mask object, which is then used for both the quad's
            // position and its size.
            CsFesPlane planeFes = plane as CsFesPlane;
            if (planeFes != null)
            {
                planeMaskGameObjectTransform = planeFes.PlaneFesVramMaskGameObject.transform;
            }
            else
            {
                planeMaskGameObjectTransform = plane.PlaneVramMaskGameObject.transform;
            }
            // The quad takes the mask object's world position, then its local z is set to 100.
            maskRenderGameObject.transform.position = planeMaskGameObjectTransform.position;

            var pos = maskRenderGameObject.transform.localPosition;
            pos.z = 100f;
            maskRenderGameObject.transform.localPosition = pos;

            // A full-scale texture: a 1024 side gives orthographicSize 512, so one texel covers
            // one plane unit.
            float width = maskTexture.width;
            float height = maskTexture.height;
            maskCamera.targetTexture = maskTexture;
            maskCamera.orthographicSize = height / 2;

            var grSize = planeMaskGameObjectTransform;
            float w = grSize.localScale.x;
            float h = grSize.localScale.y;
            float halfW = w / 2;
            float halfH = h / 2;

            var mesh = maskRenderGameObject.AddComponent<MeshFilter>().mesh;
            
            var vertices = new Vector3[]
            {
                new Vector3(-halfW, -halfH, 0),
                new Vector3(+halfW, +halfH, 0),
                new Vector3(+halfW, -halfH, 0),
                new Vector3(-halfW, +halfH, 0)
            };
            mesh.vertices = vertices;

            var uv = new Vector2[4];
            // Crops the centered w by h region out of the captured square. For width 1024 and w
            // 800, u is 0.109375.
            float u = (width - w) / 2 / width;
            float v = (height - h) / 2 / height;
            var uInv = 1 - u;
            var vInv = 1 - v;

            uv[0].x = u;
            uv[0].y = v;

            uv[1].x = uInv;
            uv[1].y = vInv;

            uv[2].x = uInv;
            uv[2].y = v;

            uv[3].x = u;
            uv[3].y = vInv;

            mesh.uv = uv;

            var triangles = new[] { 0, 3, 1, 0, 1, 2 };
            mesh.triangles = triangles;

            var bounds = new Bounds(Vector3.zero, new Vector3(w, h));
            mesh.bounds = bounds;

            mesh.RecalculateNormals();
        }

        private void CreateMaskRenderer()
        {
            if (maskRenderer != null)
            {
                return;
            }

            maskRenderer = maskRenderGameObject.AddComponent<MeshRenderer>();
            // An instantiated material copy, so the texture and clip rect assigned here stay
            // local. Release destroys the copy.
            maskRenderer.material = UnityEngine.Object.Instantiate(Resources.Load("Materials/ImageMaskMaterial2") as Material);
            maskRenderer.material.mainTexture = maskTexture;

            var rect = OwnerGraphic.GetLinkPlaneRect();
            var vec = new Vector4(rect.xMin, rect.yMin, rect.xMax, rect.yMax);

            maskRenderer.material.SetVector("_ClipRect", vec);
        }

        public override void Invalidate()
        {
            // Reapplies the stored order before each render, so the renderer's sorting order stays
            // in step with renderingOrder.
            SetRenderingOrder(renderingOrder);

            if (maskCameraGameObject != null)
            {
                maskCameraGameObject.SetActive(true);

                // Renders only when both the camera and its texture exist, then deactivates the
                // camera object again.
                if (maskCamera != null && maskTexture != null)
                {
                    maskCamera.Render();
                }

                maskCameraGameObject.SetActive(false);
            }
        }

        public override void SetRenderingOrder(int order)
        {
            if (maskRenderer != null)
            {
                maskRenderer.sortingOrder = order;
                maskRenderer.sortingLayerName = "Default";
            }

            // Stored even when there is no renderer yet, so Invalidate and Resume can apply it
            // later.
            this.renderingOrder = order;
        }

        public override void Enable(bool enable)
        {
            // Only the quad is toggled here. The camera object is switched on only around the
            // manual Render in Invalidate.
            base.Enable(enable);
            if (maskRenderGameObject != null)
            {
                maskRenderGameObject.SetActive(enable);
            }
        }

        public override void Sleep()
        {
            base.Sleep();
            // Releases every Unity object but keeps renderingOrder and the enable flag for Resume.
            Release();
        }

        public override void Resume()
        {
            base.Resume();
            // Rebuilds, then reapplies the stored order and the enable flag so that sleeping does
            // not change sorting or visibility.
            Create();
            if (renderingOrder != -1) SetRenderingOrder(renderingOrder);
            Enable(enable);
        }

        private void Release()
        {
            // Every field is nulled after destruction, so the existence checks in the Create steps
            // let the next Create rebuild all of it.
            if (maskCameraGameObject != null)
            {
                Object.Destroy(maskCameraGameObject);
                maskCameraGameObject = null;
            }

            if (maskTexture != null)
            {
                maskTexture.Release();
                maskTexture = null;
            }

            maskCamera = null;

            if (maskRenderer != null)
            {
                Object.Destroy(maskRenderer.material);
                Object.Destroy(maskRenderer);
                maskRenderer = null;
            }

            if (maskRenderGameObject != null)
            {
                Object.Destroy(maskRenderGameObject);
                maskRenderGameObject = null;
            }
        }
    }

    #endregion

    #region SubRenderer

    /// <summary>
    /// Base for the effects above. Every hook is a no-op except Enable, SetRenderingOrder, Sleep
    /// and Resume, which record state that subclasses reapply in Resume.
    /// </summary>
    public class SubRenderer
    {
        protected CsGraphic OwnerGraphic;
        /// <summary>
        /// Set by Sleep and cleared by Resume.
        /// </summary>
        protected bool sleep;
        /// <summary>
        /// Defaults to visible. Subclasses reapply it after rebuilding in Resume.
        /// </summary>
        protected bool enable = true;
        /// <summary>
        /// -1 means no order has been set, and Resume skips reapplying it in that case.
        /// </summary>
        protected int renderingOrder = -1;

        public SubRenderer(CsGraphic cg)
        {
            OwnerGraphic = cg;
        }

        public virtual void Dispose()
        {
        }

        public virtual void Create()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Invalidate()
        {
        }

        public virtual void Enable(bool enable)
        {
            this.enable = enable;
        }

        public virtual void SetRenderingOrder(int order)
        {
            renderingOrder = order;
        }

        public virtual void ChangePlane()
        {
        }

        public virtual void Sleep()
        {
            sleep = true;
        }

        public virtual void Resume()
        {
            sleep = false;
        }
    }

    #endregion
}
