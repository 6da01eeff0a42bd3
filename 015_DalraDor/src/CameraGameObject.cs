/*
 * Creates and configures the Unity Camera for an owning camera object, and keeps its viewport rect
 * boxed to the base resolution's shape. Initialize stores the owner and builds the camera; it must
 * run before Start, because UpdateAspect reads both OwnerCamera and MainCamera. Start and Update
 * compare the live screen size with the stored one, and only a change reaches UpdateAspect. The
 * resolution event handler only refreshes the stored sizes and raises the flag, so the rect
 * changes only when UpdateAspect next runs. RenderCameraGameObject adds a fixed 1920x1080 render
 * texture as the camera target.
 */
using UnityEngine;
using DalraDor;

namespace DalraDor
{
    /// <summary> カメラ用 ゲームオブジェクト共通動作クラス </summary>
    public class CameraBaseGameObject : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize. UpdateAspect, SetName and SetHierarchy all dereference it.
        /// </summary>
        protected CsCameraBase OwnerCamera = null;
        /// <summary>
        /// The field has the same name as its type, so within this class DalraDor.Event refers to
        /// this instance.
        /// </summary>
        DalraDorEvent DalraDorEvent = DalraDorEvent.Instance;

        // 想定外カメラ
        float DefaultFieldOfView = 90f;
        float DefaultNearClipPlane = 0.3f;
        float DefaultFarClipPlane = 2000f;
        Vector3 DefaultPosition = new Vector3(0, 0, -300);
        Color32 BackGroundColor = Color.black;

        /// <summary>
        /// True only between EnableEvent and DisableEvent, so the handler is never removed when it
        /// was never added.
        /// </summary>
        bool IsEnableEvent;
        bool IsNeedUpdateAspect;
        Vector2 baseResolution;
        Vector2 nowResolution;

        void Awake()
        {
            // Read in Awake, before Start first sizes the viewport.
            baseResolution = SystemData.Instance.ScreenResolution;
        }
     
        protected UnityEngine.Camera MainCamera;

        void Start()
        {
            nowResolution = new Vector2(Screen.width, Screen.height);

            IsNeedUpdateAspect = true;
            UpdateAspect();
        }

        // Update is called once per frame
        void Update()
        {
            // アスポレスのイベント連携から始めるのはダメ
            Vector2 newResolution = new Vector2(Screen.width, Screen.height);
            // Same size as last frame, so the rect is left alone and no per-frame work is done.
            if (nowResolution == newResolution)
                return;

            nowResolution = newResolution;
            IsNeedUpdateAspect = true;
            UpdateAspect();
        }

        /// <summary> 廃棄時処理 </summary>
        public void Dispose()
        {
        }

        void EnableEvent()
        {
            DalraDorEvent.ResolutionEvent += DalraDorEvent_ResolutionEvent;
            this.IsEnableEvent = true;
        }

        void DisableEvent()
        {
            if (this.IsEnableEvent)
            {
                DalraDorEvent.ResolutionEvent -= DalraDorEvent_ResolutionEvent;
                this.IsEnableEvent = false;
            }
        }

        /// <summary>
        /// Records the new sizes and raises the flag, but does not call UpdateAspect itself.
        /// </summary>
        private void DalraDorEvent_ResolutionEvent(object sender, ResolutionEventArgs e)
        {
            baseResolution = SystemData.Instance.ScreenResolution;
            nowResolution = new Vector2(e.newScreenSize.x, e.newScreenSize.y);
            IsNeedUpdateAspect = true;
        }

