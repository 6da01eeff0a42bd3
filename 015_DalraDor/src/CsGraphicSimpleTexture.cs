/*
 * CsGraphicSimpleTexture wraps a SimpleImageGameObject component, which Initialize creates under
 * GraphicBaseGameObject, and forwards the image, link plane, rendering order and bounding box to
 * it. Saving writes FileName under the "filename" key and adds that key to the pack keys.
 */
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
	public class CsGraphicSimpleTexture : CsGraphic
	{
		private const string strFilename = "filename";
		public SimpleImageGameObject SimpleImageGameObject { get; private set; }

		public CsGraphicSimpleTexture ()
		{
		}

		public override void Dispose ()
		{

			// Destroying GraphicImageGameObject also removes the SimpleImageGameObject component
			// on it. This happens before base disposal.
			if (this.GraphicImageGameObject != null) {
				GameObject.Destroy (this.GraphicImageGameObject);
				this.GraphicImageGameObject = null;
			}
			base.Dispose ();
		}

		//デストラクタ
		~CsGraphicSimpleTexture ()
		{
			if (isDispose == false && mainContext != null) {
				mainContext.Post (_ => Dispose (), null);
			}
		}

		//初期化
		protected override void Initialize ()
		{
			base.Initialize ();
			GraphicImageGameObject = new UnityEngine.GameObject ();
			SimpleImageGameObject = GraphicImageGameObject.AddComponent<SimpleImageGameObject> ();

			SimpleImageGameObject.Initialize (this);
			SimpleImageGameObject.transform.SetParent (GraphicBaseGameObject.transform, false);
		}

		//オブジェクトの破棄
		private void DestroyObject ()
		{
		}

		//グラフィックの消去
		public override void ClearGraphic ()
		{
			base.ClearGraphic ();
			if (this.SimpleImageGameObject != null) {
				this.SimpleImageGameObject.ClearObject ();
			}
		}
		
		public override void Invalidate (global::DalraDor.Status.CommonVisualStatus visualStatus)
		{
			base.Invalidate (visualStatus);
		}
		
		//状態の更新
		public override void UpdateStatus ()
		{
			base.UpdateStatus ();
		}

		//スプライトの変更
		public bool SetImage (Texture2D texture)
		{
			// Returns false before Initialize has created the component. Otherwise it returns
			// whatever the component's SetImage returns.
			if (this.SimpleImageGameObject == null) {
				return false;
			}
			var preVisualStatus = VisualStatusSet;
			var ret = this.SimpleImageGameObject.SetImage (texture);
			
			return ret;
		}
		//リンクプレーンの作成(full HD以外だと対応できない)
		public override bool SetLinkPlane (CsPlane plane)
		{
			// Always returns true, and the plane reaches the component only if it exists.
			base.SetLinkPlane (plane);
			if (this.SimpleImageGameObject != null) {
				this.SimpleImageGameObject.ChangePlane (plane);
			}
			return true;
		}
		
		private void SetRectangles()
		{
			var graphicVisual = newVisualStatus as GraphicVisualStatus;
			if( graphicVisual == null)
			{
				return;
			}
			// Copies the component's list so the visual status does not share it.
			graphicVisual.RectangleList = new System.Collections.Generic.List<RectInt>(SimpleImageGameObject.RectangleList);
		}

		//色調モードを設定
		public override void SetColorMode (CsGraphic.ColorMode mode)
		{
			base.SetColorMode (mode);
		}

		//ブラーレベルを設定
		public override void SetBlurLevel (float level)
		{
			base.SetBlurLevel (level);
		}

		//矩形情報
		public override Rect GetBoundingBox ()
		{
			// Gives Rect.zero when the component does not exist.
			Rect rect = Rect.zero;
			if (this.SimpleImageGameObject != null) {
				rect = this.SimpleImageGameObject.boundingBox;
			}
			return rect;
		}

		//描画順序の設定
		public override void SetRenderingOrder (int order)
		{
			// Unlike the other overrides here, this one does not call base and only forwards the
			// order to the component.
			if (this.SimpleImageGameObject != null) {
				this.SimpleImageGameObject.SetRenderingOrder (order);
			}
		}

		//セーブデータ作成
		public override void OnSaveData (SaveBuffer saveBuffer)
		{
			base.OnSaveData (saveBuffer);
			// The key written here must also be listed in GetSavePackKeys below.
			saveBuffer.SetString(strFilename, this.FileName);
		}

		//ロードデータの受け取り
		public override bool OnLoadData (SaveBuffer saveBuffer)
		{
			return base.OnLoadData (saveBuffer);
		}

		//セーブデータ作成が必要な詳細データのキー取得
		public override System.Collections.Generic.List<string> GetSavePackKeys()
		{
			var keys = base.GetSavePackKeys ();
			keys.Add (strFilename);
			return keys;
		}
	}
}
