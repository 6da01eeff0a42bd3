/*
 * Base for camera layers. Each owns a new GameObject that carries a CameraBaseGameObject, and it
 * applies its visual status to that object's transform. The constructor builds the status set and
 * then calls the virtual Initialize, so overrides of Initialize run before any derived constructor
 * body. Motion calls are routed to MotionPlayer with this layer's status set. UpdateStatus writes
 * position, scale and rotation to the transform before the base status update.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Status;
using DalraDor.Motion;

namespace DalraDor
{
    /// <summary> カメラベース </summary>
    /// <remarks> Unity のカメラを使用 </remarks>
    public abstract class CsCameraBase : CsLayerBase, IKeyName
    {
        /// <summary> カメラの種類 </summary>
        public CameraType CameraType { get; protected set; }

        /// <summary> Unity側のカメラ </summary>
        public CameraBaseGameObject CameraGameObject{ get; protected set; }


        /// <summary> コンストラクタ </summary>
        public CsCameraBase()
        {
            LayerType = LayerType.Camera;

            // Built before Initialize, so code run from Initialize already has a status set.
            VisualStatusSet = new CameraVisualStatusSet();
            VisualStatusSet.IsPosition3D = true;
            Initialize();
        }

        /// <summary> 廃棄処理 </summary>
        public override void Dispose()
        {
            // The Unity objects are torn down before the base layer's disposal.
            DestroyObject();
            base.Dispose();
        }

        /// <summary> 生成設定 </summary>
        /// <remarks>
        /// CsCameraManager の enabled に加えたいもの用
        /// </remarks>
        virtual public void InitialSetting(string key)
        {
        }

        /// <summary> 初期化 </summary>
        protected virtual void Initialize()
        {
            // The camera component is added to this object, so it is the one that gets reparented,
            // moved and destroyed.
            BaseGameObject = new GameObject();
            CreateCamera();
        }

        /// <summary> 廃棄時のオブジェクトの後処理 </summary>
        protected virtual void DestroyObject()
        {
            // After the first call the reference is null, so a repeated call does nothing.
            if (null != CameraGameObject)
            {
                CameraGameObject.Dispose();
                // This GameObject is the BaseGameObject made in Initialize, since the component
                // was added to it.
                GameObject.Destroy(CameraGameObject.gameObject);
                CameraGameObject = null;
            }
        }

        /// <summary> カメラ生成 </summary>
        protected virtual void CreateCamera()
        {
            CameraGameObject = BaseGameObject.AddComponent<CameraBaseGameObject>();
            // Called right after AddComponent, so OwnerCamera and MainCamera are set before the
            // component's Start runs UpdateAspect.
            CameraGameObject.Initialize(this);
        }

        /// <summary> 親を変更された時の処理 </summary>
        protected override void OnChangeParent(CsLayerBase parentLayer)
        {
            base.OnChangeParent(parentLayer);
            // Reparents the Unity object under OwnerCamera.ParentLayer.BaseGameObject after the
            // base handling has run.
            this.CameraGameObject.SetHierarchy();
        }

        /// <summary> カメラのレンダリング書き込み先を変更する </summary>
        public void SetTargetTexture(RenderTexture targetTexture)
        {
            // Does nothing once the camera object has been destroyed.
            CameraGameObject?.SetTargetTexture(targetTexture);
        }

        /// <summary> 名前設定 </summary>
        public void UpdateKeyName( string keyName){
            // KeyName is set before SetName, because SetName builds "Camera : " plus the key.
            KeyName = keyName;
            LayerName = keyName;
            CameraGameObject?.SetName();
            VisualStatusSet.Name = keyName;
        }

        /// <summary> 配置オブジェクトの更新、派生物で名前が変わった時用 </summary>
        virtual protected void UpdateObjectName(string name){
            CameraGameObject?.SetName();
        }

        //============================================================
        //
        // モーションに関する処理
        //
        //============================================================

        /// <summary> モーション設定 </summary>
        public override bool SetMotion(string[] param)
        {
            return MotionPlayer.SetCameraMotion( VisualStatusSet, param );
        }

        public override bool InsertTopMotion(string[] param)
        {
            return MotionPlayer.InsertTopPlaneMotion(VisualStatusSet, param);
        }

        /// <summary> モーション設定、ステータスセットリストより </summary>
        public override void InsertMotionList(List<CsMotion> list)
        {
            // Each motion is retargeted to this camera's status set before the base inserts the
            // list.
            foreach( var setMotion in list )
            {
                setMotion.ChangeTargetStatus(VisualStatusSet);
            }
            base.InsertMotionList( list );
        }

        //============================================================
        //
        // ステータスの更新
        //
        //============================================================

        /// <summary> ビジュアルステータスの状態を初期化 </summary>
        public override void ClearStatus(){
            // Motions are cleared first, so none can write into the status after it is reset.
            ClearMotion();
            VisualStatusSet.Clear();
        }

        /// <summary> 更新前ステータスを現在のステータスに更新 </summary>
        public override void UpdateStatus()
        {
            // The transform is set from the status's pending values before base.UpdateStatus runs.
            UpdatePosition();
            base.UpdateStatus();
        }

        /// <summary> 位置の更新 </summary>
        private void UpdatePosition()
        {
            var status = VisualStatusSet;
            if (null == CameraGameObject)
                return;

            var t = CameraGameObject.transform;

            // 位置設定
            status.GetUpdateAnchor(out Vector3 anchor);
            status.GetUpdateShift(out Vector3 shift);
            status.GetUpdatePosition(out Vector3 pos);
            status.GetUpdateScale(out Vector3 scale);

            // Position and shift each pass through FlipY and are then summed.
            Vector3 updatePosition = ( pos.FlipY() + shift.FlipY() );
            t.localPosition = updatePosition;
            t.localScale = scale;

            // 回転を反映
            if (status.GetUpdateRotate(out Vector3 rotate))
            {
                var rot = Quaternion.AngleAxis(rotate.x, Vector3.right);
                rot *= Quaternion.AngleAxis(rotate.y, Vector3.up);
                rot *= Quaternion.AngleAxis(rotate.z, Vector3.back);
                t.rotation = rot;
            }
        }
    }


    /// <summary>
    /// A camera that draws into either a texture it creates itself or one linked in from outside.
    /// IsLinkedTexture marks an outside texture, so that releasing it unhooks the texture without
    /// calling Release on it.
    /// </summary>
    public class CsRenderCamera : CsCamera
    {
        /// <summary> テクスチャをリンクしているか </summary>
        public bool IsLinkedTexture { get; protected set; } = false;

        /// <summary> ターゲット用テクスチャ </summary>
        public RenderTexture RenderTexture { get; protected set; }

        /// <summary> 生成時のサイズ </summary>
        public Vector2Int TextureSize { get; protected set; } = Vector2Int.zero;

        /// <summary> テクスチャフォーマット </summary>
        public RenderTextureFormat RenderTextureFormat { get; protected set; }

        /// <summary> テクスチャの深度値 </summary>
        public int RenderTextureDepth { get; protected set; } = 16;

        // <summary> カメラの種類 </summary>
        public CsRenderCamera()
        {
            CameraType = CameraType.RenderCamera;
        }

        // <summary> 破棄 </summary>
        public override void Dispose()
        {
            // Released before base.Dispose destroys the camera object, because releasing first
            // calls SetTargetTexture(null) on that object.
            ReleaseRenderTexture();
            base.Dispose();
        }

        // <summary> タ―ゲットテクスチャの削除 </summary>
        public void ReleaseRenderTexture()
        {
            //　リンクを外す
            SetTargetTexture(null);

            if (null == RenderTexture)
                return;

            // Only textures created here are released. A linked texture stays with whoever passed
            // it in.
            if (!IsLinkedTexture)
            {
                RenderTexture.Release();
            }

            RenderTexture = null;
            IsLinkedTexture = false;
            TextureSize = Vector2Int.zero;
        }

        // <summary> ターゲットテクスチャ作成 </summary>
        public bool CreateRenderTexture( int width, int height )
        {
            // Any previous texture is dropped first, so a rejected size leaves the camera with no
            // target and returns false.
            ReleaseRenderTexture();

            if (!IsValidTextureSize(width, height))
                return false;

            // Uses RenderTextureDepth (16 unless changed) and RenderTextureFormat as the texture's
            // depth and format.
            RenderTexture = new RenderTexture(width, height, RenderTextureDepth, RenderTextureFormat);
            SetTargetTexture(RenderTexture);
            TextureSize = new Vector2Int(width, height);
            return true;
        }

        // <summary> テクスチャ連携開始 </summary>
        public bool LinkRenderTexture(RenderTexture renderTexture)
        {
            // Dropped first as well, so a null argument leaves no target and returns false.
            ReleaseRenderTexture();

            if (null == renderTexture)
                return false;

            // The size is taken from the linked texture itself.
            TextureSize = new Vector2Int( renderTexture.width, renderTexture.height );
            RenderTexture = renderTexture;
            IsLinkedTexture = true;
            SetTargetTexture(RenderTexture);

            return true;
        }

        // <summary> テクスチャのサイズの違法確認 </summary>
        private bool IsValidTextureSize(int width, int height)
        {
            // A width or height of zero or less is rejected.
            if (width <= 0 || height <= 0)
                return false;

            return true;
        }
    }
}
