/*
 * Provides the shared behaviour of plane layers: it decides whether a plane is positioned under
 * the default 2D or the default 3D layer set, holds blend, mask and color settings, and sends
 * motion commands to the plane's visual status set. Subclasses override the virtual setters,
 * UpdateObjectName and Renderer, so the same calls reach their own game objects. Saving writes the
 * settings and the target mode as a short key. Loading only stores these values; OnAfterLoad then
 * re-links the layer and calls each setter again, so loaded values reach subclass objects only in
 * that second step.
 */
using System.Collections.Generic;
using DalraDor.File;
using static DalraDor.CsGraphic;
using UnityEngine;
using DalraDor.Status;
using DalraDor.Motion;

namespace DalraDor
{
    public class CsPlaneBase : CsLayerBase, IKeyName
    {
        /// <summary>
        /// 座標変換の対象レイヤーセットタイプ
        /// </summary>
        public DisplayTargetType DisplayTarget { get; protected set; } = DisplayTargetType.LayerSet2D;

        /// <summary>
        /// Fixed at 0; it becomes the sorting order of planes that are not placed in the 3D layer
        /// set.
        /// </summary>
        protected int Priority => 0;

        public PlaneBaseGameObject PlaneBaseGameObject { get; protected set; }
        /// <summary>
        /// Null here, so SetRenderingOrder does nothing unless a subclass returns its own renderer.
        /// </summary>
        public virtual Renderer Renderer => null;

        /// <summary>
        /// CsRenderTexturePlane reads this during 2D positioning; when true, half the screen
        /// resolution is subtracted from the position.
        /// </summary>
        public bool enableCorrectPosition = true;

        /// <summary>
        /// Members are saved as ints by OnSaveData and cast back on load, so renumbering or
        /// reordering them changes how existing save data is read. Inversion and Double take the
        /// implicit values 4 and 5.
        /// </summary>
        public enum BlendMode
        {
            Normal = 0,
            Add1 = 1,
            Add2 = 2,
            Multiple = 3,
            Inversion,
            Double,
        }

        protected BlendMode blendMode = BlendMode.Normal;
        protected string maskTextureName = "";

        /// <summary>
        /// Saved as an int. ClearPlane and OnAfterLoad pass it back through SetColorMode so that
        /// overrides apply it to their objects.
        /// </summary>
        public ColorMode colorMode { get; protected set; }

        /// <summary>
        /// リンクキーネーム。
        /// 設定されているときロード時に改めて座標系設定を行う。
        /// </summary>
        private string targetKeyName = "";

        /// <summary>
        /// Keys in the save buffer. If one changes, values written under the old key are no longer
        /// read back.
        /// </summary>
        private const string strBlendMode = "blendMode";
        private const string strMaskTextureName = "maskName";
        private const string strTarget = "target";
        private const string strColorMode = "colorMode";

