/*
 * CsGraphicMeshPacking combines several CsGraphicMeshContainer meshes through a
 * PackingImageGameObject component, which Initialize creates under GraphicBaseGameObject. AddMesh
 * registers a container under an id and priority, appends its rectangles to the visual status,
 * grows the bounding box and makes itself the container's owner. After that, changes in the
 * container come back through UpdateMesh. Each change sets the updateMesh flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
	public class CsGraphicMeshPacking : CsGraphic
	{
		private const string strFilename = "filename";
		public PackingImageGameObject PackingImageGameObject { get; private set; }

		public Rect boundingBox{ get; private set; }
		/// <summary>
		/// Set to true by invalidation, status updates, plane changes, AddMesh and UpdateMesh.
		/// Nothing here resets it to false.
		/// </summary>
		public bool updateMesh { get; set; }

		public CsGraphicMeshPacking ()
		{
		}

		/// <summary>
		/// The component's objects are cleared before base disposal runs.
		/// </summary>
		public override void Dispose ()
		{
			if (PackingImageGameObject != null) {
				PackingImageGameObject.ClearObject ();
			}
			base.Dispose ();
		}

		//デストラクタ
		~CsGraphicMeshPacking ()
		{
			// Posts Dispose to mainContext because the finalizer does not run on the Unity main
			// thread.
			if (isDispose == false && mainContext != null) {
				mainContext.Post (_ => Dispose (), null);
			}
		}

		//初期化
		protected override void Initialize ()
		{
			base.Initialize ();
			GraphicImageGameObject = new UnityEngine.GameObject ();
			PackingImageGameObject = GraphicImageGameObject.AddComponent<PackingImageGameObject> ();
			PackingImageGameObject.Initialize (this);
			PackingImageGameObject.transform.SetParent (GraphicBaseGameObject.transform, false);
		}

		//オブジェクトの破棄
		private void DestroyObject ()
		{
		}

		//グラフィックの消去
		public override void ClearGraphic ()
		{
			base.ClearGraphic ();
			if (this.PackingImageGameObject != null) {
				this.PackingImageGameObject.ClearObject ();
			}
		}

		public override void Invalidate (global::DalraDor.Status.CommonVisualStatus visualStatus)
		{
			base.Invalidate (visualStatus);
			updateMesh = true;
		}

		//状態の更新
		public override void UpdateStatus ()
		{
			base.UpdateStatus ();
			//更新
			if( this.PackingImageGameObject != null )
			{
				// Both the old and the new visual status are invalidated, and each call also sets
				// updateMesh.
				Invalidate(oldVisualStatus);
				Invalidate(newVisualStatus);
			}
			updateMesh = true;
		}
		
		//リンクプレーンの作成(full HD以外だと対応できない)
		public override bool SetLinkPlane (CsPlane plane)
		{
			// Always returns true, whether or not the component exists.
			base.SetLinkPlane (plane);

			if (this.PackingImageGameObject != null) {
				this.PackingImageGameObject.ChangePlane (plane);
			}
			this.updateMesh = true;
			return true;
		}
		//上部にメッシュの追加
		public void AddMesh (int id, float pri, CsGraphicMeshContainer mesh)
		{
			// Nothing happens, not even SetOwner, until Initialize has created the component.
			if (this.PackingImageGameObject != null) {
				// referenceId is set before registration so that the id the container later passes
				// to UpdateMesh matches this one.
				mesh.referenceId = id;
				this.PackingImageGameObject.AddMeshContainer (id, pri, mesh);
				ApendRectangles(mesh);
				UnionBoundingBox(mesh);
				mesh.SetOwner (this);
				Invalidate (this.Status);
				this.updateMesh = true;
			}
		}

		//メッシュが不正になった場合
		public void UpdateMesh (int id)
		{
			updateMesh = true;

			if (this.PackingImageGameObject != null) {
				this.PackingImageGameObject.UpdateMeshContainer (id);
			}
		}

		//メッシュコンテイナの削除
		public void RerelaseMesh(int id)
		{
			// Dereferences the component without a null check, so Initialize must have run. The
			// rectangle list and bounding box are left as they are.
			this.PackingImageGameObject.EraseMeshContainer (id);
		}
		
		//マテリアルのセット
		public void SetMaterial(string stencil, string nonstencil)
		{
			this.PackingImageGameObject.SetMaterial (stencil, nonstencil);
		}

		//平板情報の接続
		private void ApendRectangles(CsGraphicMeshContainer mesh)
		{
			// Only appends, so rectangles accumulate across AddMesh calls. The list is created on
			// first use if it is null.
			var graphicVisual = newVisualStatus as GraphicVisualStatus;
			if( graphicVisual == null)
			{
				return;
			}
			if (graphicVisual.RectangleList == null) {
				graphicVisual.RectangleList = new List<RectInt>();
			}
			graphicVisual.RectangleList.AddRange(mesh.RectangleList);
		}

		//バウンディングボックスの結合
		private void UnionBoundingBox(CsGraphicMeshContainer mesh)
		{
			// Rect is a value type, so the union is taken on a local copy and then written back.
			Rect rect = mesh.GetBoundingBox();
			// The union result is stored back into the property.
			Rect box = boundingBox;
			box.Union(rect);
			boundingBox = box;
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
			return this.boundingBox;
		}
		//属性情報を取得
		public override CsGraphic.AttributeInfo GetAttribute (int id)
		{
			// Returns a copy of the first attribute whose id matches. The result is null when
			// there is no component, no attribute list or no match.
			CsGraphic.AttributeInfo ai = null;
			if( PackingImageGameObject != null )
			{
				List<LayoutInfo.AttributeInfo> list = PackingImageGameObject.Attribute;
				if( list != null )
				{
					foreach (LayoutInfo.AttributeInfo info in list) {
						if (info.id == id) {
							ai = new CsGraphic.AttributeInfo ();
							ai.x = info.x;
							ai.y = info.y;
							ai.width = info.width;
							ai.height = info.height;
							ai.color = info.color;
							break;
						}
					}
				}
			}
			return ai;
		}

		//描画順序の設定
		public override void SetRenderingOrder (int order)
		{
			base.SetRenderingOrder (order);
			if (this.PackingImageGameObject != null) {
				this.PackingImageGameObject.SetRenderingOrder (order);
			}
		}

		//中間描画レイヤー使用対応
		public void RenderingNow()
		{
			if (PackingImageGameObject != null) {
				PackingImageGameObject.RenderingNow ();
			}
		}

		//セーブデータ作成
		public override void OnSaveData (SaveBuffer saveBuffer)
		{
			base.OnSaveData (saveBuffer);
		}

		//ロードデータの受け取り
		public override bool OnLoadData (SaveBuffer saveBuffer)
		{
			// Drops the component's current objects after the base load, so the meshes have to be
			// added again.
			var value = base.OnLoadData (saveBuffer);
			if( PackingImageGameObject != null )
			{
				PackingImageGameObject.ClearObject();
			}
			return value;
		}

		//セーブデータ作成が必要な詳細データのキー取得
		public override List<string> GetSavePackKeys()
		{
			var keys = base.GetSavePackKeys ();
			return keys;
		}
	}

}
