/*
 * Builds and draws the mesh for one plane from a list of texture pieces, with one material
 * instance and one submesh per piece. Callers add pieces with AddVramTexture and change raster,
 * clipping, mask or blend settings; most of these only set isUpdateMesh, and the next Update
 * rebuilds every material, vertex and triangle in UpdateMesh. While the raster effect is on, each
 * piece is cut into one-pixel rows or columns, and the nested RasterParam advances a phase each
 * frame that UpdateRasterShaderParam pushes to the materials. Blend-mode requests are queued and
 * applied in LateUpdate or at the end of a rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
    public class PlaneRenderGameObject : CsMeshRenderer
    {
        /// <summary>
        /// Holds the raster settings and their running phase; while a fade is set, Update moves
        /// raster, cycle and speed toward the fade targets each frame.
        /// </summary>
        private class RasterParam
        {
            public bool enable = false;
            public bool horizontal = false;
            public float raster = 0.0f;
            public float cycle = 0.0f;
            public float speed = 0.0f;

            /// <summary>
            /// Phase counted in units of deltaTime times 60 that wraps at cycle; it reaches the
            /// shader as _RasterTime.
            /// </summary>
            public float _time = 0.0f;

            private bool fade = false;
            private float fadeTime = 0.0f;
            private float elapsedTime = 0.0f;
            /// <summary>
            /// SetFade copies the current settings into these start values, so a fade runs from
            /// wherever the effect stands at that moment.
            /// </summary>
            private float startRaster = 0.0f;
            private float startCycle = 0.0f;
            private float startSpeed = 0.0f;
            private float targetRaster = 0.0f;
            private float targetCycle = 0.0f;
            private float targetSpeed = 0.0f;

            public void ResetTime()
            {
                _time = 0.0f;
            }

            /// <summary>
            /// Turns the effect on with fixed settings, cancels any running fade and restarts the
            /// phase at zero.
            /// </summary>
            public void Start(bool horizontal, float raster, float cycle, float speed)
            {
                enable = true;
                this.horizontal = horizontal;
                this.raster = raster;
                this.cycle = cycle;
                this.speed = speed;
                this.fade = false;
                ResetTime();
            }

            public void Stop()
            {
                enable = false;
                this.fade = false;
                ResetTime();
            }

            /// <summary>
            /// Starts a fade of the given length in seconds toward new settings. It does not set
            /// enable, and the owner only calls Update while enable is true, so the fade progresses
            /// only while the effect is on.
            /// </summary>
            public void SetFade(float time, float raster, float cycle, float speed)
            {
                this.fade = true;
                this.fadeTime = time;
                this.targetRaster = raster;
                this.targetCycle = cycle;
                this.targetSpeed = speed;
                this.startRaster = this.raster;
                this.startCycle = this.cycle;
                this.startSpeed = this.speed;
                elapsedTime = 0.0f;
            }

            public void Update(float deltaTime = 0.0f)
            {
                if (fade)
                {
                    elapsedTime += deltaTime;
                    // Example: fadeTime 2 after two frames of 0.5 s gives rate 0.5, so raster sits
                    // halfway between start and target. Mathf.Lerp clamps rate to 1, so a last
                    // frame that overshoots lands exactly on the targets.
                    var rate = elapsedTime / fadeTime;
                    this.raster = Mathf.Lerp(startRaster, targetRaster, rate);
                    this.cycle = Mathf.Lerp(startCycle, targetCycle, rate);
                    this.speed = Mathf.Lerp(startSpeed, targetSpeed, rate);

                    if(rate >= 1.0f)
                    {
                        fade = false;
                    }
                }
                // The phase advances 60 units per second. Example: _time 20, deltaTime 0.5 and
                // cycle 40 give 50, which wraps to 10.
                _time += deltaTime * 60;
                if (_time >= cycle)
                {
                    _time -= cycle;
                }
            }
        }


        /// <summary>
        /// Supplies the key name, parent object and colorMode; Initialize sets it, and SetName,
        /// SetHierarchy and UpdateMesh all read it.
        /// </summary>
        private CsPlaneBase OwnerPlane;

        /// <summary>
        /// Setters raise this to defer the rebuild to the next Update, so several changes in one
        /// frame cost one rebuild.
        /// </summary>
        private bool isUpdateMesh = false;

        private CsPlaneBase.BlendMode blendMode = CsPlaneBase.BlendMode.Normal;
        /// <summary>
        /// Requested blend mode; LateUpdate and UpdateMesh apply it and copy it into blendMode, so
        /// the two differ only until then.
        /// </summary>
        private CsPlaneBase.BlendMode changeBlendMode = CsPlaneBase.BlendMode.Normal;

        private Texture maskTexture = null;

        private bool enableClipping = false;
        private Rect areaClipping;

        /// <summary>
        /// One entry per piece, in order; entry i becomes material i and submesh i, and
        /// planeCounter[i] holds its quad count during a rebuild.
        /// </summary>
        List<PlaneTexture> Textures = new List<PlaneTexture>();
        List<Vector3> Vertices = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        public List<Material> Materials = new List<Material>();
        /// <summary>
        /// Kept so each rebuild can reapply the last color and SetAlpha can change the alpha byte
        /// alone.
        /// </summary>
        Color32 Color = new Color32(255, 255, 255, 255);

        RasterParam rasterParam = new RasterParam();

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            // A frame that rebuilds does not advance the raster phase, though UpdateMesh still
            // writes the current raster values to the new materials.
            if(isUpdateMesh)
            {
                UpdateMesh();
                isUpdateMesh = false;
            }
            else if(rasterParam.enable)
            {
                rasterParam.Update(Time.deltaTime);
                UpdateRasterShaderParam();
            }
            base.Update();
        }

        /// <summary>
        /// Runs after every Update, so a blend mode requested during this frame reaches the
        /// materials before it is drawn.
        /// </summary>
        private void LateUpdate()
        {
            if(changeBlendMode != blendMode)
            {
                ChangeBlendMode(changeBlendMode);
            }
        }

        public void Initialize(CsPlaneBase plane)
        {
            OwnerPlane = plane;
            SetHierarchy();
        }

        public void SetName()
        {
            name = "PlaneRender : " + OwnerPlane.KeyName;
        }

        public void SetHierarchy()
        {
            var parentPlane = OwnerPlane.PlaneBaseGameObject.gameObject;
            // worldPositionStays false keeps the local position, rotation and scale, so the object
            // sits relative to the plane's own game object.
            this.gameObject.transform.SetParent(parentPlane.transform, false);
        }

        /// <summary>
        /// Destroys the material instances and empties the piece list; ClearVramTexture also raises
        /// the rebuild flag, so an Update that still runs afterwards builds an empty mesh.
        /// </summary>
        public void Dispose()
        {
            ReleaseMaterials();
            ClearVramTexture();
        }

        /// <summary>
        /// Each material here is an Instantiate copy owned by this object, so it is destroyed, not
        /// merely dropped, before the list is cleared.
        /// </summary>
        private void ReleaseMaterials()
        {
            if(Materials != null)
            {
                foreach(Material material in Materials)
                {
                    if(material != null)
                    {
                        Destroy(material);
                    }
                }
                Materials.Clear();
            }
        }

        /// <summary>
        /// Adding pieces does not request a rebuild, so clearing raises the flag that makes the
        /// next Update pick up both the removal and any pieces added after it.
        /// </summary>
        public void ClearVramTexture()
        {
            Textures.Clear();

            isUpdateMesh = true;
        }

        /// <summary>
        /// The new piece appears at the next rebuild, which ClearVramTexture or another setter
        /// requests.
        /// </summary>
        public void AddVramTexture(Vector2Int position, Vector2Int size, ref TextureArea textureArea)
        {
            Textures.Add(new PlaneTexture(position, size, textureArea));
        }

        /// <summary>
        /// Rebuilds everything from Textures: fresh material instances, new vertex and UV lists,
        /// one submesh of triangles per material, then the raster values, clip rectangle and blend
        /// mode, which the new instances would otherwise lack.
        /// </summary>
        private void UpdateMesh()
        {
            ReleaseMaterials();
            if (Materials == null)
            {
                Materials = new List<Material>();
            }
            UVs = new List<Vector2>();
            Vertices = new List<Vector3>();
            // Quads per piece: 1 without raster, Size.y rows or Size.x columns with it; the
            // triangle pass reads it to know how many quads each submesh owns.
            List<int> planeCounter = new List<int>();

            string colorMode;
            // Mono planes load the resource whose path ends in Mono, so each material choice below
            // has a color and a mono variant.
            if (OwnerPlane.colorMode == CsGraphic.ColorMode.Mono)
            {
                colorMode = "Mono";
            }
            else
            {
                colorMode = "";
            }

            foreach (PlaneTexture planeTexture in Textures)
            {
                Material material = null;


                // A mask takes priority: with a mask set, the clip material is not chosen even
                // when clipping is enabled.
                if (maskTexture == null)
                {
                    if (enableClipping)
                    {
                        material = Instantiate(Resources.Load("Materials/PlaneMaterialWithClip" + colorMode) as Material);
                    }
                    else
                    {
                        material = Instantiate(Resources.Load("Materials/PlaneMaterial" + colorMode) as Material);
                    }
                }
                else
                {
                    material = Instantiate(Resources.Load("Materials/PlaneMaterialWithMask" + colorMode) as Material);
                    material.SetTexture("_MaskTex", maskTexture);
                }

                material.mainTexture = planeTexture.Texture;

                Materials.Add(material);



                // One quad covering the whole piece. Screen y grows downward, so y is negated;
                // texture rows are counted from the top, so V becomes 1 minus the offset.
                if(!rasterParam.enable)
                {
                    float TopX = planeTexture.Position.x;
                    float TopY = planeTexture.Position.y;
                    float BottomX = TopX + planeTexture.Size.x;
                    float BottomY = TopY + planeTexture.Size.y;

                    float UV_TopX = planeTexture.UVOffset.x;
                    float UV_TopY = planeTexture.UVOffset.y;
                    float UV_BottomX = UV_TopX + planeTexture.UVSize.x;
                    float UV_BottomY = UV_TopY + planeTexture.UVSize.y;

                    Vector3 LeftTop = new Vector3(TopX, -TopY, 0);
                    Vector3 RightTop = new Vector3(BottomX, -TopY, 0);
                    Vector3 LeftBottom = new Vector3(TopX, -BottomY, 0);
                    Vector3 RightBottom = new Vector3(BottomX, -BottomY, 0);

                    // Example: UVOffset.y 0.25 and UVSize.y 0.5 give V 0.25 at the two lower
                    // vertices and 0.75 at the two upper ones.
                    Vector2 uvLeftTop = new Vector2(UV_TopX, 1.0f - UV_BottomY);
                    Vector2 uvRightTop = new Vector2(UV_BottomX, 1.0f - UV_BottomY);
                    Vector2 uvLeftBottom = new Vector2(UV_TopX, 1.0f - UV_TopY);
                    Vector2 uvRightBottom = new Vector2(UV_BottomX, 1.0f - UV_TopY);

                    // Vertices go left-bottom, left-top, right-top, right-bottom; the triangle
                    // pass depends on this order, and the four UVs below pair with them one to
                    // one.
                    Vertices.Add(LeftBottom);
                    Vertices.Add(LeftTop);
                    Vertices.Add(RightTop);
                    Vertices.Add(RightBottom);

                    // The UV names follow texture rows, not screen position: uvLeftTop carries the
                    // smaller V and belongs to the screen-lower LeftBottom vertex.
                    UVs.Add(uvLeftTop);
                    UVs.Add(uvLeftBottom);
                    UVs.Add(uvRightBottom);
                    UVs.Add(uvRightTop);

                    planeCounter.Add(1);
                }
                else
                { 
                    // Horizontal raster cuts the piece into Size.y rows one unit tall, each a
                    // full-width quad with its own slice of V. Example: Size.y 4, UVOffset.y 0 and
                    // UVSize.y 0.5 give row 2 a V range of 0.25 to 0.375.
                    if(rasterParam.horizontal)
                    {
                        int H = (int)planeTexture.Size.y;
                        for (int i = 0; i < H; ++i)
                        {
                            float TopX = planeTexture.Position.x;
                            float TopY = planeTexture.Position.y + i;
                            float BottomX = TopX + planeTexture.Size.x;
                            float BottomY = TopY + 1;

                            float UV_TopX = planeTexture.UVOffset.x;
                            // The strip's V step is UVSize.y / Size.y.
                            float UV_TopY = planeTexture.UVOffset.y + (i / planeTexture.Size.y) * planeTexture.UVSize.y;
                            float UV_BottomX = UV_TopX + planeTexture.UVSize.x;
                            float UV_BottomY = UV_TopY + (planeTexture.UVSize.y / planeTexture.Size.y);

                            Vector3 LeftTop = new Vector3(TopX, -TopY, 0);
                            Vector3 RightTop = new Vector3(BottomX, -TopY, 0);
                            Vector3 LeftBottom = new Vector3(TopX, -BottomY, 0);
                            Vector3 RightBottom = new Vector3(BottomX, -BottomY, 0);

                            Vector2 uvLeftTop = new Vector2(UV_TopX, 1.0f - UV_BottomY);
                            Vector2 uvRightTop = new Vector2(UV_BottomX, 1.0f - UV_BottomY);
                            Vector2 uvLeftBottom = new Vector2(UV_TopX, 1.0f - UV_TopY);
                            Vector2 uvRightBottom = new Vector2(UV_BottomX, 1.0f - UV_TopY);

                            Vertices.Add(LeftBottom);
                            Vertices.Add(LeftTop);
                            Vertices.Add(RightTop);
                            Vertices.Add(RightBottom);

                            UVs.Add(uvLeftTop);
                            UVs.Add(uvLeftBottom);
                            UVs.Add(uvRightBottom);
                            UVs.Add(uvRightTop);
                        }

                        planeCounter.Add(H);
                    }
                    else
                    {
                        // Vertical raster works the same way per column: Size.x quads one unit
                        // wide and of full height, each with a U slice of UVSize.x / Size.x.
                        int W = (int)planeTexture.Size.x;
                        for (int i = 0; i < W; ++i)
                        {
                            float TopX = planeTexture.Position.x + i;
                            float TopY = planeTexture.Position.y;
                            float BottomX = TopX + 1;
                            float BottomY = TopY + planeTexture.Size.y;

                            float UV_TopX = planeTexture.UVOffset.x + (i / planeTexture.Size.x) * planeTexture.UVSize.x;
                            float UV_TopY = planeTexture.UVOffset.y;
                            float UV_BottomX = UV_TopX + (planeTexture.UVSize.x / planeTexture.Size.x);
                            float UV_BottomY = UV_TopY + planeTexture.UVSize.y;

                            // The two-argument Vector3 constructor leaves z at 0, matching the
                            // other branches.
                            Vector3 LeftTop = new Vector3(TopX, -TopY);
                            Vector3 RightTop = new Vector3(BottomX, -TopY);
                            Vector3 LeftBottom = new Vector3(TopX, -BottomY);
                            Vector3 RightBottom = new Vector3(BottomX, -BottomY);

                            Vector2 uvLeftTop = new Vector2(UV_TopX, 1.0f - UV_BottomY);
                            Vector2 uvRightTop = new Vector2(UV_BottomX, 1.0f - UV_BottomY);
                            Vector2 uvLeftBottom = new Vector2(UV_TopX, 1.0f - UV_TopY);
                            Vector2 uvRightBottom = new Vector2(UV_BottomX, 1.0f - UV_TopY);

                            Vertices.Add(LeftBottom);
                            Vertices.Add(LeftTop);
                            Vertices.Add(RightTop);
                            Vertices.Add(RightBottom);

                            UVs.Add(uvLeftTop);
                            UVs.Add(uvLeftBottom);
                            UVs.Add(uvRightBottom);
                            UVs.Add(uvRightTop);
                        }

                        planeCounter.Add(W);
                    }
                }
            }

            // The submesh count equals the material count, one per piece.
            int materialNum = Materials.Count;

            SetMaterials(Materials.ToArray());
            SetVertices(Vertices.ToArray());
            SetUVs(UVs.ToArray());
            SetColor(Color);


            // offset counts vertices across all submeshes, because every quad sits in the one
            // shared vertex array.
            int offset = 0;
            for (int materialIndex = 0; materialIndex < materialNum; ++materialIndex)
            {
                int[] Triangle = new int[6 * planeCounter[materialIndex]];

                int t = 0;
                for (int i = 0; i < planeCounter[materialIndex]; ++i)
                {
                    // Each quad becomes triangles (0,1,2) and (2,3,0) relative to offset:
                    // left-bottom, left-top, right-top, then right-top, right-bottom, left-bottom.
                    // Example: planeCounter [1,3] starts submesh 0 at index 0 and puts submesh 1's
                    // quads at offsets 4, 8 and 12.
                    Triangle[t + 0] = Triangle[t + 5] = offset;
                    Triangle[t + 2] = Triangle[t + 3] = offset + 2;
                    Triangle[t + 1] = offset + 1;
                    Triangle[t + 4] = offset + 3;

                    t += 6;
                    offset += 4;
                }
                SetTriangles(Triangle, materialIndex);
            }

            UpdateRasterShaderParam();
            UpdateClipRect();

            // New instances start with the resource's blend settings, so the requested mode is
            // written again here.
            ChangeBlendMode(changeBlendMode);
        }

        public override void SetColor(Color32 color)
        {
            // Stored so UpdateMesh can reapply it after rebuilding.
            this.Color = color;
            base.SetColor(color);
        }

        public void SetAlpha(byte alpha)
        {
            // Only the alpha byte changes; RGB stays as last set.
            this.Color.a = alpha;

            base.SetColor(this.Color);
        }

        public void SetBlendMode(CsPlaneBase.BlendMode mode)
        {
            changeBlendMode = mode;
        }

        /// <summary>
        /// Writes one pair of numbers to _SrcFactor and _DstFactor on every current material; a
        /// mode outside the listed cases falls back to the Normal pair. Materials created later
        /// receive it from UpdateMesh.
        /// </summary>
        private void ChangeBlendMode(CsPlaneBase.BlendMode mode)
        {
            float SrcFactor;
            float DstFactor;
            switch (mode)
            {
                default:
                case CsPlaneBase.BlendMode.Normal:
                    SrcFactor = 5;
                    DstFactor = 10;
                    break;

                case CsPlaneBase.BlendMode.Add1:
                    SrcFactor = 5;
                    DstFactor = 1;
                    break;

                case CsPlaneBase.BlendMode.Add2:
                    SrcFactor = 1;
                    DstFactor = 10;
                    break;

                case CsPlaneBase.BlendMode.Multiple:
                    SrcFactor = 0;
                    DstFactor = 3;
                    break;

                case CsPlaneBase.BlendMode.Inversion:
                    SrcFactor = 4;
                    DstFactor = 0;
                    break;

                case CsPlaneBase.BlendMode.Double:
                    SrcFactor = 2;
                    DstFactor = 1;
                    break;
            }

            foreach (Material material in Materials)
            {
                material.SetFloat("_SrcFactor", SrcFactor);
                material.SetFloat("_DstFactor", DstFactor);
            }
            blendMode = mode;
        }

        /// <summary>
        /// Switching the effect changes the geometry between one quad and strips, so a rebuild is
        /// queued. When turning it off, _Raster is also zeroed at once on the existing materials,
        /// because the rebuild happens only on the next Update.
        /// </summary>
        public void Raster(bool enable, bool horizontal = false, float raster = 0, float cycle = 0, float speed = 0)
        {
            if (enable)
            {
                rasterParam.Start(horizontal, raster, cycle, speed);
            }
            else
            {
                rasterParam.Stop();
            }
            isUpdateMesh = true;
            if (!enable)
            {
                UpdateRasterShaderParam();
            }
        }

        /// <summary>
        /// Only moves the existing settings; the strip layout stays the one Raster chose.
        /// </summary>
        public void RasterFade(float time, float raster, float cycle, float speed)
        {
            rasterParam.SetFade(time, raster, cycle, speed);
        }

        private void UpdateRasterShaderParam()
        {
            if (rasterParam.enable)
            {
                float _raster = 0;
                float _cycle = 0;
                if (rasterParam.horizontal)
                {
                    // Amplitude becomes a fraction of the screen axis, and cycle becomes its
                    // inverse. Example: raster 16 on a screen 1280 wide gives 0.0125, and cycle 60
                    // gives 1/60.
                    _raster = rasterParam.raster / SingletonClass<SystemData>.Instance.ScreenResolution.x;
                    _cycle = 1.0f / rasterParam.cycle;
                }
                else
                {
                    _raster = rasterParam.raster / SingletonClass<SystemData>.Instance.ScreenResolution.y;
                    _cycle = 1.0f / rasterParam.cycle;
                }

                foreach (Material material in Materials)
                {
                    material.SetFloat("_RasterTime", rasterParam._time);
                    material.SetFloat("_Raster", _raster);
                    // Only the cycle property for the raster direction gets a nonzero value.
                    if (rasterParam.horizontal)
                    {
                        material.SetFloat("_RasterCycleX", _cycle);
                        material.SetFloat("_RasterCycleY", 0.0f);
                    }
                    else
                    {
                        material.SetFloat("_RasterCycleX", 0.0f);
                        material.SetFloat("_RasterCycleY", _cycle);
                    }
                }
            }
            else
            {
                // Disabled: only _Raster is written; the other raster properties keep whatever
                // they last held.
                foreach (Material material in Materials)
                {
                    material.SetFloat("_Raster", 0.0f);

                }
            }
        }

        /// <summary>
        /// Unlike most setters this rebuilds at once, because clipping decides which material
        /// resource is loaded, and the rebuild also writes the new rectangle.
        /// </summary>
        public void SetClipping(bool enable, Rect area)
        {
            enableClipping = enable;
            areaClipping = area;

            UpdateMesh();
        }

        private void UpdateClipRect()
        {
            // With clipping off nothing is written; the non-clip materials are loaded instead.
            if (enableClipping)
            {
                Rect area = areaClipping;

                Vector2 pos = area.position;
                // Flips the rectangle from top-down to bottom-up y. Example: screen height 720
                // with area y 100 and height 200 gives yMax 300 and a new y of 420. The resolution
                // offset and the main camera's position then shift it.
                pos.y = SingletonClass<SystemData>.Instance.ScreenResolution.y - area.yMax;
                pos.x += SingletonClass<SystemData>.Instance.ResolutionOffset.x;
                pos.y -= SingletonClass<SystemData>.Instance.ResolutionOffset.y;
                area.position = pos;
                area.position += (Vector2)Camera.main.transform.position;
                // Packed as xMin, yMin, xMax, yMax for _ClipRect.
                Vector4 clipRect = new Vector4(area.xMin, area.yMin, area.xMax, area.yMax);

                foreach (Material material in Materials)
                {
                    material.SetVector("_ClipRect", clipRect);
                }
            }
        }

        /// <summary>
        /// The previous mask is destroyed, so this object takes ownership of each mask it receives;
        /// the queued rebuild switches to or from the mask material.
        /// </summary>
        public void SetMaskTextrue(Texture2D mask)
        {
            if (maskTexture != null)
            {
                Destroy(maskTexture);
            }
            maskTexture = mask;
            isUpdateMesh = true;
        }

        /// <summary>
        /// Rebuilds at once, so the material resources are reloaded for the owner's current
        /// colorMode.
        /// </summary>
        public void UpdateColorMode()
        {
            UpdateMesh();
        }
    }
}
