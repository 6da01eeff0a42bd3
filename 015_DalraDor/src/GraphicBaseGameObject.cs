/*
 * Base MonoBehaviour that links a Unity GameObject to the CsGraphic owning it. Initialize stores
 * that owner. The read-only status properties, SetName and SetHierarchy all read through the
 * owner, so Initialize must run before any of them.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// CSG 継承基礎
    /// </summary>
    public class GraphicBaseGameObject : MonoBehaviour
    {
        /// <summary>
        /// Set only by Initialize, and dereferenced without a null check by every member that reads
        /// it.
        /// </summary>
        protected CsGraphic OwnerGraphic;

        #region Property

        /// <summary>
        /// 表示中かどうか
        /// </summary>
        [SerializeField] private bool IsDisplay => OwnerGraphic.Status.IsDisplay;

        /// <summary>
        /// アンカー座標
        /// </summary>
        [SerializeField] private Vector3 Anchor => OwnerGraphic.Status.Anchor;

        /// <summary>
        /// 座標
        /// </summary>
        [SerializeField] private Vector3 Position => OwnerGraphic.Status.Position;

        /// <summary>
        /// 拡大縮小
        /// </summary>
        [SerializeField] private Vector3 Scale => OwnerGraphic.Status.Scale;

        /// <summary>
        /// 回転角度
        /// </summary>
        [SerializeField] private Vector3 Rotate => OwnerGraphic.Status.Rotate;

        /// <summary>
        /// オフセット座標
        /// </summary>
        [SerializeField] private Vector3 Shift => OwnerGraphic.Status.Shift;

        /// <summary>
        /// カラー情報
        /// </summary>
        [SerializeField] private Color32 Color => OwnerGraphic.Status.Color;

        /// <summary>
        /// トーン情報(buffer)
        /// </summary>
        [SerializeField] private Color Tone => OwnerGraphic.Status.Tone;

        #endregion

        /// <summary>
        /// 初期化
        /// </summary>
        void Start()
        {
        }

        /// <summary>
        /// フレーム更新
        /// </summary>
        void Update()
        {
        }
        
        /// <summary>
        /// 初期化(CsGraphicBaseImp用)
        /// </summary>
        /// <param name="graphic">対称に紐付けるCsGraphic</param>
        public virtual void Initialize(CsGraphic graphic)
        {
            // Derived classes that override this call the base version so that the owner is still
            // recorded.
            OwnerGraphic = graphic;
        }

        /// <summary>
        /// The name built here starts with "GraphicBase : " and ends with the owner's KeyName.
        /// </summary>
        public virtual void SetName()
        {
            gameObject.name = "GraphicBase : " + OwnerGraphic.KeyName;
        }

        /// <summary>
        /// 自分が所属するレイヤーの下に自分を配置する
        /// </summary>
        public void SetHierarchy()
        {
            // Places this object under its owner's layer. For a Plane-type layer, the parent is
            // the plane's VRAM object when the layer is a CsPlane or a CsColorPlane. Any other
            // Plane-type layer keeps BaseGameObject as the parent.
            var layer = OwnerGraphic.ParentLayer;
            var layerType = layer.LayerType;
            var baseGameObject = layer.BaseGameObject;
            if (layerType == LayerType.Plane)
            {
                var plane = layer as CsPlane;
                if (plane != null)
                {
                    baseGameObject = plane.PlaneVramGameObject.gameObject;
                }
                else
                {
                    var colorPlane = layer as CsColorPlane;
                    if (colorPlane != null)
                    {
                        baseGameObject = colorPlane.PlaneVramGameObject.gameObject;
                    }
                }
            }
            
            // Passing false for worldPositionStays keeps the local position, rotation and scale
            // values as they are, instead of preserving the world placement.
            gameObject.transform.SetParent(baseGameObject.transform, false);
        }

        /// <summary>
        /// 破壊
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
