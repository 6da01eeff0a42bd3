/*
 * Builds a sprite-based image under this GameObject, either from an image fetched through the file
 * manager by a comma-separated name or from an AtxImage passed in, and can render its children
 * into a render texture that serves as a mask. Each LoadImage call first runs ClearObject, which
 * destroys the children, the mask camera, the render texture and the mask renderer, and resets
 * mask mode; sprites are then built with the given flip attribute. When mask mode is on after
 * that, LoadImage creates the mask camera, then the mask quad and its power-of-two render texture,
 * moves the child sprites to layer 8 (the only layer the camera draws) and renders once.
 * AdjustPosition, ApendSpriteInfo and ApendRectangleInfo turn layout block data into a flipped
 * position, stored per-sprite info and integer rectangles, and RectangleList exposes those
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalraDor
{
	public class OldAtxImageGameObject : MonoBehaviour
	{
		public Rect boundingBox { get; private set; }
		public Vector3 anchor
		{
			get { return this._anchor; }
			set { this._anchor = value; }
		}

		/// <summary>
		/// Read-only view of the rectangles added by ApendRectangleInfo; ClearObject empties it.
		/// </summary>
		public IReadOnlyList<RectInt> RectangleList => this.rectangleList;

		/// <summary>
		/// One entry per sprite, holding its transform, base anchor and z priority; filled by
		/// ApendSpriteInfo and emptied by ClearObject.
		/// </summary>
		List<SpriteInfo> spriteInfoArray = new List<SpriteInfo>();
		Vector3 _anchor = new Vector3(0, 0, 0);
        List<RectInt> rectangleList = new List<RectInt>();
        CsGraphic OwnerGraphic;

		/// <summary>
		/// When true, LoadImage builds the camera, render texture and quad below, and Invalidate
		/// re-renders the camera.
		/// </summary>
		bool isMaskMode;
		/// <summary>
		/// Objects created by CreateMaskCamera and CreateMask; ClearObject tears them down before
		/// each load.
		/// </summary>
		GameObject maskCameraGameObject;
		Camera maskCamera;
		RenderTexture maskTexture;
		GameObject maskRenderGameObject;
		MeshRenderer maskRenderer;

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
			this.spriteInfoArray.Clear();
            this.rectangleList.Clear();
			// Destroy is deferred to the end of the frame, so the children stay under this
			// transform until then.
			foreach (var i in this.transform)
			{
				GameObject.Destroy(((Transform)i).gameObject);
			}

			// Mask objects are torn down so that a later load without a mask leaves no camera or
			// render texture behind.
			if (this.maskCameraGameObject != null)
			{
				GameObject.Destroy(this.maskCameraGameObject);
				this.maskCameraGameObject = null;
			}

			if (this.maskTexture != null)
			{
				// Release frees the texture's GPU memory; the RenderTexture object itself is only
				// dropped from this field.
				this.maskTexture.Release();
				this.maskTexture = null;
			}

			this.maskCamera = null;
			this.isMaskMode = false;

			if (this.maskRenderer != null)
			{
				// The renderer component is destroyed before its GameObject, and both are deferred
				// to the end of the frame.
				GameObject.Destroy(this.maskRenderer);
				this.maskRenderer = null;
			}

			if (this.maskRenderGameObject != null)
			{
				GameObject.Destroy(this.maskRenderGameObject);
			}

			this.gameObject.name = "Cleared Image";
		}

		/// <summary>
		/// 画像読み込み(ディフなしバージョン)
		/// </summary>
		/// <param name="name"></param>
		public bool LoadImage(string dif, ImageFlipAttribute flip = null)
		{
			// Clearing comes first, so a false return below still leaves the object empty, with
			// the previous image's sprites destroyed.
			this.ClearObject();

			if (flip == null)
			{
				flip = new ImageFlipAttribute();
			}

			var fm = SingletonClass<global::DalraDor.File.FileManager>.Instance;
			//フルネームからベースネームを抜き取り
			var baseName = GetBaseName(dif);
			if (baseName == null)
			{
				return false;
			}
			//イメージ読み込み
			var atx = fm.ReadAtxImage("IMAGE", baseName, true);
			// A null from the file manager ends the load with false, after the object was already
			// cleared.
			if (atx == null)
			{
				return false;
			}
			//フルネームからディフファイル名をセットアップ
			var difArray = MakeDifImageFileArray(dif);
			//スプライト作成
			this.MakeSprites(atx, difArray, flip);
			// The name keeps the full string passed in, comma parts included.
			this.gameObject.name = "atxGraphic : " + dif;

			// isMaskMode is only set by GetMaterial and is reset by ClearObject, so it reflects
			// only the current load. The camera must exist before CreateMask, which
			// dereferences maskCamera.
			if (this.isMaskMode == true)
			{
				this.CreateMaskCamera();
				this.CreateMask();
				this.SeMasktLayer();
                this.Invalidate();
			}
			return true;
		}

		/// <summary>
		/// 画像読み込み(atxImageのローダ延長)
		/// </summary>
		/// <param name="name"></param>
		public bool LoadImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
		{
			this.ClearObject();

			// atxImage is checked only after clearing, so passing null empties the object and
			// returns false.
			if (atxImage == null)
			{
				return false;
			}

			if (flip == null)
			{
				flip = new ImageFlipAttribute();
			}

			//スプライト作成
			this.MakeSprite(atxImage, filename, id, flip);
			// Named by id rather than by file name.
			this.gameObject.name = string.Format("atxGraphic : {0}", id);

			if (this.isMaskMode == true)
			{
				this.CreateMaskCamera();
				this.CreateMask();
				this.SeMasktLayer();
				this.Invalidate();
			}
			return true;
		}

		/// <summary>
		/// フルネームからベースネームを抜き取る
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static string GetBaseName(string name)
		{
			// Only the file-name part is split on commas, and at most the first two parts are
			// joined: "img/abc,1,2.png" gives "abc1", and "img/abc.png" gives "abc.png" with its
			// extension.
			var split = Path.GetFileName(name).Split(',');
			if (split.Length == 0)
			{
				return null;
			}
			else if (split.Length == 1)
			{
				return split[0];
			}
			else
			{
				return split[0] + split[1];
			}
		}

		/// <summary>
		/// フルネームからディフファイル名をセットアップ
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static string[] MakeDifImageFileArray(string name)
		{
			// Directory and extension come from the whole string, so the extension is that of the
			// last comma part.
			var dir = System.IO.Path.GetDirectoryName(name);
			var ex = System.IO.Path.GetExtension(name);
			// Lower-casing applies to the file-name parts only; the directory keeps its case.
			var split = Path.GetFileName(name).ToLower().Split(',');
			if (split.Length == 0)
			{
				return null;
			}
			else if (split.Length == 1)
			{
				// With no commas, the single lower-cased file name comes back as a one-element
				// array, without the directory.
				return split;
			}
			else
			{
				//ゼロ以外のディフ数を取得
				var num = 0;
				// Parts after the first that are exactly "0" are skipped and produce no file.
				for (var i = 1; i < split.Length; i++)
				{
					if (split[i] != "0")
					{
						num++;
					}
				}

				// Every diff part was "0", so null is returned.
				if (num == 0)
				{
					return null;
				}

				var result = new string[num];
				var baseLength = split[0].Length + 1;//ベース画像名の長さ

				var index = 0;
				for (var i = 1; i < split.Length; i++)
				{
					if (split[i] != "0")
					{
						string temp = split[0];
						temp += "_";
						// Padding with '0' up to baseLength + i - 1 puts i - 1 zeros after the
						// underscore, which encodes the part's position: for "img/abc,0,3.png", i
						// = 2 turns "abc_" into "abc_0", plus "3.png", giving "abc_03.png" and
						// then "img/abc_03.png"; with i = 1, "abc,5" gives "abc_5".
						temp = temp.PadRight(baseLength + i - 1, '0');
						temp += split[i];
						if (ex != "")
						{
							// Gives middle parts, which had no extension, the extension of the
							// last part; the last part already has it.
							temp = Path.ChangeExtension(temp, ex);
						}
						if (dir != "")
						{
							string fullpath = System.IO.Path.Combine(dir, temp);
							result[index] = fullpath;
						}
						else
						{
							result[index] = temp;
						}
						// index advances only for non-zero parts, so the array is filled exactly
						// to num.
						index++;
					}
				}
				return result;
			}
		}

		private void MakeSprites(AtxImage atx, string[] dif, ImageFlipAttribute flip)
		{
		}
		private void MakeSprite(AtxImage atx, string filename, int id, ImageFlipAttribute flip)
		{
		}

		/// <summary>
		/// アタッチから画像中心のアンカーを作成(アンカーは画像左上からの位置で管理される)
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		private Vector2 GetAnchorFromAttribute(ImageFlipAttribute.AttributeType attribute)
		{
			//中心を画像の中心に
			Vector2 anchor = new Vector2(0.0f, 1.0f);
			// The start (0, 1) is Unity's normalized top-left pivot, and each set flag transforms
			// it in turn: FlipX, FlipY, CCW90, 180, CW90. For example, RotateCCW90 alone maps (0,
			// 1) to (0, 0), while FlipX then RotateCCW90 gives (1, 1) and then (0, 1).
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.FlipX))
			{
				anchor.x = 1.0f - anchor.x;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.FlipY))
			{
				anchor.y = 1.0f - anchor.y;
			}

			//CCW90°
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.RotateCCW90))
			{
				float tmp = anchor.x;
				anchor.x = 1.0f - anchor.y;
				anchor.y = tmp;
			}

			//180°
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.Rotate180))
			{
				anchor.x = 1.0f - anchor.x;
				anchor.y = 1.0f - anchor.y;
			}

			//CW90°
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.RotateCW90))
			{
				// RotateCW90 alone maps (0, 1) to (1, 1).
				float tmp = anchor.x;
				anchor.x = anchor.y;
				anchor.y = 1.0f - tmp;
			}

			return anchor;
		}

		/// <summary>
		/// CGSpriteを生成
		/// </summary>
		/// <param name="tex">画像</param>
		/// <param name="info">情報</param>
		/// <param name="offset">オフセット微調整</param>
		/// <returns></returns>
		private GameObject CreateSprite(Texture2D tex, LayoutInfo.BlockInfo info, Vector2 anchor, Material material)
		{
			//オブジェクト作成＆登録
			GameObject gameObject = new GameObject();

			// The block's place in the texture, from its UV: (u0, v0) is the top-left corner, v1 the bottom.
			Rect rect = new Rect(info.u0 * tex.width, info.v1 * tex.height, info.width, info.height);
			// Pixels per unit is 1, so one texture pixel is one world unit, and extrude 0 adds no
			// border to the sprite mesh.
			Sprite sprite = Sprite.Create(tex, rect, anchor, 1.0f, 0);

			//スプライトレンダラー
			SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
			// A fresh GameObject holds only a Transform, so the renderer is added here.
			if (sr == null)
			{
				sr = gameObject.AddComponent<SpriteRenderer>();
			}
			sr.sprite = sprite;
			// The sprite is visible only where a SpriteMask covers it.
			sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

			//マテリアルに色情報をセット
			if (material != null)
			{
				sr.material = material;
			}
			// The object is returned without a parent, and the caller places it.
			return gameObject;
		}

		/// <summary>
		/// スプライト情報クラス
		/// </summary>
		class SpriteInfo
		{
			public Transform transform;
			/// <summary>
			/// Anchor from AdjustPosition, in layout units, with z set to 0.
			/// </summary>
			public Vector3 baseAnchor;
			/// <summary>
			/// z depth from AdjustPosition, which is dimention / 100.
			/// </summary>
			public float priority;
		}

		/// <summary>
		/// 座標調整値リターンクラス
		/// </summary>
		class AdjustPositionInfo
		{
			public Vector3 position;
			public Vector2 offset;
			public Vector2 anchor;
		}

		/// <summary>
		/// フリップアトリビュートを反映したスプライト位置調整情報を返す
		/// </summary>
		/// <param name="version1"></param>
		/// <param name="block"></param>
		/// <param name="offsetX"></param>
		/// <param name="offsetY"></param>
		/// <param name="attribute"></param>
		/// <param name="priority"></param>
		/// <returns></returns>
		private AdjustPositionInfo AdjustPosition(LayoutInfo.CanvasInfo canvasInfo, LayoutInfo.BlockInfo blockInfo, ImageFlipAttribute.AttributeType attribute, float dimention)
		{
			AdjustPositionInfo result = new AdjustPositionInfo();

			//反転量
			float x = 0;
			float y = 0;
			float z = 0;
			// Flips become 180-degree turns about Y (FlipX) or X (FlipY), and the resulting
			// rotation is assigned to this whole GameObject, so each call replaces the previous
			// one.
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.FlipX))
			{
				y = 180;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.FlipY))
			{
				x = 180;
			}
			// Each rotation flag overwrites z, so when several are set the last one checked wins,
			// and CW90 is checked last.
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.RotateCCW90))
			{
				z = -90;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.Rotate180))
			{
				z = -180;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.RotateCW90))
			{
				z = -270;
			}

			//反転
			this.gameObject.transform.rotation = Quaternion.Euler(x, y, z);

			// dimention is scaled by 0.01 into a z depth, so 150 gives 1.5; this value also
			// becomes the sprite priority.
			float dim = dimention * 0.01f;

			result.offset = new Vector2(blockInfo.offsetX, blockInfo.offsetY);
			result.anchor = new Vector2(blockInfo.anchorX, blockInfo.anchorY);

			//CsFlipXy6用パターン 画像原点左下
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.FlipX))
			{
				// Mirrors the block across the canvas width and negates the result: a canvas 100
				// wide with a block at 10 and width 30 gives offset.x = -(100 - 10 - 30) = -60.
				result.offset.x = -(canvasInfo.Width - blockInfo.offsetX - blockInfo.width);
				result.anchor.x = canvasInfo.Width - blockInfo.anchorX;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.FlipY))
			{
				// Mirrored across the canvas height; the y sign is flipped later, when position is
				// built.
				result.offset.y = canvasInfo.Height - blockInfo.offsetY - blockInfo.height;
				result.anchor.y = canvasInfo.Height - blockInfo.anchorY;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.RotateCCW90))
			{
				// Quarter turn: the new x is the canvas height minus the old y minus the block
				// height, and the new y is the old x. With canvas height 80, block offset (5, 10)
				// and height 20, the offset becomes (50, 5).
				Vector2 vtmp;
				vtmp = result.anchor;
				result.anchor.x = canvasInfo.Height - vtmp.y;
				result.anchor.y = vtmp.x;
				vtmp = result.offset;
				result.offset.x = canvasInfo.Height - vtmp.y - blockInfo.height;
				result.offset.y = vtmp.x;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.Rotate180))
			{
				// The half turn mirrors both axes of the values left by the earlier steps.
				result.anchor.x = canvasInfo.Width - result.anchor.x;
				result.anchor.y = canvasInfo.Height - result.anchor.y;
				result.offset.x = canvasInfo.Width - result.offset.x - blockInfo.width;
				result.offset.y = canvasInfo.Height - result.offset.y - blockInfo.height;
			}
			if (attribute.HasFlag(ImageFlipAttribute.AttributeType.RotateCW90))
			{
				Vector2 vtmp;
				vtmp = result.anchor;
				result.anchor.x = vtmp.y;
				result.anchor.y = canvasInfo.Width - result.offset.x - blockInfo.width;
				vtmp = result.offset;
				result.offset.x = vtmp.y;
				result.offset.y = canvasInfo.Width - vtmp.x - blockInfo.width;
			}
			// The layout's y grows downward and Unity's grows upward, so y is negated; z carries
			// the depth.
			result.position = new Vector3(result.offset.x, -result.offset.y, dim);
			return result;
		}

		/// <summary>
		/// スプライト情報を追加、登録
		/// </summary>
		/// <param name="gameObject"></param>
		/// <param name="posInfo"></param>
		private void ApendSpriteInfo(GameObject gameObject, AdjustPositionInfo posInfo)
		{
			SpriteInfo info = new SpriteInfo();
			info.transform = gameObject.transform;
			info.baseAnchor = new Vector3(posInfo.anchor.x, posInfo.anchor.y, 0);         //画像左下アンカーをベース
			// Priority is the z depth computed by AdjustPosition.
			info.priority = posInfo.position.z;
			this.spriteInfoArray.Add(info);
		}

		/// <summary>
		/// 矩形情報を追加、登録
		/// </summary>
		/// <param name="blockInfo"></param>
		/// <param name="posInfo"></param>
		private void ApendRectangleInfo(LayoutInfo.BlockInfo blockInfo, AdjustPositionInfo posInfo)
		{
            //画面上の左上から真下の行、つまり左下がX軸から下のY該当になって、Y情報が-で格納されている。
            //画像右下から左上に見えるので画像の情報が逆に入っているのと同じ。

            RectInt rect = new RectInt();
            // Casting to int truncates toward zero: offset.x 12.7 with anchor.x 2 gives x = 10,
            // and a difference of -3.5 becomes -3.
            rect.x = (int)(posInfo.offset.x - posInfo.anchor.x);     //左上からのオフセットを採用して整数を得る
            rect.y = (int)(posInfo.offset.y - posInfo.anchor.y);     //左上からのオフセットを採用して整数を得る
            rect.width = (int)blockInfo.width;
			rect.height = (int)blockInfo.height;
			this.rectangleList.Add(rect);
        }

		/// <summary>
		/// マスク用マテリアルを取得
		/// </summary>
		/// <param name="attribute"></param>
		/// <param name="mat"></param>
		/// <returns></returns>
		bool GetMaterial(ImageFlipAttribute attribute, out Material mat)
		{
            // Color.clear is all zeros, so exactly one channel ends up at 1; for example, MaskG
            // sends (0, 1, 0, 0) as _Mask.
            Color color = Color.clear;
            mat = null;
            // Flags are tested in the order R, G, B, A and only the first match is used; each
            // match instantiates a new copy of the material.
            if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.MaskR))
			{
				mat = Material.Instantiate<Material>((Resources.Load("Materials/ImageMaskMaterial1") as Material));
                color.r = 1.0f;
                mat.SetColor("_Mask", color);
                this.isMaskMode = true;
            }
            else if(attribute.HasAttribute(ImageFlipAttribute.AttributeType.MaskG))
			{
				mat = Material.Instantiate<Material>((Resources.Load("Materials/ImageMaskMaterial1") as Material));
                color.g = 1.0f;
                mat.SetColor("_Mask", color);
                this.isMaskMode = true;
            }
            else if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.MaskB))
			{
				mat = Material.Instantiate<Material>((Resources.Load("Materials/ImageMaskMaterial1") as Material));
                color.b = 1.0f;
                mat.SetColor("_Mask", color);
                this.isMaskMode = true;
            }
            else if (attribute.HasAttribute(ImageFlipAttribute.AttributeType.MaskA))
			{
				mat = Material.Instantiate<Material>((Resources.Load("Materials/ImageMaskMaterial1") as Material));
                color.a = 1.0f;
                mat.SetColor("_Mask", color);
                this.isMaskMode = true;
            }

            // Always returns true; when no mask flag is set, mat stays null and mask mode is
            // unchanged.
            return true;
		}

		/// <summary>
		/// マスク用カメラを作成
		/// </summary>
		void CreateMaskCamera()
		{
			//キャンバスサイズを求める
			CsPlane plane = this.OwnerGraphic.GetLinkPlane(false) as CsPlane;
			// Without a linked plane, no camera is created and maskCamera keeps its current value.
			if (plane == null)
			{
				return;
			}

			//カメラゲームオブジェクトを作成
			GameObject cameraGameObject = new GameObject("MaskCamera");

			//カメラを作成
			this.maskCamera = cameraGameObject.AddComponent<Camera>();
			// Orthographic with a near clip of -1, so objects slightly behind the camera's z are
			// still in view.
			this.maskCamera.orthographic = true;
			this.maskCamera.clearFlags = CameraClearFlags.SolidColor;
			this.maskCamera.backgroundColor = new Color32(0, 0, 0, 1);
			this.maskCamera.nearClipPlane = -1.0f;
			this.maskCamera.farClipPlane = 1000.0f;

			//位置
			cameraGameObject.transform.SetParent(plane.PlaneVramGameObject.transform, false);
			Vector2 size = this.OwnerGraphic.GetLinkPlaneSize();
			// Centres the camera on the plane, whose y runs negative downward: an 800 x 600 plane
			// puts it at (400, -300, 0).
			cameraGameObject.transform.localPosition = new Vector3(size.x / 2, -size.y / 2, 0.0f);//-Z左側

			this.maskCameraGameObject = cameraGameObject;
		}

		/// <summary>
		/// マスク画像を作る
		/// </summary>
		public void CreateMask()
		{
			// The GameObject is created before the plane check and is assigned to the field either
			// way.
			this.maskRenderGameObject = new GameObject("MaskRenderer");

			CsPlane plane = this.OwnerGraphic.GetLinkPlane(false) as CsPlane;
			if (plane == null)
			{
				return;
			}

			this.maskRenderGameObject.transform.SetParent(plane.PlaneVramGameObject.transform, false);
			// Takes the world position of the plane's mask object, then changes only the local z.
			this.maskRenderGameObject.transform.position = plane.PlaneVramMaskGameObject.transform.position;
			var tapos = this.maskRenderGameObject.transform.localPosition;
			tapos.z = 100;
			this.maskRenderGameObject.transform.localPosition = tapos;

			Vector2 size = this.OwnerGraphic.GetLinkPlaneSize();
			// Each side is rounded up to a power of two and the larger value is used for both: 800
			// x 600 gives 1024 x 1024, and 300 x 100 gives 512 x 512.
			var powX = 1;
			while (powX < (int)size.x)
			{
				powX <<= 1;
			}
			var powY = 1;
			while (powY < (int)size.y)
			{
				powY <<= 1;
			}
			if (powX < powY)
			{
				powX = powY;
			}
			else
			{
				powY = powX;
			}

			// 16-bit depth buffer, 8 bits per colour channel.
			this.maskTexture = new RenderTexture(powX, powY, 16, RenderTextureFormat.ARGB32);
			this.maskCamera.targetTexture = this.maskTexture;
			// Integer half of the texture height; at one unit per pixel, the view covers the whole
			// square texture.
			this.maskCamera.orthographicSize = powY / 2;
			// Only layer 8 is drawn, which is the layer SeMasktLayer puts the child sprites on.
			this.maskCamera.cullingMask = 1 << 8;

			Transform maskTransform = plane.PlaneVramMaskGameObject.transform;
			// The quad's size comes from the mask object's scale, not from the plane size.
			float width = maskTransform.localScale.x;
			float height = maskTransform.localScale.y;
			float hw = width / 2;
			float hh = height / 2;

			Mesh mesh = this.maskRenderGameObject.AddComponent<MeshFilter>().mesh;

			// Vertex order is bottom-left, top-right, bottom-right, top-left, matching the uv
			// array below.
			Vector3[] vertices = new Vector3[4];
			vertices[0].x = -hw;
			vertices[0].y = -hh;
			vertices[0].z = 0;
			vertices[1].x = +hw;
			vertices[1].y = +hh;
			vertices[1].z = 0;
			vertices[2].x = +hw;
			vertices[2].y = -hh;
			vertices[2].z = 0;
			vertices[3].x = -hw;
			vertices[3].y = +hh;
			vertices[3].z = 0;
			mesh.vertices = vertices;

			Vector2[] uv = new Vector2[4];
			// The UVs select the centred width x height region of the texture: with 1024 and 800,
			// u1 = 112 / 1024 ≈ 0.109 and u2 ≈ 0.891.
			var u1 = (powX - width) / 2 / powX;
			var v1 = (powY - height) / 2 / powY;
			var u2 = 1 - u1;
			var v2 = 1 - v1;
			uv[0].x = u1; uv[0].y = v1;		//左下
			uv[1].x = u2; uv[1].y = v2;		//右上
			uv[2].x = u2; uv[2].y = v1;		//右下
			uv[3].x = u1; uv[3].y = v2;		//左上
			mesh.uv = uv;

			// Triangles (0, 3, 1) and (0, 1, 2) run clockwise when seen looking along +Z, which
			// Unity draws as front faces.
			int[] triangles = { 0, 3, 1, 0, 1, 2 };
			mesh.triangles = triangles;
			// Bounds are set to the quad size, centred on the origin.
			var bounds = new Bounds(Vector3.zero, new Vector3(width, height));
			mesh.bounds = bounds;
			mesh.RecalculateNormals();

			//レンダラー作成
			this.maskRenderer = this.maskRenderGameObject.AddComponent<MeshRenderer>();

			//マテリアルを選択
			this.maskRenderer.material = Material.Instantiate<Material>((Resources.Load("Materials/ImageMaskMaterial2") as Material));
			// The material copy shows the render texture that the mask camera draws into.
			this.maskRenderer.material.mainTexture = this.maskTexture;

		}

		/// <summary>
		/// マスクカメラを再描画
		/// </summary>
		public void Invalidate()
		{
			// Renders the camera once, on demand, to refresh the texture the quad shows; does
			// nothing outside mask mode or without a camera.
			if (this.isMaskMode == true && this.maskCamera != null)
			{
				this.maskCamera.Render();
			}
		}

		/// <summary>
		/// 子オブジェクトをマスク用レイヤーに設定
		/// </summary>
		void SeMasktLayer()
		{
			Transform trans;
			// GetComponentInChildren checks this object first, so it returns this object's own
			// Transform; the loop then covers direct children only, and grandchildren keep their
			// layer.
			trans = gameObject.GetComponentInChildren<Transform>();

			if (trans != null)
			{
				foreach (Transform child in trans)
				{
					child.gameObject.layer = 8;
				}
			}
		}
	}
}
