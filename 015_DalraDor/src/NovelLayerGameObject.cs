/*
 * Gives a NovelLayer its Unity object. Each frame, Update asks the owner layer for a new position
 * and, when one is reported, writes it to the local transform with y negated. Initialize must
 * supply the owner before the first Update runs. The other methods reparent the object while
 * keeping its local values, destroy it together with its children, and optionally draw the text
 * area as a coloured square that CreateAreaColor creates and ChangeArea keeps in step.
 */
using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// NovelLayer用MonoBehaviour
    /// </summary>
    public class NovelLayerGameObject : MonoBehaviour
    {
        /// <summary>
        /// ユニークなレイヤーオブジェクト
        /// </summary>
        private NovelLayer OwnerLayer;
        /// <summary>
        /// 表示する座標
        /// </summary>
        private Vector3 Position;
        /// <summary>
        /// NovelLayerエリアを色付きで見えるようにする
        /// </summary>
        private CsColorMesh ColorGameObject;
        /// <summary>
        /// エリアを表示
        /// </summary>
        private Color32 Color = new Color32(0, 0, 128, 128);
        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
        }

        /// <summary>
        /// NovelLayer側が管理してるより、持っているのでそっちで捌いて貰う
        /// </summary>
        private void Update()
        {
            // When GetUpdatePosition reports no new position, the transform is left as it was.
            if (OwnerLayer.GetUpdatePosition(out var position))
            {
                Position = position;
                UpdatePosition();
            }
        }
        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// 反映処理
        /// </summary>
        private void UpdatePosition()
        {
            // Example: Position (100, 50, 0) becomes localPosition (100, -50, 0).
            transform.localPosition = new Vector3(Position.x, -Position.y, Position.z);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(NovelLayer layer)
        {
            OwnerLayer = layer;
        }

        /// <summary>
        /// 親を設定(LayerGameObject)
        /// </summary>
        public void SetParent(LayerGameObject parentLayer)
        {
            // Passing false keeps the local position, rotation and scale, so placement stays
            // relative to the new parent.
            transform.SetParent(parentLayer.transform, false);
        }
        /// <summary>
        /// 親を設定(特定GameObject)
        /// </summary>
        public void SetParent(GameObject gameObject)
        {
            transform.SetParent(gameObject.transform, false);
        }

        /// <summary>
        /// 表示を切り替え。デバック専用
        /// </summary>
        public void ChangeArea(Rect rect)
        {
            // Area changes are ignored until CreateAreaColor has made the mesh; that method then
            // applies the current TextArea itself.
            if (ColorGameObject != null)
            {
                var pos1 = rect.min.FlipY();
                var pos2 = rect.max.FlipY();
                ColorGameObject.SetSquare(pos1, pos2, Color);
            }
        }
        /// <summary>
        /// 色付きのメッシュを作製
        /// </summary>
        public void CreateAreaColor()
        {
            //作成済みならリターン
            if (ColorGameObject != null) return;

            //生成
            ColorGameObject = gameObject.CreateChild<CsColorMesh>(null);
            //OwnerLayer.TextArea反映
            ChangeArea(OwnerLayer.TextArea);
        }
    }
}
