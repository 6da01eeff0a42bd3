/*
 * CsGraphicMeshContainer builds one Unity Mesh and its texture array from one of three sources: an
 * ATX image through AtxFileInfoUnity, a region of a Texture2D, or a solid box drawn with the white
 * texture. Each loader first drops the previous mesh. It then records a bounding box and a
 * rectangle list, copies the rectangles into the new visual status, and stores the textures with
 * clamp wrapping. The container does not draw itself. After SetOwner, clearing, invalidation,
 * status updates, ReadFile and CreateFromTexture each call the owning CsGraphicMeshPacking's
 * UpdateMesh with referenceId so the packing object can rebuild. UpdateStatus also recomputes the
 * transform matrix from the status and the parent layer.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
	public class CsGraphicMeshContainer : CsGraphic
	{
		/// <summary>
		/// SetPositionMode turns this into the bool positionMode: Scene gives true and any other
		/// value gives false. ReadFile passes that bool to AtxFileInfoUnity.
		/// </summary>
		public enum PositionMode
		{
			Scene = 0,
			Fes = 1,
		}

		/// <summary>
		/// Records which loader built the current mesh. ReadFile sets Atx and CreateFromTexture
		/// sets Reference.
		/// </summary>
		public enum ImageMode
		{
			Atx = 0,
			ColorBox = 1,
			Reference = 2,
		}

		private CsGraphicMeshPacking ownerGraphic;
		private ImageMode imageMode = ImageMode.Atx;

		private AtxImage atxImage = null;
		private const string strFilename = "filename";

		public int imageID { get; private set; }

		//表示用Mesh情報
		public Mesh modelMesh { get; private set; }

		public Texture2D[] Textures { get; private set; }

		public Matrix4x4 matrix { get; private set; }

		public Rect boundingBox { get; private set; }

		/// <summary>
		/// Each loader replaces this list outright rather than appending to it, so it only
		/// describes the latest image.
		/// </summary>
		private List<RectInt> rectangleList = new List<RectInt>();

		public IReadOnlyList<RectInt> RectangleList { get { return this.rectangleList; } }

		public bool positionMode { get; private set; }

		public string sourceFileName { get; private set; } = "";
		public Vector2 imageAnchor { get; private set; } = Vector2.zero;
		public Vector2 imageOffset { get; private set; } = Vector2.zero;

		/// <summary>
		/// ReadFile applies this through SetStatusTone before loading. It starts as white and
		/// changes only through SetPreTone.
		/// </summary>
		private Color preTone = UnityEngine.Color.white;

		public bool enableStencil = true;
		public int stencilNo = 10;

		public CsGraphicMeshContainer ()
		{
		}

		/// <summary>
		/// Calls base first, then ClearGraphic, which also notifies the owner. The texture entries
		/// are only set to null, because they belong to the AtxImage, the caller or
		/// Texture2D.whiteTexture.
		/// </summary>
		public override void Dispose ()
		{
			base.Dispose ();
			ClearGraphic ();
			if (Textures != null) {
				for (int i = 0; i < Textures.Length; i++) {
					Textures [i] = null;
				}
				Textures = null;
			}
		}

		//デストラクタ
		~CsGraphicMeshContainer ()
		{
			// The finalizer runs off the main thread, so Dispose is posted to mainContext, where
			// Unity objects may be touched.
			if (isDispose == false && mainContext != null) {
				mainContext.Post (_ => Dispose (), null);
			}
		}

		//初期化
		protected override void Initialize ()
		{
		}

		//オブジェクトの破棄
		private void DestroyObject ()
		{
		}

		//グラフィックの消去
		public override void ClearGraphic ()
		{
			base.ClearGraphic ();
			// An exception while clearing the mesh is swallowed so that the owner is still
			// notified afterwards.
			try {
				if (this.modelMesh != null) {
					this.modelMesh.Clear ();
					this.modelMesh = null;
				}
			} catch {
			}
			SendUpdateToOwner();
		}

		public override void Invalidate (CommonVisualStatus visualStatus)
		{
			base.Invalidate (visualStatus);
			SendUpdateToOwner();
		}

		//状態の更新
		public override void UpdateStatus ()
		{
			base.UpdateStatus ();
			// Runs after base.UpdateStatus so the matrix reads the updated Status values.
			SetMatrix ();

			//自身の更新
			SendUpdateToOwner();
		}

		public void SetPositionMode (PositionMode mode)
		{
			this.positionMode = false;
			if (mode == PositionMode.Scene) {
				this.positionMode = true;
			}
		}

		/// <summary>
		/// Returns the load result, but the file name, id and Atx mode are recorded and the owner
		/// is notified even when loading fails. In that case the mesh has already been dropped.
		/// </summary>
		public bool ReadFile (AtxImage atx, string filename, int id)
		{
			//過去の表示状態のバックアップ
			var preVisualStatus = VisualStatusSet;
			
			this.atxImage = atx;

			//トーンの設定
			SetStatusTone(this.preTone);
			

			//メッシュ情報の作成
			AtxFileInfoUnity atxFileInfo = new AtxFileInfoUnity (this.atxImage, filename, id, null, this.positionMode);
			var loadResult = LoadImage (atxFileInfo);
			
			//管理情報
			this.sourceFileName = filename;
			this.imageID = id;

			//変更の記録
			this.atxImage = atx;
			this.imageMode = ImageMode.Atx;

			SendUpdateToOwner();
			
			return loadResult;
		}
		
		//テクスチャから生成
		public bool CreateFromTexture(Texture2D tex, Rect area)
		{
			// A null texture returns false before any state changes.
			if (tex == null) {
				return false;
			}
			//メッシュ情報の作成
			LoadImage (tex, area);
			
			//管理情報
			this.sourceFileName = "";
			this.imageID = 0;
			this.atxImage = null;

			//変更の記録
			this.imageMode = ImageMode.Reference;
			SendUpdateToOwner();
			
			return true;
		}

		//メッシュの作成
		private bool LoadImage (AtxFileInfo atxFileInfo)
		{
			//既存メッシュのクリア
			if (this.modelMesh != null) {
				this.modelMesh.Clear ();
				this.modelMesh = null;
			}

			//ファイルの読み込み
			if (!atxFileInfo.Load ()) {
				// The old mesh is already gone at this point, while Textures, the bounding box and
				// the rectangles keep their previous values.
				return false;
			}

			AtxFileInfo.ImageFlipAttribute flipAttr = atxFileInfo.imageFlipAttribute;
			AtxMeshGroup.TextureSet[] textureSets = atxFileInfo.TextureSets;
			int textureCount = atxFileInfo.TextureCount;
			this.boundingBox = atxFileInfo.BoundingBox;

			//平板情報の作成
			this.rectangleList = atxFileInfo.RectangleList;
			SetRectangles ();

			//メッシュの作成
			this.modelMesh = CreateMesh (atxFileInfo);
			this.imageAnchor = atxFileInfo.Anchor;
			// The offset is the bounding box's position, and the anchor comes from the file.
			this.imageOffset = atxFileInfo.BoundingBox.position;

			//テクスチャの受け取り
			this.Textures = new Texture2D[textureCount];
			int outIndex = 0;
			foreach (AtxMeshGroup.TextureSet info in textureSets) {
				AtxImage atx = atxFileInfo.atxImage as AtxImage;
				foreach (AtxMaretialInfo matInfo in info.TextureIndexList) {
					// textureNo indexes into the AtxImage's own texture array. Clamp is therefore
					// set on the shared texture object, not on a copy.
					this.Textures [outIndex] = atx.texture2D [matInfo.textureNo];
					this.Textures [outIndex].wrapMode = TextureWrapMode.Clamp;
					outIndex++;
				}
			}

			return true;
		}
		
		//テクスチャから生成
		private bool LoadImage (Texture2D texture, Rect area)
		{
			//既存メッシュのクリア
			if (this.modelMesh != null) {
				this.modelMesh.Clear ();
				this.modelMesh = null;
			}

			// The bounding box and the single rectangle cover the whole texture, while the mesh
			// itself uses only area.
			this.boundingBox = new Rect(0,0,texture.width,texture.height);

			//平板情報の作成
			this.rectangleList = new List<RectInt>();
			this.rectangleList.Add(new RectInt(0, 0, texture.width, texture.height));
			SetRectangles ();
			
			//メッシュの作成
			this.modelMesh = CreateMesh (texture, area);
			this.imageAnchor = Vector2.zero;
			this.imageOffset = Vector2.zero;

			//テクスチャの受け取り
			this.Textures = new Texture2D[1];
			this.Textures [0] = texture;
			this.Textures [0].wrapMode = TextureWrapMode.Clamp;

			return true;
		}
		
		/// <summary>
		/// StartIndex holds one more entry than there are submeshes. Submesh j takes the indices
		/// from startIndex[j] up to startIndex[j+1]. For example, {0,6,12} gives submesh 0 indices
		/// 0–5 and submesh 1 indices 6–11.
		/// </summary>
		public Mesh CreateMesh(AtxFileInfo atxFileInfo)
		{
			Mesh mesh = new Mesh ();
			mesh.subMeshCount = atxFileInfo.TextureCount;
			mesh.SetVertices (atxFileInfo.Vertices);
			mesh.SetUVs (0, atxFileInfo.Uvs);
			int[] startIndex = atxFileInfo.StartIndex;
			List<int> indexList = atxFileInfo.IndexList;

			for (int j = 0; j < startIndex.Length - 1; j++) {
				mesh.SetTriangles (indexList.GetRange (startIndex [j], startIndex [j + 1] - startIndex [j]), j);
			}
			mesh.RecalculateBounds ();
			mesh.RecalculateNormals();

			return mesh;
		}
		
		/// <summary>
		/// Builds a two-triangle quad whose UVs are the area divided by the texture size, clamped
		/// to 0..1. With center true and area (0,0,100,50), cx=50 and cy=25, so the vertices are
		/// (-50,-25), (50,25), (50,-25) and (-50,25).
		/// </summary>
		public Mesh CreateMesh(Texture2D texture, Rect area, bool center = true)
		{
			Mesh mesh = new Mesh ();
			mesh.subMeshCount = 1;
			
			float x = area.position.x;
			float y = area.position.y;
			float w = area.width;
			float h = area.height;
			float tw = texture.width;
			float th = texture.height;
			
			float cx = 0;
			float cy = 0;
			if (center) {
				cx = w * 0.5f;
				cy = h * 0.5f;
			}
			
			//座標
			mesh.vertices = new Vector3[4] {
				new Vector3 (x - cx, (y - h) + cy, 0f),
				new Vector3 (x + w - cx, (y + h) - h + cy, 0f),
				new Vector3 (x + w - cx, (y - h) + cy, 0f),
				new Vector3 (x - cx, (y + h) - h + cy, 0f)
			};
			
			//テクスチャ座標
			mesh.uv = new Vector2[4] {
				new Vector2 (Mathf.Clamp (x / tw, 0f, 1f), Mathf.Clamp (y / th, 0f, 1f)),
				new Vector2 (Mathf.Clamp ((x + w) / tw, 0f, 1f), Mathf.Clamp ((y + h) / th, 0f, 1f)),
				new Vector2 (Mathf.Clamp ((x + w) / tw, 0f, 1f), Mathf.Clamp (y / th, 0f, 1f)),
				new Vector2 (Mathf.Clamp (x / tw, 0f, 1f), Mathf.Clamp ((y + h) / th, 0f, 1f))
			};
			
			//描画順
			mesh.triangles = new int[6] {
				0,
				3,
				1,
				0,
				1,
				2
			};

			// The bounds are set by hand to a w×h box centred on the origin instead of being
			// recalculated. They match the vertices only when the quad is centred and x=y=0.
			mesh.bounds = new Bounds (Vector3.zero, new Vector3 (w, h));
			mesh.RecalculateNormals();

			return mesh;
		}

		//指定サイズで四角形だけのメッシュを作成
		public override bool CreateColorBox (Color32 color, Vector2 size)
		{
			//既存メッシュのクリア
			if (this.modelMesh != null) {
				this.modelMesh.Clear ();
				this.modelMesh = null;
			}

			Texture2D whiteTexture = Texture2D.whiteTexture;

			//サイズ
			this.boundingBox = new Rect(Vector2.zero, size);

			//平板情報の作成
			this.rectangleList = new List<RectInt>();
			// The size is truncated to int for the rectangle, while the bounding box keeps the
			// float size.
			this.rectangleList.Add(new RectInt(0, 0, (int)size.x, (int)size.y));
			SetRectangles ();
			
			//メッシュの作成
			this.modelMesh = CreateMesh (whiteTexture, this.boundingBox);
			this.imageAnchor = Vector2.zero;
			this.imageOffset = Vector2.zero;

			//テクスチャの受け取り
			this.Textures = new Texture2D[1];
			this.Textures [0] = whiteTexture;
			this.Textures [0].wrapMode = TextureWrapMode.Clamp;
			return true;
		}

		//リンクプレーンの作成(full HD以外だと対応できない)
		public override bool SetLinkPlane (CsPlane plane)
		{
			//リンクプレーンは無効
			return false;
		}

		//参照の設定
		public void SetOwner(CsGraphicMeshPacking cg)
		{
			this.ownerGraphic = cg;
		}

		//参照元に更新を通知
		private void SendUpdateToOwner()
		{
			// Does nothing until SetOwner has been called. The owner finds this container by
			// referenceId, which AddMesh assigns.
			if (this.ownerGraphic != null) {
				this.ownerGraphic.UpdateMesh (referenceId);
			}
		}

		private void SetRectangles()
		{
			// Copies the list, so the visual status never shares rectangleList. It is skipped when
			// newVisualStatus is not a GraphicVisualStatus.
			var graphicVisual = newVisualStatus as GraphicVisualStatus;
			if( graphicVisual == null)
			{
				return;
			}
			graphicVisual.RectangleList = new List<RectInt>(RectangleList);
		}

		//矩形情報
		public override Rect GetBoundingBox()
		{
			return this.boundingBox;
		}

		//属性情報を取得
		public override AttributeInfo GetAttribute (int id)
		{
			return null;
		}

		//画像のアンカー取得
		public Vector2 GetImageAnchor()
		{
			return Vector2.zero;
		}
		
		//描画順序の設定
		public override void SetRenderingOrder (int order)
		{
			base.SetRenderingOrder (order);
		}

		//シェーダーの設定
		public void ChangeShader (string shadername)
		{

		}

		//生成と設定のコピー
		public override CsGraphic MakeClone ()
		{
			//なし
			return null;
		}
		
		public void SetPreTone(Color tone)
		{
			this.preTone = tone;
		}

		/// <summary>
		/// Builds Translate · Rz · Ry · Rx · Scale, so a point is scaled, rotated about X, then Y,
		/// then Z, and finally moved. The rotations are in radians, negated and multiplied by
		/// 57.29578 (degrees per radian); rot.z = π/2 becomes -90° about Z. Y is flipped, z comes
		/// from the anchor, and the parent layer's position is added unflipped.
		/// </summary>
		void SetMatrix ()
		{
			//移動
			Vector3 pos = Status.Position.FlipY ();
			Vector3 rot = Status.Rotate;
			Vector3 scale = Status.Scale;
			Vector3 anchor;
			GetUpdateAnchor (out anchor);
			pos.z = anchor.z;
			if (ParentLayer != null) {
				var layerStatus = ParentLayer.Status;
				pos += layerStatus.Position;
			}
			this.matrix = Matrix4x4.Translate (pos);
			this.matrix *= Matrix4x4.Rotate (Quaternion.Euler (0, 0, 57.29578f * -rot.z));
			this.matrix *= Matrix4x4.Rotate (Quaternion.Euler (0, 57.29578f * -rot.y, 0));
			this.matrix *= Matrix4x4.Rotate (Quaternion.Euler (57.29578f * -rot.x, 0, 0));
			this.matrix *= Matrix4x4.Scale (scale);
		}

		//セーブデータ作成
		public override void OnSaveData (SaveBuffer saveBuffer)
		{
			base.OnSaveData (saveBuffer);
		}

		//ロードデータの受け取り
		public override bool OnLoadData (SaveBuffer saveBuffer)
		{
			// The mesh is dropped after loading, so it has to be rebuilt by ReadFile,
			// CreateFromTexture or CreateColorBox.
			bool result = base.OnLoadData (saveBuffer);
			if (this.modelMesh != null) {
				this.modelMesh.Clear ();
				this.modelMesh = null;
			}
			return result;
		}

		//セーブデータ作成が必要な詳細データのキー取得
		public override List<string> GetSavePackKeys()
		{
			var keys = base.GetSavePackKeys ();
			return keys;
		}
		
	}
}
