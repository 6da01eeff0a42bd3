using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// Base component for an image object, where every virtual member is empty or returns false,
    /// zero or a transparent color, so loading, drawing and pixel queries do nothing until a
    /// subclass overrides them.
    /// </summary>
    public class AtxImageBaseGameObject : MonoBehaviour
    {
        public bool IsTextureReadable;
        //! orderInLayer.
        /*!
         * レンダリング表示の表示順番.
         */
        public int orderInLayer;
        //! AnchorPointPosition.
        /*!
         * 画像の位置座標情報。
         * 本座標の情報を元に画像の表示先座標を計算する。
         */
        private Vector3 _anchor = new Vector3(0, 0, 0);
        /// <summary>
        /// Reads and writes the backing field directly with no checks, so the anchor stays at the
        /// origin until something assigns it.
        /// </summary>
        public Vector3 anchor
        {
            get { return this._anchor; }
            set { this._anchor = value; }
        }
        //! boundingBox.
        /*!
         * 画像全体を囲む矩形情報。
         */
        public Rect boundingBox { get; protected set; }

        //! rectangleList.
        /*!
         * 差分情報を展開する難度のための情報を保存する矩形情報リスト。
         */
        protected List<RectInt> rectangleList =  new List<RectInt>();
        /// <summary>
        /// Hands out the same list object rather than a copy, so rectangles a subclass adds later
        /// are visible through it.
        /// </summary>
        public IReadOnlyList<RectInt> RectangleList => rectangleList;

        //! imageAnchor.
        /*!
         * 画像のAnchorPointPosition。
         */
        public Vector2 imageAnchor { get; protected set; } = Vector2.zero;
        //! imageEmbeddedAnchor.
        /*!
         * 画像に設定された埋め込み情報。
         * 背景画像のAnchorPointPositionを兼ねる。
         */
        public Vector2 imageEmbeddedAnchor { get; protected set; } = Vector2.zero;
        //! imageOffset.
        /*!
         * 画像のオフセットに設定された情報。
         */
        public Vector2 imageOffset { get; protected set; } = Vector2.zero;


        /// <summary>
        /// Set only by ForceReload and never cleared in this class, so a subclass that reads it
        /// must reset it itself.
        /// </summary>
        protected bool forceReload;
        //! Attribute.
        /*!
         * 画像への各種属性を保存するクラスの参照。
         */
        public List<LayoutInfo.AttributeInfo> Attribute { get; protected set; }

        public virtual void Initialize(CsGraphic cg)
        {
        }

        public virtual void DestroyObject()
        {
        }

        public virtual void ClearObject()    
       {

       }

        public virtual void ChangePlane(CsPlane pl)
        {
        }

        /// <summary>
        /// Renames the GameObject from the argument and returns false, which means nothing was
        /// loaded; for example "bg01" gives the name "atxGraphic : bg01".
        /// </summary>
        public virtual bool LoadImage(string dif, ImageFlipAttribute flip = null)
        {
            name = "atxGraphic : " + dif;
            return false;
        }
        /// <summary>
        /// Only the id goes into the name and the filename is ignored here; id 5 gives "atxGraphic
        /// : 5".
        /// </summary>
        public virtual bool LoadImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
        {
            name = string.Format("atxGraphic : {0}", id);
            return false;
        }

        /// <summary>
        /// Uses the same naming rule as the id-based LoadImage, so a pattern load and a normal load
        /// with one id produce the same name.
        /// </summary>
        public virtual bool LoadPatternImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
        {
            name = string.Format("atxGraphic : {0}", id);
            return false;
        }

        public virtual void ReloadMaterials(Material[] materials = null)
        {
        }

        public virtual void ChangeBlur()
        {
        }

        public virtual bool CreateColorBox(Color32 color, Vector2 size)
        {
            return false;
        }

        public virtual void Invalidate()
        {
        }

        public virtual void Enable(bool enable)
        {
        }

        public virtual void SetColor(Color col)
        {
        }
        public virtual void SetStencil(int stencil)
        {
        }

        public virtual void EnableStencil(bool enable)
        {
        }

        public virtual void SetRenderingOrder(int order)
        {
        }

        public virtual void ChangeShader(Shader shader)
        {
        }

        public virtual void ChangeMaterial(Material mat)
        {
        }

        /// <summary>
        /// Only raises the flag; any reload has to be done by subclass code that checks it.
        /// </summary>
        public void ForceReload()
        {
            this.forceReload = true;
        }

        public virtual Vector2 GetRealAnchor()
        {
            return Vector2.zero;
        }

        /// <summary>
        /// The base version sets the output to transparent and returns false without checking the
        /// alpha limit.
        /// </summary>
        public virtual bool TryGetPixelByOffset(Vector2 pos, out Color32 color32, byte limitAlpha = 128)
        {
            color32 = Color.clear;
            return false;
        }
        /// <summary>
        /// Behaves the same as TryGetPixelByOffset in the base, with no lookup.
        /// </summary>
        public virtual bool TryGetPixel(Vector2 pos, out Color32 color32, byte limitAlpha = 128)
        {
            color32 = Color.clear;
            return false;
        }

        public virtual bool ShowMask(bool show)
        {
            return false;
        }
        public virtual void Sleep()
        {
        }

        public virtual void Resume()
        {
        }
    }

}