        public CsPlaneBase()
        {
            // Subclass constructors run after this one and overwrite LayerType. The status set
            // created here is the one that motions and positioning work on.
            LayerType = LayerType.PlaneBase;
            VisualStatusSet = new PlaneVisualStatusSet();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        ~CsPlaneBase()
        {
            Dispose();
        }

        /// <summary>
        /// キーネームを再構築する。
        /// 既存のオブジェクトは削除される為、更新を行う場合は都度再構築
        /// </summary>
        public virtual void UpdateKeyName(string keyName)
        {
            KeyName = keyName;
            LayerName = keyName;

            // Runs after KeyName is assigned. The overrides shown ignore the argument and ask
            // their game objects to rename themselves, so KeyName must already hold the new value.
            UpdateObjectName(KeyName);
            VisualStatusSet.Name = keyName;
        }

        /// <summary>
        /// Boject名のみ変更する場合に使用する
        /// </summary>
        protected virtual void UpdateObjectName(string name)
        {
        }

        public override bool SetMotion(string[] param)
        {
            return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
        }

        public override bool InsertTopMotion(string[] param)
        {
            return MotionPlayer.InsertTopPlaneMotion(VisualStatusSet, param);
        }

        /// <summary>
        /// ExecuteScriptで保存されたモーションをセットする
        /// </summary>
        public override void InsertMotionList(List<CsMotion> list)
        {
            // Each motion is pointed at this plane's status set before the base class receives the
            // list, so replaying it animates this plane.
            foreach (var motion in list)
            {
                motion.ChangeTargetStatus(VisualStatusSet);
            }

            base.InsertMotionList(list);
        }

        /// <summary>
        /// プレーン削除処理。
        /// 削除は行わず、初期値を設定する。
        /// </summary>
        public virtual void ClearPlane()
        {
            // Re-linking to the 2D root comes first; it sets IsFirstVisualStatus only if the
            // parent actually changes. Motions and status are cleared next, and the current color
            // mode is passed again so subclass overrides apply it once more.
            SetTargetLayer2D();
            ClearMotion();
            ClearStatus();
            SetColorMode(colorMode);
        }

        /// <summary>
        /// プレーン複製作成
        /// </summary>
        public void CopyStatus(CsPlaneBase src)
        {
            // Copies only visual status and motion state. Blend mode, mask, color mode and display
            // target stay as they are on this plane.
            VisualStatusSet.Copy(src.VisualStatusSet);
            MotionPlayer.Copy(src.MotionPlayer);
        }

        /// <summary>
        /// レイヤID作成
        /// </summary>
        public void MakeLayerId()
        {
            // The id is created once; later calls keep the existing instance.
            if (LayerId == null)
            {
                LayerId = new CsLayerId(this);
            }
        }

        /// <summary>
        /// ブレンドモードを設定
        /// </summary>
        public virtual void SetBlendMode(BlendMode mode)
        {
            blendMode = mode;
        }

        /// <summary>
        /// マスク画像を設定
        /// </summary>
        public virtual void SetMask(string maskName)
        {
            maskTextureName = maskName;
        }

        /// <summary>
        /// 座標系を3D平面に設定
        /// </summary>
        public void SetTargetLayer3D()
        {
            string keyName = GetKeyNameType();
            var layerSet = LayerSetManager.Instance.DefaultVisual3DLayerSet;
            // The name from GetKeyNameType selects a layer in the default 3D set. If no layer has
            // that name, the set's root layer is used.
            var layer = layerSet.GetNamedLayer(keyName) ?? layerSet.RootLayer;

            SetLinkLayer(layer, DisplayTargetType.LayerSet3D);
            // Set even when SetLinkLayer returned early because this layer was already the parent.
            VisualStatusSet.IsPosition3D = true;
        }

        /// <summary>
        /// 座標系を2D平面に設定
        /// </summary>
        public void SetTargetLayer2D()
        {
            var layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

            SetLinkLayer(layer, DisplayTargetType.LayerSet2D);
            VisualStatusSet.IsPosition3D = false;
        }

        /// <summary>
        /// 座標系の親レイヤーをセット
        /// </summary>
        /// <param name="layer">セットする親レイヤー</param>
        /// <param name="newDisplayTarget">セットするレイヤーのタイプ</param>
        public virtual bool SetLinkLayer(CsLayer layer, DisplayTargetType newDisplayTarget)
        {
            if (layer == null)
            {
                return false;
            }

            // Linking to the current parent returns true without changing DisplayTarget or
            // IsFirstVisualStatus. The plane then keeps its previous target type, even when a
            // different type was requested.
            if (ParentLayer == layer)
            {
                return true;
            }

            SetParentLayer(layer);
            DisplayTarget = newDisplayTarget;
            IsFirstVisualStatus = true;

            return true;
        }

        /// <summary>
        /// PositionZの値に従い、レイヤーにレンダリング順を設定する 
        /// </summary>
        protected void SetOrderByPositionZ()
        {
            // Depth is the parent's z plus this plane's z, negated and truncated toward zero.
            // Example: 10 + 5.5 = 15.5 gives sorting order -15. Deeper planes get lower orders, so
            // Unity draws them behind shallower ones.
            float order = ParentLayer?.VisualStatusSet.Now.Position.z ?? 0;
            order += VisualStatusSet.Now.Position.z;

            SetRenderingOrder((int)-order);
        }

        /// <summary>
        /// レンダリング順を設定
        /// </summary>
        public virtual void SetRenderingOrder(int order)
        {
            // Read once, because an override may compute the property on each access.
            var renderer = Renderer;
            if (renderer != null)
            {
                renderer.sortingOrder = order;
            }
        }

        public virtual void SetViewport(Rect area)
        {

        }

        /// <summary>
        /// カラーモードを変更する
        /// </summary>
        public virtual void SetColorMode(ColorMode mode)
        {
            colorMode = mode;
        }

        public override string TargetModeToSaveKey()
        {
            // Any other target produces an empty string, which TargetModeFromSaveKey ignores on
            // load.
            return DisplayTarget switch
            {
                DisplayTargetType.LayerSet2D => "2D",
                DisplayTargetType.LayerSet3D => "3D",
                _ => "",
            };
        }

        private void TargetModeFromSaveKey(string key)
        {
            // A blank or unrecognised key leaves the current parent layer as it is.
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            switch (key)
            {
                case "2D":
                    SetTargetLayer2D();
                    break;
                case "3D":
                    SetTargetLayer3D();
                    break;
            }
        }

        /// <summary>
        /// セーブする際に呼ばれるメソッド
        /// </summary>
        public override void OnSaveData(SaveBuffer saveBuffer)
        {
            base.OnSaveData(saveBuffer);

            saveBuffer.SetInt(strBlendMode, (int)blendMode);
            saveBuffer.SetString(strMaskTextureName, maskTextureName);
            saveBuffer.SetString(strTarget, TargetModeToSaveKey());
            saveBuffer.SetInt(strColorMode, (int)colorMode);
        }

        /// <summary>
        /// ロードする際に呼ばれるメソッド
        /// </summary>
        public override bool OnLoadData(SaveBuffer saveBuffer)
        {
            bool isLoad = base.OnLoadData(saveBuffer);

            blendMode = (BlendMode)saveBuffer.GetInt(strBlendMode);
            maskTextureName = saveBuffer.GetString(strMaskTextureName);
            // Only stored here. The layer is re-linked in OnAfterLoad through
            // TargetModeFromSaveKey.
            targetKeyName = saveBuffer.GetString(strTarget);
            colorMode = (ColorMode)saveBuffer.GetInt(strColorMode);

            return isLoad;
        }

        /// <summary>
        /// デバッグデータ出力
        /// </summary>
        public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            base.OnDebugData(saveBuffer, text);

            text.Add("[CsPlaneBase]");
            // Prints only blend mode and mask name, read back from the buffer, so the output shows
            // saved values rather than the live fields.
            text.Add(string.Format("{0} : {1}", strBlendMode, saveBuffer.GetInt(strBlendMode)));
            text.Add("maskName : " + saveBuffer.GetString(strMaskTextureName));
        }

        /// <summary>
        /// ロード直後に呼ばれるメソッド
        /// </summary>
        public override bool OnAfterLoad()
        {
            bool result = base.OnAfterLoad();

            // The layer is re-linked first. Then each virtual setter runs with the loaded value,
            // because OnLoadData assigned the fields directly and the overrides that push values
            // to game objects were not yet called.
            TargetModeFromSaveKey(targetKeyName);
            SetBlendMode(blendMode);
            SetMask(maskTextureName);
            SetColorMode(colorMode);

            return result;
        }

        /// <summary>
        /// JVNセーブデータ保存時に使用するキーリスト
        /// </summary>
        public override List<string> GetSavePackKeys()
        {
            List<string> keys = base.GetSavePackKeys();
            // Appends only the blend mode key to the base list.
            keys.Add(strBlendMode);

            return keys;
        }
    } // class CsPlaneBase
} // namespace DalraDor
