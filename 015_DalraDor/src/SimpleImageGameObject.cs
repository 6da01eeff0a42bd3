/*
 * Shows one texture as a single sprite on this GameObject, pivoted at its top-left corner.
 * SetImage clears first, then adds a new SpriteRenderer and reapplies the stored sort order, so
 * SetRenderingOrder may be called before or after an image is set.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalraDor
{
	public class SimpleImageGameObject : MonoBehaviour
	{
		public Rect boundingBox { get; private set; }
		public Vector3 anchor
		{
			get { return this._anchor; }
			set { this._anchor = value; }
		}
		public Vector2 imageAnchor { get; private set; } = Vector2.zero;
		public Vector2 imageOffset { get; private set; } = Vector2.zero;

		public IReadOnlyList<RectInt> RectangleList => this.rectangleList;

		Vector3 _anchor = new Vector3(0, 0, 0);
        List<RectInt> rectangleList = new List<RectInt>();
		CsGraphic OwnerGraphic;
		int orderInLayer = 0;
		SpriteRenderer spriteRenderer;

		void Start()
		{
		}

		void Update()
		{
		}

		public void Initialize(CsGraphic cg)
		{
			this.OwnerGraphic = cg;
		}

		public void ClearObject()
		{
			this.rectangleList.Clear();
			if (this.spriteRenderer != null)
			{
				// DestroyImmediate removes the component at once, so SetImage can add a new
				// SpriteRenderer within the same call.
				GameObject.DestroyImmediate(this.spriteRenderer);
				this.spriteRenderer = null;
			}

			this.gameObject.name = "Cleared Image";
		}

        /// <summary>
        /// レイヤー内のプレーンを変更
        /// 放っておいても問題ない
        /// </summary>
        /// <param name="pl"></param>
        public void ChangePlane(CsPlane pl)
        {
        }

        public bool SetImage(Texture2D texture)
		{
			this.ClearObject();

			// Uses the whole texture with pivot (0, 1) at its top-left corner, at one pixel per
			// world unit.
			Rect rect = new Rect(0, 0, texture.width, texture.height);
            Vector2 pivot = new Vector2(0.0f, 1.0f);
			this.spriteRenderer = this.gameObject.AddComponent<SpriteRenderer>();
			this.spriteRenderer.sprite = Sprite.Create(texture, rect, pivot, 1.0f);
			this.SetRenderingOrder(orderInLayer);
			return true;
		}

		public void SetRenderingOrder(int order)
		{
			if (this.spriteRenderer != null)
			{
				this.spriteRenderer.sortingOrder = order;
				this.spriteRenderer.sortingLayerName = "Default";
            }

			// Stored even when there is no renderer, so the next SetImage applies it.
			this.orderInLayer = order;
		}
	}
}