        /// <summary>
        /// Gives the camera the largest centred rect with the base height/width ratio. Base
        /// 1920x1080 has ratio 0.5625. At 2560x1080 the ratio is 0.421875, which is smaller, so the
        /// rect is x 0.125, width 0.75 (side bars). At 1440x1080 the ratio is 0.75, so the rect is
        /// y 0.125, height 0.75 (top and bottom bars).
        /// </summary>
        void UpdateAspect ()
        {
            if (IsNeedUpdateAspect == false) {
                return;
            }
            // Cleared first, so the work runs once for each raised flag.
            IsNeedUpdateAspect = false;

            // 仮にして
            if( OwnerCamera.CameraType == CameraType.RenderCamera )
            {
                // Render cameras draw into their whole target texture, so they get no bars.
                MainCamera.rect = new Rect(0, 0, 1, 1);
            }
            else {
                // 基本比
                var baseAspect = baseResolution.y / baseResolution.x;
                // 現在の比率
                var nowAspect = nowResolution.y / nowResolution.x;
                if (baseAspect > nowAspect)
                {
                    var updateAspectRatio = nowAspect / baseAspect;
                    MainCamera.rect = new Rect((1 - updateAspectRatio) * 0.5f, 0f, updateAspectRatio, 1f);
                }
                else
                {
                    var updateAspectRatio = baseAspect / nowAspect;
                    MainCamera.rect = new Rect(0f, (1 - updateAspectRatio) * 0.5f, 1f, updateAspectRatio);
                }
            }
            // Makes the camera's aspect follow the new rect again.
            MainCamera.ResetAspect();
       }

        /// <summary> 初期設定 </summary>
        public void Initialize(CsCameraBase camera)
        {
            OwnerCamera = camera;
            CreateCamera();
        }

        /// <summary> 名前変更 </summary>
        public void SetName(){
            // Uses the owner's KeyName, so the key must be set before the call.
            this.name = "Camera : " + OwnerCamera.KeyName;
        }

        /// <summary> 親子関係の反映 </summary>
        public void SetHierarchy()
        {
            var parentGameObject = OwnerCamera.ParentLayer.BaseGameObject;
            // With worldPositionStays false, the local transform set by the owner is kept under
            // the new parent.
            gameObject.transform.SetParent(parentGameObject.transform, false);
        }

        /// <summary> カメラターゲット変更 </summary>
        public void SetTargetTexture(RenderTexture targetTexture)
        {
            this.MainCamera.targetTexture = targetTexture;
        }

        /// <summary> カメラ生成 </summary>
        virtual protected void CreateCamera()
        {
            // カメラコンポーネント作成
            Camera mainCamera = gameObject.AddComponent<Camera>();
            // Stored before the settings below, because UpdateAspect and SetTargetTexture use
            // MainCamera.
            MainCamera = mainCamera;
            mainCamera.clearFlags = CameraClearFlags.SolidColor; // 背景の描画
            mainCamera.backgroundColor = BackGroundColor;
            mainCamera.cullingMask = CullingMask.DefaultMask; // カリングマスク
            mainCamera.orthographic = false; // true=平行投影,false=遠近法
            mainCamera.fieldOfView = DefaultFieldOfView; // 画角
            mainCamera.nearClipPlane = DefaultNearClipPlane; // 描画最近接面
            mainCamera.farClipPlane = DefaultFarClipPlane; // 描画最遠面
            mainCamera.depthTextureMode = DepthTextureMode.None; // デプスバッファへの書き込み
            // Depth -1 decides this camera's draw order among the other cameras.
            mainCamera.depth = -1f;
            mainCamera.useOcclusionCulling = false;
            mainCamera.transform.localPosition = DefaultPosition; // 初期
        }
    }

    /// <summary>
    /// Adds a fixed-size render texture to the base camera setup. The camera draws into that
    /// texture from creation.
    /// </summary>
    public class RenderCameraGameObject : CameraBaseGameObject
    {
        // Unity の RenderTexture
        public RenderTexture RenderTexture {get; protected set;}

        /// <summary>　カメラ生成 </summary>
        protected override void CreateCamera()
        {
            base.CreateCamera();
            CreateRenderTexture();
        }

        /// <summary> RenderTexture の生成 </summary>
        private void CreateRenderTexture()
        {
            // A fixed 1920x1080 colour target with a 24-bit depth buffer, created at once and set
            // as the camera's target.
            RenderTexture = new RenderTexture(1920, 1080, 24); // RenderTexture
            RenderTexture.Create(); // 忘れずに

            MainCamera.targetTexture = RenderTexture; // カメラのRenderTextureをセット
        }
    }
}
