/*
 * Plays one video on a single centered quad, using a player fetched from VideoPlayerManager by the
 * owner plane's key name. Initialize hooks the player's loop, error and start events; ReadVideo
 * opens a file and queues a rebuild that Update performs once the player is prepared, and the quad
 * then takes the video's size. The renderer stays hidden until playback has a frame, and the
 * applied alpha is zero while the player is not playing. PlayVideo and VideoLoopEvent count plays
 * down to set isPlayAll, and Dispose stops playback, unhooks the events and destroys the objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Video;

namespace DalraDor
{
    public class PlaneVideoGameObject : CsMeshRenderer
    {
        private CsVideoPlane OwnerPlane;

        private Video.Player videoPlayer;
        private RenderTexture renderTexture;

        /// <summary>
        /// Holds the last message from the error event; it stays empty until one arrives.
        /// </summary>
        public string errorMessage { get; private set; } = "";

        private bool isUpdateMesh = false;

        private CsPlaneBase.BlendMode blendMode = CsPlaneBase.BlendMode.Normal;

        private bool isOpen = false;
        private bool isPlay = false;
        private bool isError = false;
        /// <summary>
        /// isStop makes IsPrepared answer true once StopVideo has run.
        /// </summary>
        private bool isStop = false;

        private Texture maskTexture = null;

        /// <summary>
        /// Static, so every instance shares it; in this class only VideoErrorEvent changes it, and
        /// only when incCounter is set.
        /// </summary>
        private static int openVideoCounter;
        private bool incCounter = false;
        private bool frameReady = false;

        List<Vector3> Vertices = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        public List<Material> Materials = new List<Material>();
        Color32 Color = new Color32(255, 255, 255, 255);

        /// <summary>
        /// Quad size in pixels; the first rebuild replaces it with the video's size unless SetSize
        /// has set useVideoSize to false.
        /// </summary>
        Vector2Int plSize = new Vector2Int(640, 360);
        bool useVideoSize = true;

        /// <summary>
        /// Plays still to go for a counted loop; PlayVideo sets it and VideoLoopEvent counts it
        /// down.
        /// </summary>
        private int playCount = 1;
        private bool isPlayAll = true;

        private bool isDisp = true;

        /// <summary>
        /// Config key whose final volume scales the video's audio in SetVolume.
        /// </summary>
        private string mixerID = "bgm";

        protected override void Start()
        {
            base.Start();

            // Hidden until Update sees playback with a frame, so no empty quad shows before the
            // video.
            MeshRenderer.enabled = false;
        }

        protected override void Update()
        {
            if(isUpdateMesh)
            {
                if(useVideoSize)
                {
                    // Returns early with isUpdateMesh still set, so the rebuild is retried each
                    // frame until the player is prepared and its width and height are known.
                    if(!videoPlayer.isPrepared)
                    {
                        base.Update();
                        return;
                    }
                    plSize.x = (int)videoPlayer.width;
                    plSize.y = (int)videoPlayer.height;
                }
                UpdateMesh();
                // Each rebuild sets the volume to the full level, which SetVolume scales by the
                // config.
                SetVolume(1.0f);
                isUpdateMesh = false;
            }

            // frame is negative until a frame is available, so the quad appears only with real
            // content; after that each Update reapplies isDisp.
            if (isPlay && videoPlayer.isPrepared && videoPlayer.frame >= 0)
            {
                MeshRenderer.enabled = isDisp;
            }

            base.Update();
        }

        private void AddEvent(Video.Player player)
        {
            // The player comes from VideoPlayerManager, not from this component, so DeleteEvent
            // must remove these same handlers before the reference is dropped.
            player.loopPointReached += VideoLoopEvent;
            player.errorReceived += VideoErrorEvent;
            player.started += videoPlayEvent;
        }

        private void DeleteEvent(Video.Player player)
        {
            player.loopPointReached -= VideoLoopEvent;
            player.errorReceived -= VideoErrorEvent;
            player.started -= videoPlayEvent;
        }

        public void Initialize(CsVideoPlane plane)
        {
            OwnerPlane = plane;
            SetHierarchy();

            var name = OwnerPlane.KeyName;
            videoPlayer = VideoPlayerManager.Instance[name];
            videoPlayer.SetOwner(this);
            AddEvent(videoPlayer);
            videoPlayer.isLooping = false;
            // MaterialOverride makes the player write its frames into the renderer's material.
            // waitForFirstFrame holds playback until a frame is ready, and Direct audio output is
            // the route that SetDirectAudioVolume in SetVolume controls.
            videoPlayer.renderMode = UnityEngine.Video.VideoRenderMode.MaterialOverride;

            videoPlayer.waitForFirstFrame = true;

            videoPlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.Direct;
            // The player is not playing yet, so this stores the white color but applies alpha 0.
            SetColor(Color);
        }

        public void SetName()
        {
            name = "PlaneVideo : " + OwnerPlane.KeyName;
        }

        public void SetHierarchy()
        {
            var parentPlane = OwnerPlane.PlaneBaseGameObject.gameObject;
            this.gameObject.transform.SetParent(parentPlane.transform, false);
        }

        public void Dispose()
        {
            // Stops and unhooks the shared player before clearing its owner, then destroys the
            // renderer, filter and game object. Unity runs Destroy at the end of the frame, so the
            // texture release and material loop after it still act on live objects.
            StopVideo();
            DeleteEvent(videoPlayer);
            videoPlayer.SetOwner(null);
            videoPlayer = null;

            this.gameObject.SetActive(false);

            Destroy(MeshRenderer);
            Destroy(MeshFilter);

            Destroy(this.gameObject);

            ReleaseTexture();
            if (Materials != null)
            {
                foreach (Material material in Materials)
                {
                    if (material != null)
                    {
                        Destroy(material);
                    }
                }
            }

            isOpen = false;
        }

        private void ReleaseTexture()
        {
            if(renderTexture != null)
            {
                // Release frees the GPU side of the render texture, and the field is nulled so a
                // later UpdateMesh would create a new one.
                renderTexture.Release();
                renderTexture = null;
            }
        }

        public bool ReadVideo(string fileName)
        {
            // On success the rebuild is queued, and Update waits for preparation before running
            // it; on failure isError is set so IsError reports it.
            if(videoPlayer.ReadVideo(fileName))
            {
                isOpen = true;
                isUpdateMesh = true;
                return true;
            }
            else
            {
                isOpen = false;
                isError = true;
                return false;
            }
        }

        public void PlayVideo(int count)
        {
            if (isOpen)
            {
                // Count 0 loops without end, and any count above 1 loops until VideoLoopEvent
                // turns looping off; count 1 plays once. Example: with count 3, the first end
                // leaves 2 plays, the second leaves 1 and stops looping, and the third end sets
                // isPlayAll.
                if (count == 0 || count > 1)
                {
                    videoPlayer.isLooping = true;
                }
                else
                {
                    videoPlayer.isLooping = false;
                }
                videoPlayer.Play();
                isPlay = true;
                // isPlayAll stays false until the last counted play ends or StopVideo runs; with
                // count 0 only StopVideo sets it.
                isPlayAll = false;

                playCount = count;
            }
        }

        public void StopVideo()
        {
            videoPlayer.Stop();
            isPlay = false;
            isPlayAll = true;
            isStop = true;
        }

        /// <summary>
        /// Reports true when there is nothing to wait for: no player, nothing open, or stopped.
        /// Otherwise it mirrors the player's prepared state.
        /// </summary>
        public bool IsPrepared()
        {
            if(videoPlayer == null)
            {
                return true;
            }

            if(!isOpen)
            {
                return true;
            }

            if(isStop)
            {
                return true;
            }

            return videoPlayer.isPrepared;
        }

        public double GetPlayTime()
        {
            if (videoPlayer == null)
            {
                return 0;
            }

            if (!isOpen)
            {
                return 0;
            }

            return videoPlayer.time;

        }

        public bool IsError()
        {
            if (videoPlayer == null)
            {
                return true;
            }

            return isError;
        }

        /// <summary>
        /// An unopened video counts as fully played.
        /// </summary>
        public bool IsPlayAll()
        {

            if (!isOpen)
            {
                return true;
            }
            return isPlayAll;
        }

        public Vector2 GetVideoSize()
        {
            Vector2 size = Vector2.zero;
            if(videoPlayer != null)
            {
                size = new Vector2(videoPlayer.width, videoPlayer.height);
            }
            return size;
        }

        public void SetAttachMixerID(string id)
        {
            mixerID = id;
        }

        public void SetVolume(float vol)
        {

            // Example: a config volume of 0.8 and vol 1 give 0.8 × 0.5 × 1 = 0.4 on audio track 0.
            float bgmVol = SingletonClass<global::DalraDor.Config.ConfigData>.Instance.Sound.GetFinalVolume(mixerID);
            bgmVol *= 0.5f;

            vol *= bgmVol;

            videoPlayer.SetDirectAudioVolume(0, vol);

        }

        public void SetSpeed(float speed)
        {
            if(videoPlayer == null)
            {
                return;
            }

            if (videoPlayer.canSetPlaybackSpeed)
            {
                videoPlayer.playbackSpeed = speed;
            }
            else
            {
                Debug.Log("Error : Desable video speed control.");
            }
        }

        /// <summary>
        /// Returns false when nothing is playing, so a paused video is not paused again. A time of
        /// 0 or more seeks after pausing if the player allows it; the default -1 leaves the
        /// position alone, and true is returned even when the seek is skipped.
        /// </summary>
        public bool Pause(double time = -1)
        {
            if (videoPlayer == null)
            {
                return false;
            }

            if (!videoPlayer.isPlaying)
            {
                return false;
            }

            videoPlayer.Pause();

            if (time >= 0)
            {
                if (videoPlayer.canSetTime)
                {
                    videoPlayer.time = time;
                }
            }


            return true;
        }

        public void Resume()
        {
            if (videoPlayer == null)
            {
                return;
            }

            // Only a paused player is restarted, so Resume never starts a stopped or unopened
            // video.
            if (!videoPlayer.isPaused)
            {
                return;
            }

            videoPlayer.Play();
        }

        public void Seek(double time)
        {
            if (videoPlayer == null)
            {
                return;
            }

            videoPlayer.time = time;
        }

        public double GetCurrentTime()
        {
            if (videoPlayer == null)
            {
                return 0;
            }

            return videoPlayer.time;
        }


        private void UpdateMesh()
        {
            // Created at the first rebuild and reused, sized to the next powers of two at or above
            // the video size. Example: 1280 × 720 gives 2048 × 1024, and a width of 0 gives 1.
            if (renderTexture == null)
            {
                int width = (int)videoPlayer.width;
                int height = (int)videoPlayer.height;
                int reTexWidth = 1;
                for (; reTexWidth < width; reTexWidth <<= 1) { }
                int reTexHeight = 1;
                for (; reTexHeight < height; reTexHeight <<= 1) { }
                renderTexture = new RenderTexture(reTexWidth, reTexHeight, 32);
            }

            // Each rebuild replaces the list with a single new material instance.
            Materials = new List<Material>();
            UVs = new List<Vector2>();
            Vertices = new List<Vector3>();

            Material material;
            if (maskTexture == null)
            {
                material = Instantiate(Resources.Load("Materials/PlaneMaterial") as Material);
            }
            else
            {
                material = Instantiate(Resources.Load("Materials/PlaneMaterialWithMask") as Material);
                material.SetTexture("_MaskTex", maskTexture);
            }

            material.mainTexture = renderTexture;

            Materials.Add(material);

            // The quad is centered on the origin, and integer division halves the size: 640 × 360
            // spans -320 to 320 and -180 to 180, while an odd width of 641 spans -320 to 321.
            // Unlike the render plane, y is not negated here.
            float TopX = -(plSize.x / 2);
            float TopY = -(plSize.y / 2);
            float BottomX = TopX + plSize.x;
            float BottomY = TopY + plSize.y;

            float UV_TopX = 0;
            float UV_TopY = 0;
            float UV_BottomX = 1;
            float UV_BottomY = 1;

            Vector3 LeftTop = new Vector3(TopX, TopY, 0);
            Vector3 RightTop = new Vector3(BottomX, TopY, 0);
            Vector3 LeftBottom = new Vector3(TopX, BottomY, 0);
            Vector3 RightBottom = new Vector3(BottomX, BottomY, 0);

            Vector2 uvLeftTop = new Vector2(UV_TopX, 1.0f - UV_BottomY);
            Vector2 uvRightTop = new Vector2(UV_BottomX, 1.0f - UV_BottomY);
            Vector2 uvLeftBottom = new Vector2(UV_TopX, 1.0f - UV_TopY);
            Vector2 uvRightBottom = new Vector2(UV_BottomX, 1.0f - UV_TopY);


            // Vertex order matches the triangle list below; LeftBottom, at the largest y
            // (BottomY), gets V = 1 and LeftTop gets V = 0, so V grows with y.
            Vertices.Add(LeftBottom);
            Vertices.Add(LeftTop);
            Vertices.Add(RightTop);
            Vertices.Add(RightBottom);

            UVs.Add(uvLeftBottom);
            UVs.Add(uvLeftTop);
            UVs.Add(uvRightTop);
            UVs.Add(uvRightBottom);



            int materialNum = Materials.Count;

            SetMaterials(Materials.ToArray());
            SetVertices(Vertices.ToArray());
            SetUVs(UVs.ToArray());
            SetColor(Color);


            
            // Two triangles, (0,1,2) and (2,3,0), in the single submesh.
            int[] Triangle = new int[6];

            Triangle[0] = Triangle[5] = 0;
            Triangle[2] = Triangle[3] = 2;
            Triangle[1] = 1;
            Triangle[4] = 3;

            SetTriangles(Triangle, 0);

            // Reapplies the stored blend mode to the freshly created material.
            SetBlendMode(blendMode);
        }

        public void SetSize(Vector2Int size)
        {
            // A fixed size stops Update from waiting for preparation before rebuilding.
            plSize = size;
            isUpdateMesh = true;
            useVideoSize = false;
        }

        /// <summary>
        /// Color keeps the requested value, but while the player is not playing the applied alpha
        /// is 0; videoPlayEvent reapplies the stored color when playback starts. The result goes to
        /// the base renderer and to each material's _Color.
        /// </summary>
        public override void SetColor(Color32 color)
        {
            Color = color;
            if(!videoPlayer.isPlaying)
            {
                color.a = 0;
            }
            base.SetColor(color);
            foreach (Material material in Materials)
            {
                material.SetColor("_Color", color);
            }
        }

        public void SetAlpha(byte alpha)
        {
            Color.a = alpha;
            Color32 _color = Color;
            if (!videoPlayer.isPlaying)
            {
                _color.a = 0;
            }
            base.SetColor(_color);
            foreach (Material material in Materials)
            {
                material.SetColor("_Color", _color);
            }
        }

        /// <summary>
        /// Uses the same table as the render plane, writes the pair to every current material and
        /// remembers the mode so UpdateMesh can reapply it.
        /// </summary>
        public void SetBlendMode(CsPlaneBase.BlendMode mode)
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
        /// Runs each time the video reaches its end. Above 1 it counts down and turns looping off
        /// on reaching 1, so the final play ends; at exactly 1 it marks all plays done; at 0 it
        /// does nothing.
        /// </summary>
        private void VideoLoopEvent(UnityEngine.Video.VideoPlayer vp)
        {
            if(playCount > 1)
            {
                playCount--;
                if(playCount == 1)
                {
                    vp.isLooping = false;
                }
            }
            else
            {
                if (playCount == 1)
                {
                    isPlayAll = true;
                }
            }
        }

        private void videoPlayEvent(UnityEngine.Video.VideoPlayer vp)
        {
            // Playback has started, so SetColor now applies the stored alpha instead of 0.
            SetColor(Color);
        }

        private void VideoErrorEvent(UnityEngine.Video.VideoPlayer vp, string message)
        {
            errorMessage = message;
            // incCounter is cleared after the decrement, so repeated errors lower the shared
            // counter at most once until the flag is set again.
            if (incCounter)
            {
                openVideoCounter--;
            }
            incCounter = false;
            isOpen = false;
            isError = true;
        }


        public void SetDisplay(bool disp)
        {
            isDisp = disp;
            // Applies at once only when playback already has a frame; otherwise Update applies
            // isDisp once that happens.
            if (isPlay && videoPlayer.isPrepared && videoPlayer.frame >= 0)
            {
                MeshRenderer.enabled = isDisp;
            }
        }

        public void SetMaskTextrue(Texture2D mask)
        {
            if(maskTexture != null)
            {
                // The previous mask is destroyed, so this object owns each mask it receives; the
                // queued rebuild picks the mask material or the plain one.
                Destroy(maskTexture);
            }
            maskTexture = mask;
            isUpdateMesh = true;
        }

        public int GetOpenVideoCounter()
        {
            return openVideoCounter;
        }
    }
}
