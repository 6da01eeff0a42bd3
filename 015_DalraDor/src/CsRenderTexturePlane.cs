/*
 * Shows a region of a RenderTexture on a plane. The constructor builds two game objects: a base
 * object carrying PlaneBaseGameObject and a render object carrying PlaneRenderGameObject.
 * SetTexture gives the chosen region to the render object. Each UpdateStatus writes position,
 * rotation and scale into the base object and the anchor offset into the render object, then sets
 * the sorting order according to the display target. The drawing size is saved as width and height
 * and applied again after load.
 */
using DalraDor.File;
using System.Collections.Generic;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor
{
    internal class CsRenderTexturePlane : CsPlaneBase
    {
        public PlaneRenderGameObject PlaneRenderGameObject { get; protected set; }

        /// <summary>
        /// Used as the drawing size until SetTexture or a load replaces it.
        /// </summary>
        private Vector2Int plSize = new Vector2Int(1920, 1080);

        // for SaveData
        private const string strWidth = "width";
        private const string strHeight = "height";

        /// <summary>
        /// Null-conditional, so the inherited SetRenderingOrder skips sorting while no render
        /// object exists.
        /// </summary>
        public override Renderer Renderer => PlaneRenderGameObject?.MeshRenderer;

        public CsRenderTexturePlane()
        {
            LayerType = LayerType.RenderTexturePlane;
            // Created here, so a later MakeLayerId call finds it already set and does nothing.
            LayerId = new CsLayerId(this);
            Initialize();
        }

        public override void Dispose()
        {
            // The isDispose check stops a second destroy when Dispose runs again, for example from
            // the finalizer.
            if (!isDispose)
            {
                DestroyObject();
            }
            base.Dispose();
        }

        ~CsRenderTexturePlane()
        {
            Dispose();
        }

        protected virtual void Initialize()
        {
            BaseGameObject = new GameObject();
            PlaneBaseGameObject = BaseGameObject.AddComponent<PlaneBaseGameObject>();
            PlaneBaseGameObject.Initialize(this);

            GameObject renderTexturePlaneObject= new GameObject();
            PlaneRenderGameObject = renderTexturePlaneObject.AddComponent<PlaneRenderGameObject>();
            PlaneRenderGameObject.Initialize(this);
        }

        protected virtual void DestroyObject()
        {
            if (BaseGameObject != null)
            {
                Object.Destroy(BaseGameObject);
                // Clearing the reference makes later calls skip this block.
                BaseGameObject = null;
            }
        }

        protected override void UpdateObjectName(string name)
        {
            // The name argument is unused; both objects rename themselves.
            PlaneRenderGameObject?.SetName();
            PlaneBaseGameObject?.SetName();
        }

        protected override void OnChangeParent(CsLayerBase parentLayer)
        {
            base.OnChangeParent(parentLayer);

            // After the base class changes the parent layer, the base game object is attached
            // again to match the new hierarchy.
            PlaneBaseGameObject.SetHierarchy();
        }

        /// <summary>
        /// RenderTextureをテクスチャとして設定
        /// </summary>
        public void SetTexture(RenderTexture renderTexture, Vector2Int offset, Vector2Int size)
        {
            TextureArea src = new TextureArea(renderTexture);
            // The texture's full width and height, together with offset and size, describe the
            // region to take from the RenderTexture.
            src.SetArea(renderTexture.width, renderTexture.height, offset, size);

            // Cleared first so the render object holds only this region, placed at the origin with
            // the same size.
            PlaneRenderGameObject.ClearVramTexture();
            PlaneRenderGameObject.AddVramTexture(Vector2Int.zero, size, ref src);

            // The stored size follows the region, so the width and height saved later are the
            // region's.
            SetSize(size);
        }

        public override void SetMask(string maskName)
        {
            base.SetMask(maskName);

            Texture2D tex = null;
            // A null or empty name passes a null texture to the render object.
            if (!string.IsNullOrEmpty(maskName))
            {
                tex = FileManager.Instance.ReadTexture2D("PLANEMASK", maskName, true);
            }
            PlaneRenderGameObject.SetMaskTextrue(tex);
        }

        /// <summary>
        /// 描画サイズを設定
        /// </summary>
        public void SetSize(Vector2Int size)
        {
            plSize = size;
        }

        public override void UpdateStatus()
        {
            var planeStatus = Status as PlaneVisualStatus;

            // Transforms are written before the color and before base.UpdateStatus runs.
            UpdatePosition2d(planeStatus);

            // The color is sent only when GetUpdateColor reports one.
            if (VisualStatusSet.GetUpdateColor(out Color32 color))
            {
                PlaneRenderGameObject?.SetColor(color);
            }

            base.UpdateStatus();
        }

        private void UpdatePosition2d(PlaneVisualStatus status)
        {
            Transform targetParent = PlaneBaseGameObject.transform;
            Transform renderObj = PlaneRenderGameObject.transform;

            Vector3 pos = status.Position.FlipY() + status.Shift.FlipY();
            if (enableCorrectPosition)
            {
                // For a 1920×1080 resolution, the Y-flipped (960, 540) is subtracted from the
                // combined position.
                Vector3 correctPos = SystemData.Instance.ScreenResolution / 2;
                pos -= correctPos.FlipY();
            }

            var rot = status.Rotate;
            var sca = status.Scale;

            // When a linked relative status exists, it adds to position, rotation and scale before
            // the rotation is built.
            if (LinkedRelativeStatus != null)
            {
                LinkedRelativeStatus.AddStatus(ref pos, ref rot, ref sca);
            }

            // The product applies X about right, then Y about up, then Z about Vector3.back, which
            // points along negative z. Changing the multiplication order changes the result
            // whenever more than one angle is non-zero.
            Quaternion quat = Quaternion.AngleAxis(rot.x, Vector3.right);
            quat *= Quaternion.AngleAxis(rot.y, Vector3.up);
            quat *= Quaternion.AngleAxis(rot.z, Vector3.back);

            targetParent.localPosition = pos;
            // Assigns world rotation, not local rotation, so the parent's rotation is not combined
            // in.
            targetParent.rotation = quat;
            targetParent.localScale = sca;

            // The render object moves by the negated anchor, so the anchor point sits on the base
            // object's origin, where rotation and scale pivot. In 3D the z part is zeroed, so
            // depth comes only from the base object.
            Vector3 anchorPos = -status.Anchor.FlipY();
            if (DisplayTarget == DisplayTargetType.LayerSet3D)
            {
                anchorPos.z = 0;
            }

            renderObj.localPosition = anchorPos;

            if (DisplayTarget == DisplayTargetType.LayerSet3D)
            {
                SetOrderByPositionZ();
            }
            else
            {
                SetRenderingOrder(Priority);
            }
        }

        public override void OnSaveData(SaveBuffer saveBuffer)
        {
            base.OnSaveData(saveBuffer);

            saveBuffer.SetInt(strWidth, plSize.x);
            saveBuffer.SetInt(strHeight, plSize.y);
        }

        public override bool OnLoadData(SaveBuffer saveBuffer)
        {
            bool isLoad = base.OnLoadData(saveBuffer);

            // Read straight into plSize. SetSize is applied in OnAfterLoad.
            plSize.x = saveBuffer.GetInt(strWidth);
            plSize.y = saveBuffer.GetInt(strHeight);

            return isLoad;
        }

        public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            base.OnDebugData(saveBuffer, text);

            text.Add("[RenderTexturePlaneParam]");
            text.Add("width : " + saveBuffer.GetInt(strWidth));
            text.Add("height : " + saveBuffer.GetInt(strHeight));
        }

        /// <summary>
        /// JVNセーブデータ保存時に使用するキーリスト
        /// </summary>
        public override List<string> GetSavePackKeys()
        {
            List<string> keys = base.GetSavePackKeys();

            // Lists the width and height keys along with the base keys.
            keys.AddRange(new string[]{
                strWidth,
                strHeight
            });

            return keys;
        }

        public override bool OnAfterLoad()
        {
            bool result = base.OnAfterLoad();
            // Applies the loaded size through SetSize after the base class has finished restoring.
            SetSize(plSize);

            return result;
        }
    } // class CsRenderTexturePlane
} // namespace DalraDor
