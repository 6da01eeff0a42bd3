/*
 * Shows a particle effect as a flat picture in the 2D layer tree. The effect component sits on its
 * own culling layer. An inactive camera renders only that layer into a render texture, and a
 * CsCapturePlane under the default 2D root layer displays that texture. The constructor builds the
 * GameObject, component, texture, camera and capture plane in a fixed order, and UpdateStatus then
 * pushes position, color, scale, priority and visibility to them. The effect name, scale and loop
 * flag are saved, and OnAfterLoad reloads and replays the effect only when it was looping.
 */
using DalraDor.Config;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// Efekseerプレーンクラス
    /// </summary>
    public class CsEfkPlane : CsEplPlane
    {
        /// <summary>
        /// Efkのゲームオブジェクト
        /// </summary>
        public PlaneEfkGameObject PlaneEfkGameObject { get; private set; }

        /// <summary>
        /// エフェクト名
        /// </summary>
        protected string effectName = "";

        /// <summary>
        /// エフェクトのスケール
        /// </summary>
        protected float effScale = 1.0f;

        /// <summary>
        /// ループ再生の状態
        /// </summary>
        protected bool loopPlay = false;

        /// <summary>
        /// Created on an inactive GameObject, so it never renders on its own and only draws when
        /// RenderToTexture calls Render.
        /// </summary>
        protected Camera renderCamera;

        /// <summary>
        /// Owned by this plane: it is the camera's target and the capture plane's source, and
        /// Dispose releases it.
        /// </summary>
        protected CsGraphicRenderTexture renderTexture;

        /// <summary>
        /// Owned by this plane and parented under BaseGameObject; its priority and visibility are
        /// driven from UpdateStatus.
        /// </summary>
        protected CsCapturePlane capturePlane;

        /// <summary>
        /// SaveBuffer keys for the three effect fields, shared by OnSaveData, OnLoadData,
        /// OnDebugData and GetSavePackKeys, so they must stay identical across them.
        /// </summary>
        private const string strEffectName = "effectName";
        private const string strScale = "effectScale";
        private const string strLoop = "effectLoop";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsEfkPlane()
            : base()
        {
            // The base constructor has already set EplPlane, so this overrides it before the
            // LayerId is built from this instance.
            LayerType = LayerType.EfkPlane;
            LayerId = new CsLayerId(this);
            // Initialize calls the virtual CreateCamera, so a subclass override runs before the
            // subclass constructor body.
            Initialize();
        }

        /// <summary>
        /// Releases the component, GameObject, texture, capture plane and camera, and nulls each
        /// field so a second call skips them.
        /// </summary>
        public override void Dispose()
        {
            if (PlaneEfkGameObject != null)
            {
                PlaneEfkGameObject.Dispose();
                PlaneEfkGameObject = null;
            }

            if (BaseGameObject != null)
            {
                // Object.Destroy is deferred to the end of the frame, so the child capture plane
                // can still be disposed below.
                UnityEngine.Object.Destroy(BaseGameObject);
                BaseGameObject = null;
            }

            if (renderTexture != null)
            {
                renderTexture.Dispose();
                renderTexture = null;
            }

            if(capturePlane != null)
            {
                capturePlane.Dispose();
                capturePlane = null;
            }


            if(renderCamera != null)
            {
                // The camera is reparented to the parent layer in OnChangeParent, not under
                // BaseGameObject, so it must be destroyed separately.
                UnityEngine.Object.Destroy(renderCamera.gameObject);
                renderCamera = null;
            }

            effectName = null;

            base.Dispose();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            BaseGameObject = new GameObject("EfkPlane");
            PlaneEfkGameObject = BaseGameObject.AddComponent<PlaneEfkGameObject>();
            PlaneEfkGameObject.Initialize(this);

            // レンダーテクスチャの作成
            renderTexture = new CsGraphicRenderTexture();
            // Must come before CreateCamera, which reads the texture's width and height for its
            // projection.
            renderTexture.CreateRenderTexture(0, 0);
            this.CreateCamera();

            // Set after CreateCamera because the camera only exists from that call on.
            renderCamera.targetTexture = renderTexture.renderTexture;
            // Matches the EfkRender1 culling mask given to the camera, so this camera sees the
            // effect and other cameras filtered by mask do not; ChangeLayer keeps the two in step.
            PlaneEfkGameObject.gameObject.layer = (int)CullingMask.Layer.EfkRender1;

            capturePlane = new CsCapturePlane();
            // worldPositionStays false keeps the capture plane's local transform relative to this
            // plane.
            capturePlane.BaseGameObject.transform.SetParent(this.BaseGameObject.transform, false);
            capturePlane.SetTexture(CsCapturePlane.RenderMode.Normal, renderTexture);
            capturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer);

            // Fills the new texture with transparent black, so nothing stale is shown before the
            // first render.
            ClearTexture();
        }

        /// <summary>
        /// 親レイヤー変更時の処理
        /// </summary>
        /// <param name="parentLayer"></param>
        protected override void OnChangeParent(CsLayerBase parentLayer)
        {
            base.OnChangeParent(parentLayer);

            // Both objects take the new parent with local transforms kept, so the camera's z
            // offset from CreateCamera stays relative to the parent.
            this.BaseGameObject.transform.SetParent(parentLayer.BaseGameObject.transform, false);
            this.renderCamera.transform.SetParent(parentLayer.BaseGameObject.transform, false);
        }


        /// <summary>
        /// Builds an orthographic camera that maps one world unit to one texture pixel. Subclasses
        /// replace it to change the projection.
        /// </summary>
        protected virtual void CreateCamera()
        {
            var go = new GameObject("EfkCamera");
            go.SetActive(false);
            renderCamera = go.AddComponent<Camera>();
            renderCamera.orthographic = true;
            // Half the texture height gives a view exactly as tall as the texture in world units,
            // for example height 720 gives size 360 and a view 720 units high.
            renderCamera.orthographicSize = renderTexture.renderTexture.height / 2f;
            if(renderTexture != null)
            {
                // Width over height, for example 1280 / 720 gives about 1.78, so the view matches
                // the texture's shape.
                renderCamera.aspect = (float)renderTexture.renderTexture.width / renderTexture.renderTexture.height;
            }
            else
            {
                renderCamera.aspect = 1.0f;
            }
            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            // A transparent clear color lets the capture plane show only the effect's pixels over
            // what lies beneath.
            renderCamera.backgroundColor = new Color32(0, 0, 0, 0);
            renderCamera.nearClipPlane = 1.0f;
            renderCamera.farClipPlane = 10000.0f;
            renderCamera.cullingMask = CullingMask.GetMask(CullingMask.Layer.EfkRender1);
            // At z -5000 with near 1 and far 10000, the camera sees objects up to 5000 units
            // behind the origin plane.
            go.transform.localPosition = new Vector3(0, 0, -5000.0f);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public override void ClearPlane()
        {
            // Stops the effect and puts name, scale and loop back to the values they had at
            // construction.
            base.ClearPlane();

            PlaneEfkGameObject?.ClearEffect();

            effectName = "";
            effScale = 1.0f;
            loopPlay = false;
        }

        public void RenderToTexture()
        {
            // The null check makes this a no-op after Dispose; callers decide when the texture is
            // refreshed.
            renderCamera?.Render();
        }

        public void ClearTexture()
        {
            // Saves the active render texture so the clear affects only this plane's texture and
            // other rendering is left as it was.
            var old = RenderTexture.active;
            RenderTexture.active = renderTexture.renderTexture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = old;
        }

        /// <summary>
        /// レイヤーの変更
        /// </summary>
        /// <param name="layer"></param>
        public void ChangeLayer(CullingMask.Layer layer)
        {
            // The object's layer and the camera mask must change together; if only one changed,
            // the camera would no longer see the effect.
            if (PlaneEfkGameObject != null)
            {
                PlaneEfkGameObject.gameObject.layer = (int)layer;
            }

            if (renderCamera != null)
            {
                renderCamera.cullingMask = CullingMask.GetMask(layer);
            }

        }

        /// <summary>
        /// 指定したエフェクトを読み込む
        /// </summary>
        /// <param name="effname"></param>
        /// <returns></returns>
        public bool Load(string effname)
        {
            // With the SkipScreenEffect setting on, nothing is stored or loaded and false is
            // returned.
            if (SingletonClass<ConfigData>.Instance.Effect.SkipScreenEffect) return false;

            // The name is stored before UpdateStatus and loading, so a later Load() or save uses
            // it.
            effectName = effname;
            UpdateStatus();
            return PlaneEfkGameObject.LoadEffect(effname);
        }

        /// <summary>
        /// エフェクトを読み込む
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // Reloads the stored name, for example the one restored by OnLoadData.
            if (SingletonClass<ConfigData>.Instance.Effect.SkipScreenEffect) return false;

            UpdateStatus();
            return PlaneEfkGameObject.LoadEffect(effectName);

        }

        /// <summary>
        /// エフェクトを事前読み込み
        /// </summary>
        /// <param name="effname"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        public bool PreLoad(string effname,bool loop)
        {
            // Stores the loop flag without passing it to the component or calling UpdateStatus;
            // the flag reaches the component only through Play(bool).
            if (SingletonClass<ConfigData>.Instance.Effect.SkipScreenEffect) return false;

            effectName = effname;
            this.loopPlay = loop;
            return PlaneEfkGameObject.LoadEffect(effname);
        }

        /// <summary>
        /// エフェクトを再生する
        /// </summary>
        /// <param name="loop"></param>
        public void Play(bool loop)
        {
            // Records the flag for saving, then applies it to the component before starting
            // playback.
            loopPlay = loop;
            PlaneEfkGameObject.SetLoop(loop);
            PlaneEfkGameObject.Play();
        }

        /// <summary>
        /// エフェクトを再生する
        /// </summary>
        public void Play()
        {
            // Starts playback with whatever loop setting the component already has.
            PlaneEfkGameObject.Play();
        }

        /// <summary>
        /// モーション設定を行う
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override bool SetMotion(string[] param)
        {
            // Delegates to the shared plane motion player with this plane's status set.
            return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
        }

        /// <summary>
        /// ステータスの更新
        /// </summary>
        public override void UpdateStatus()
        {
            PlaneVisualStatus status = Status as PlaneVisualStatus;

            // Dereferenced before any null check, so the component must exist when this runs.
            Transform tr = PlaneEfkGameObject.transform;
            Vector3 offset = SingletonClass<SystemData>.Instance.ResolutionOffset;

            Camera camera = Camera.main;
            // Without a main camera, the method returns before base.UpdateStatus, so the base
            // update is skipped that frame.
            if(camera == null)
            {
                return;
            }


            // 座標軸を反転しておく
            Vector3 pos = status.Position.FlipY() + status.Shift.FlipY();
            tr.localPosition = pos;
            tr.rotation = status.Quaternion;

            // スケールを調整
            effScale = camera.orthographicSize / 5.0f;
            tr.localScale = status.Scale;

            Color32 col;
            VisualStatusSet.GetUpdateColor(out col);
            PlaneEfkGameObject?.SetColor(col);
            PlaneEfkGameObject?.SetScale(effScale);
            PlaneEfkGameObject?.UpdateTransform();

            // A larger anchor z gives a lower priority for the capture plane.
            this.capturePlane.SetPriority(-status.Anchor.z);

            if (PlaneEfkGameObject != null)
            {
                // The capture plane is shown only while the effect plays and the status allows
                // display; a stopped effect always hides it.
                if (PlaneEfkGameObject.IsPlay())
                {
                    capturePlane.SetStatusDisplay(status.IsDisplay);
                }
                else
                {
                    capturePlane.SetStatusDisplay(false);
                }
            }

            base.UpdateStatus();
        }

        /// <summary>
        /// エフェクトの速度を変更する
        /// </summary>
        /// <param name="speed"></param>
        public override void SetEffectSpeed(float speed)
        {
            base.SetEffectSpeed(speed);
            // The speed is stored in the base first, then the component receives it if it exists.
            PlaneEfkGameObject?.SetSpeed(speed);
        }

        /// <summary>
        /// プレーンのブレンドモードの変更
        /// </summary>
        /// <param name="mode"></param>
        public override void SetBlendMode(BlendMode mode)
        {
            base.SetBlendMode(mode);
            // Blending happens where the texture is composited, so the mode goes to the capture
            // plane.
            capturePlane?.SetBlendMode(mode);
        }

        /// <summary>
        /// プレーンを一時的に非表示にする
        /// </summary>
        /// <param name="hide"></param>
        public override void TemporaryHide(bool hide)
        {
            base.TemporaryHide(hide);

            CommonVisualStatus status = Status as CommonVisualStatus;
            if (PlaneEfkGameObject != null)
            {
                // Unhiding always resumes the effect; hiding pauses it only while BaseGameObject
                // still exists.
                if (!hide)
                {
                    PlaneEfkGameObject.Pause(false);
                }
                else if(BaseGameObject != null)
                {
                    PlaneEfkGameObject.Pause(true);
                }
            }

            capturePlane?.TemporaryHide(hide);
        }

        /// <summary>
        /// 保存要求
        /// </summary>
        /// <param name="saveBuffer"></param>
        public override void OnSaveData(SaveBuffer saveBuffer)
        {
            base.OnSaveData(saveBuffer);

            // If the effect is not playing, the live fields are cleared too, not just the saved
            // copy, so a later Load() has no name.
            if (!PlaneEfkGameObject.IsPlay())
            {
                effectName = "";
                loopPlay = false;
            }

            saveBuffer.SetString(strEffectName, effectName);
            saveBuffer.SetFloat(strScale, effScale);
            saveBuffer.SetBool(strLoop, loopPlay);
        }

        /// <summary>
        /// 読み込み要求
        /// </summary>
        /// <param name="saveBuffer"></param>
        public override bool OnLoadData(SaveBuffer saveBuffer)
        {
            // Only restores the fields; loading and playback happen later in OnAfterLoad.
            bool result = base.OnLoadData(saveBuffer);

            effectName = saveBuffer.GetString(strEffectName);
            effScale = saveBuffer.GetFloat(strScale);
            loopPlay = saveBuffer.GetBool(strLoop);

            return result;
        }

        /// <summary>
        /// デバッグ情報の取得
        /// </summary>
        /// <param name="saveBuffer"></param>
        /// <param name="text"></param>
        public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            base.OnDebugData(saveBuffer, text);

            CommonVisualStatus status = newVisualStatus;
            text.Add("[EfkPlane]");

            // Reads from the buffer rather than the fields, and prints the three values only when
            // a name was saved.
            string effect = saveBuffer.GetString(strEffectName);
            if (!string.IsNullOrEmpty(effect))
            {
                text.Add("effectName : " + effect);
                text.Add("effectScale : " + saveBuffer.GetFloat(strScale));
                text.Add("effectLoop : " + saveBuffer.GetBool(strLoop));
            }
        }

        /// <summary>
        /// セーブパック用オブジェクトのキー取得
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.List<string> GetSavePackKeys()
        {
            // Adds the three effect keys to the keys collected by the base class.
            var keys = base.GetSavePackKeys();
            keys.AddRange(new string[]
            {
                strEffectName,
                strScale,
                strLoop,
            });
            return keys;
        }

        /// <summary>
        /// 読み込み後の処理
        /// </summary>
        public override bool OnAfterLoad()
        {
            var res = base.OnAfterLoad();

            if (!string.IsNullOrEmpty(effectName))
            {
                // Only looping effects are restored, because a one-shot effect has already
                // finished by the time it is saved.
                if (loopPlay)
                {
                    Load(effectName);
                    Play(loopPlay);
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Efkプレーン3Dクラス
    /// </summary>
    public class CsEfkPlane3D : CsEfkPlane
    {
        /// <summary>
        /// Replaces the orthographic camera with a 45° vertical field-of-view perspective camera
        /// placed at z -3000. Aspect still follows the render texture, and the layer mask and clear
        /// settings match the base camera.
        /// </summary>
        protected override void CreateCamera()
        {
            var go = new GameObject("EfkCamera3D");
            go.SetActive(false);
            renderCamera = go.AddComponent<Camera>();
            renderCamera.orthographic = false;

            if (renderTexture != null)
            {
                renderCamera.aspect = (float)renderTexture.renderTexture.width / renderTexture.renderTexture.height;
            }
            else
            {
                renderCamera.aspect = 1.0f;
            }
            renderCamera.fieldOfView = 45.0f;
            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            renderCamera.backgroundColor = new Color32(0, 0, 0, 0);
            renderCamera.nearClipPlane = 1.0f;
            renderCamera.farClipPlane = 10000.0f;
            renderCamera.cullingMask = CullingMask.GetMask(CullingMask.Layer.EfkRender1);
            go.transform.localPosition = new Vector3(0, 0, -3000.0f);
        }
    }
}
