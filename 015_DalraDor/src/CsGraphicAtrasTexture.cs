/*
 * Displays one image in a graphic slot: an atlas picture, a script-driven animation over atlas
 * blocks, or a flat colour box. A second class renders cameras into a texture on demand.
 * CsGraphicAtrasTexture forwards colour, stencil, plane, ordering and pixel calls to the single
 * component held in AtxImageGameObject. During an animation that property points at one of the
 * per-block components in anmPattern, the earlier component waits in originalAtxImageGameObject,
 * and Update switches blocks as the script decodes frames. imageMode, the file name, the image ID
 * and the box colour and size are saved, and OnAfterLoad uses them to rebuild the display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DalraDor.Config;
using DalraDor.File;
using DalraDor.Status;

#pragma warning disable 0414


namespace DalraDor
{
	/// <summary>
	/// Atx画像表示クラス
	/// </summary>
	public class CsGraphicAtrasTexture : CsGraphic
	{
		/// <summary>
		/// アニメーション情報
		/// </summary>
		private AnimationScript.PatternInfo anmInfo = new AnimationScript.PatternInfo();

		/// <summary>
		/// 画像表示方法
		/// </summary>
		public enum ImageMode
		{
			/// <summary>初期化</summary>
			Clear		= 0,
			/// <summary>Atx画像</summary>
			Atx			= 1,
			/// <summary>カラーボックス</summary>
			ColorBox	= 2,
		};
		/// <summary>描画モード</summary>
		private ImageMode imageMode;
		/// <summary>カラー画像色</summary>
		public Color32 boxColor;
		/// <summary>カラー画像サイズ</summary>
		public Vector2 boxSize;
		/// <summary>現在表示している画像のID</summary>
		public int imageID
		{
			get; private
			set;
		}

		/// <summary>
		/// 現在表示中のAtxImageGameObject
		/// アニメーション時は変更される
		/// </summary>
		public AtxImageBaseGameObject AtxImageGameObject
		{
			get; private set;
		}
		
		/// <summary>エンバン画像クラス</summary>
		private AtxImage				atxImage;
		/// <summary>アニメーションパターン情報</summary>
		private Dictionary<int, AtxImageGameObject>	anmPattern;
		/// <summary>アニメーション情報</summary>
		private AnimationScript			anmScript;
		/// <summary>オリジナルの描画オブジェクト</summary>
		private AtxImageBaseGameObject	originalAtxImageGameObject;

		/// <summary>セーブデータ作成用</summary>
		const string strID				= "id";
		/// <summary>
		/// Holds the flip attribute as the integer from Export, or 0 when the status set has no
		/// attribute.
		/// </summary>
		const string strAttribute		= "attribute";
		/// <summary>
		/// Stores the ImageMode as its integer, so renumbering Clear 0, Atx 1 or ColorBox 2 would
		/// make values already saved load as a different mode.
		/// </summary>
		const string strImageMode		= "imageMode";
		/// <summary>
		/// The four colour channels are stored as separate 0–255 integers and cast back to byte on
		/// load.
		/// </summary>
		const string strBoxColorR		= "boxColorR";
		const string strBoxColorG		= "boxColorG";
		const string strBoxColorB		= "boxColorB";
		const string strBoxColorA		= "boxColorA";
		/// <summary>
		/// Box size is stored truncated to whole numbers, so a width of 12.7 reloads as 12.
		/// </summary>
		const string strBoxSizeW		= "boxSizeW";
		const string strBoxSizeH		= "boxSizeH";

		/// <summary>
		/// テクスチャを読み取り可能にするか.
		/// </summary>
		public bool IsTextureReadable {
			get
			{
				// Reports false when no image component exists; the setter below does nothing in
				// that case.
				return this.AtxImageGameObject?.IsTextureReadable ?? false;
			}
			set
			{
				if (this.AtxImageGameObject != null)
					this.AtxImageGameObject.IsTextureReadable = value;
			}
		}

		/// <summary>
		/// デストラクタ.
		/// </summary>
		public override void Dispose()
		{
			// While an animation is loaded, the current component is one of the pattern
			// components. The patterns are destroyed first and the original component is put back,
			// so the DestroyObject call below reaches it.
			if (anmPattern != null)
			{
				DeleteAnmAllPattern();
				AtxImageGameObject = originalAtxImageGameObject;
			}
			originalAtxImageGameObject = null;

			AtxImageGameObject?.DestroyObject();
			AtxImageGameObject = null;
			atxImage = null;
			imageMode = ImageMode.Clear;
			
			base.Dispose();
		}
		
		/// <summary>
		/// デストラクタ.
		/// </summary>
		~CsGraphicAtrasTexture()
		{
			// Finalizers run on the garbage collector's thread, so Dispose is posted to the stored
			// context instead of running here. Nothing happens if Dispose already ran or no
			// context was captured.
			if (this.isDispose == false && this.mainContext != null)
			{
				this.mainContext.Post(_ => this.Dispose(), null);
			}
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			// MakeImageGameObject replaces this object with a fresh one carrying a plain
			// AtxImageGameObject component.
			this.GraphicImageGameObject = new GameObject();
			this.MakeImageGameObject(false);
			this.AtxImageGameObject.Initialize(this);
			this.AtxImageGameObject.transform.SetParent(GraphicBaseGameObject.transform, false);
		}

		/// <summary>
		/// 破棄処理.
		/// </summary>
		private void DestroyObject()
		{
		}

		/// <summary>
		/// レイヤ状態での再計算が必要なとき発生.
		/// </summary>
		protected override void OnChangeTargetLayer()
		{
		}

		/// <summary>
		/// 平面状態での再計算が必要なとき発生.
		/// </summary>
		protected override void OnChangeTargetPlane()
		{
			// Materials are rebuilt when the plane changes; nothing happens before a component
			// exists.
			AtxImageGameObject?.ReloadMaterials(null);
		}
		
		/// <summary>
		/// 毎フレームの処理.
		/// </summary>
		public override void Update()
		{
			if (anmScript != null)
			{
				// Decode receives the global frame count and fills anmInfo. ChangeAnmPattern runs
				// only when Decode returns true, and an ID with no matching block is ignored
				// there.
				if (anmScript.Decode(SingletonMonoBehaviour<DalraDor>.Instance.FrameCount, anmInfo))
				{
					ChangeAnmPattern(anmInfo.ID);
				}
			}

			base.Update();
		}

		/// <summary>
		/// マスク表示
		/// </summary>
		/// <param name="show">表示</param>
		/// <returns></returns>
		public override bool ShowMask(bool show)
		{
			// Returns false when there is nothing to mask, otherwise the component's own result.
			if (AtxImageGameObject == null)
			{
				return false;
			}

			return AtxImageGameObject.ShowMask(show);
		}

		/// <summary>
		/// 画像表示クラスを作成する
		/// </summary>
		/// <param name="modeCs2Dif">true、CS２差分画像のスクリプトを追加</param>
		private void MakeImageGameObject(bool modeCs2Dif)
		{
			// Destroying the holder object also removes every component on it, including pattern
			// components added by ReadFileWithAnimation.
			if (GraphicImageGameObject != null)
			{
				UnityEngine.Object.Destroy(GraphicImageGameObject);
			}

			this.GraphicImageGameObject = new GameObject();

			// true attaches Cs2DifImageGameObject instead. Both are stored through the
			// AtxImageBaseGameObject property, so the rest of the class works through the base
			// type.
			if (modeCs2Dif)
			{
				this.AtxImageGameObject = this.GraphicImageGameObject.AddComponent<Cs2DifImageGameObject>();
			}
			else
			{
				this.AtxImageGameObject = this.GraphicImageGameObject.AddComponent<AtxImageGameObject>();
			}

			this.AtxImageGameObject.Initialize(this);
			// worldPositionStays false keeps the local transform, so the image is placed relative
			// to the graphic's base object.
			this.AtxImageGameObject.transform.SetParent(GraphicBaseGameObject.transform, false);
		}

		/// <summary>
		/// ファイル再読み込み
		/// </summary>
		public override void ReloadFile()
		{
			//原始画像のみ.
			base.ReloadFile();
		}

		/// <summary>
		/// 表示を破棄する.
		/// </summary>
		public override void ClearGraphic()
		{
			// If an animation is loaded, the original component is shown again before the patterns
			// are destroyed. If the original is not an AtxImageGameObject, the cast yields null
			// and ChangeAnmPattern only hides the current pattern.
			if (anmPattern != null)
			{
				var atx = originalAtxImageGameObject as AtxImageGameObject;
				ChangeAnmPattern(atx);

				DeleteAnmAllPattern();
				AtxImageGameObject = originalAtxImageGameObject;
			}

			originalAtxImageGameObject = null;

			if (this.AtxImageGameObject != null)
				this.AtxImageGameObject.ClearObject();

			this.atxImage = null;
			this.FileName = "";
			// -1 marks that no atlas block ID is selected; ReadFile(string) and CreateColorBox set
			// the same value.
			this.imageID = -1;

			this.anmScript = null;
			this.imageMode = ImageMode.Clear;

			base.ClearGraphic();
		}
		
		/// <summary>
		/// 再描画処理.
		/// </summary>
		/// <param name="visualStatus">画像状態設定</param>
		public override void Invalidate(CommonVisualStatus visualStatus)
		{
			if (this.AtxImageGameObject != null)
			{
				this.AtxImageGameObject.Invalidate();
			}
			base.Invalidate(visualStatus);
		}

		/// <summary>
		/// 最新の状態設定から表示を更新する.
		/// </summary>
		public override void UpdateStatus()
		{
			base.UpdateStatus();
			if (this.AtxImageGameObject != null)
			{
				Color32 baseColor;
				this.GetUpdateColor(out baseColor);
				Color tone;
				this.GetUpdateTone(out tone);
				Color imageColor = new Color();
				// Each channel multiplies the 0–255 base colour by the tone and rescales to 0–1: a
				// base of 200 with a tone of 0.5 gives 200 × 0.5 / 255 ≈ 0.39. Alpha uses only the
				// base colour, so the tone never changes transparency.
				imageColor.r = baseColor.r * tone.r / 255.0f;
				imageColor.g = baseColor.g * tone.g / 255.0f;
				imageColor.b = baseColor.b * tone.b / 255.0f;
				imageColor.a = baseColor.a / 255.0f;
				this.AtxImageGameObject.SetColor(imageColor);
				bool display;
				this.GetUpdateDisplay(out display);
				// The display flag from the status enables or hides the component.
				this.AtxImageGameObject.Enable(display);

				AtxImageGameObject.Invalidate();

				// The base class receives the previous status as well as the current one.
				Invalidate(this.oldVisualStatus);
				Invalidate(this.newVisualStatus);
			}
		}

		/// <summary>
		/// Atx画像を読み込む.
		/// </summary>
		/// <param name="dif">Atx画像ファイル名</param>
		/// <returns>読み込まれたか</returns>
		public override bool ReadFile(string dif)
		{
			if (this.AtxImageGameObject == null)
			{
				return false;
			}
			// A null name fails without changing the mode; an empty name still goes on to
			// LoadImage.
			if (dif == null)
			{
				return false;
			}
			GraphicVisualStatusSet graphicVisualStatusSet = this.VisualStatusSet as GraphicVisualStatusSet;
			// The name passes through the language conversion and then the localized path mapping.
			// The file actually read can therefore differ from dif, while FileName keeps dif.
			string realFileName = ConfigData.Instance.Language.Convert(dif);
			realFileName = LocalizePathManager.Instance.ConvertFileName(realFileName);
			bool result = this.AtxImageGameObject.LoadImage(realFileName, graphicVisualStatusSet.Attribute);
			if (result)
			{
				// The new image's anchor supplies x and y, but the z value already in the status
				// is kept across the reload.
				Vector3 updateAnchor = this.AtxImageGameObject.anchor;
				this.GetUpdateAnchor(out Vector3 anchor);
				updateAnchor.z = anchor.z;
				this.SetStatusAnchor(updateAnchor);

				// Rectangles are copied after the anchor, so the status describes the newly loaded
				// image.
				this.SetRectangles();

				Color32 baseColor;
				this.GetUpdateColor(out baseColor);
				Color tone;
				this.GetUpdateTone(out tone);
				Color imageColor = new Color();
				imageColor.r = baseColor.r * tone.r / 255.0f;
				imageColor.g = baseColor.g * tone.g / 255.0f;
				imageColor.b = baseColor.b * tone.b / 255.0f;
				imageColor.a = baseColor.a / 255.0f;
				this.AtxImageGameObject.SetColor(imageColor);

			    this.FileName = dif;
				// A plain file has no atlas block, so the ID and the atlas reference are reset.
				this.imageID = -1;
				this.atxImage = null;
			}
			// The mode becomes Atx even when loading failed; FileName then still holds the
			// previous name.
			this.imageMode = ImageMode.Atx;
			return result;
		}

		/// <summary>
		/// エンバンファイルを読み込む
		/// </summary>
		/// <param name="atx">エンバン</param>
		/// <param name="filename">エンバン名</param>
		/// <param name="id">ID</param>
		/// <returns>読み込んだか</returns>
		public bool ReadFile(AtxImage atx, string filename, int id)
		{
			if (AtxImageGameObject == null)
			{
				return false;
			}
			// A component of another subclass, such as Cs2DifImageGameObject, is replaced by a
			// plain AtxImageGameObject before loading from an atlas.
			if ((AtxImageGameObject as AtxImageGameObject) == null)
			{
				AtxImageGameObject.DestroyObject();
				MakeImageGameObject(false);
			}
			GraphicVisualStatusSet graphicVisualStatusSet = this.VisualStatusSet as GraphicVisualStatusSet;
			// The name is lowercased before loading and is stored lowercased in FileName, unlike
			// ReadFile(string), which keeps the name as given.
			filename = filename.ToLower();
			bool result = AtxImageGameObject.LoadImage(atx, filename, id, graphicVisualStatusSet.Attribute);
			if (result)
			{
				Vector3 updateAnchor = this.AtxImageGameObject.anchor;
				this.GetUpdateAnchor(out Vector3 anchor);
				updateAnchor.z = anchor.z;
				this.SetStatusAnchor(updateAnchor);

				this.SetRectangles();

				Color32 baseColor;
				this.GetUpdateColor(out baseColor);
				Color tone;
				GetUpdateTone(out tone);
				Color imageColor = new Color();
				imageColor.r = baseColor.r * tone.r / 255.0f;
				imageColor.g = baseColor.g * tone.g / 255.0f;
				imageColor.b = baseColor.b * tone.b / 255.0f;
				imageColor.a = baseColor.a / 255.0f;
				this.AtxImageGameObject.SetColor(imageColor);
			}
			else
			{
				// On failure a message box is shown, but FileName, imageID and atxImage are still
				// recorded below and the mode becomes Atx.
				DevelopManager.Instance.MessageBox("Error", "FileOpenError : " + filename);
			}
			this.FileName = filename;
			this.imageID = id;
			this.atxImage = atx;
			this.imageMode = ImageMode.Atx;
			return result;
		}

		/// <summary>
		/// アニメーションスクリプト付きのファイルを読み込む
		/// </summary>
		/// <param name="atx">エンバン</param>
		/// <param name="filename">ファイル名称</param>
		/// <param name="anmfilename">アニメーションスクリプトファイル名称</param>
		/// <returns>読み込んだか</returns>
		public override bool ReadFileWithAnimation(AtxImage atx, string filename, string anmfilename = null)
		{
			// Without a separate script name, the script is looked up beside the image file,
			// because LoadAnimationScript swaps the extension to anm.
			if (anmfilename == null)
			{
				anmfilename = filename;
			}

			byte[] scriptData = LoadAnimationScript(anmfilename);
			// No script means a plain load through ReadFile(string); the atx argument is not used
			// on that path.
			if (scriptData == null)
			{
				//アニメーションスクリプトが無ければ通常の読み込み
				return ReadFile(filename);
			}

			anmScript = new AnimationScript();
			// A script that fails to parse leaves no script set and returns false without touching
			// the display.
			if (!anmScript.Load(scriptData))
			{
				anmScript = null;
				return false;
			}
			// The script's start is tied to the current global frame count, the same counter
			// Update passes to Decode.
			anmScript.SetStartFrame(SingletonMonoBehaviour<DalraDor>.Instance.FrameCount);

			// Only the image name is localized; the script name was used as given, apart from
			// lowercasing.
			filename = ConfigData.Instance.Language.Convert(filename);
			filename = LocalizePathManager.Instance.ConvertFileName(filename);
			
			// A caller-supplied atlas is used directly; otherwise the atlas is read from the IMAGE
			// area under the localized name.
			if (atx != null)
			{
				//アニメーションパターン画像
				atxImage = atx;
			}
			else
			{
				//アニメーションパターン画像
				FileManager fileManager = FileManager.Instance;
				atxImage = fileManager.ReadAtxImage("IMAGE", filename, true);
			}

			// If no atlas is available, the script is dropped and false is returned; any earlier
			// animation patterns are still in place at this point.
			if (atxImage == null)
			{
				//画像の読み込みでエラーだったら終了
				anmScript = null;
				return false;
			}

			// A previous animation is torn down first, so its pattern components are destroyed and
			// the original component is current again.
			if (anmPattern != null)
			{
				DeleteAnmAllPattern();
				AtxImageGameObject = originalAtxImageGameObject;
			}
			// The current component is emptied but kept as originalAtxImageGameObject, so
			// ClearGraphic and Dispose can restore it.
			AtxImageGameObject?.ClearObject();
			originalAtxImageGameObject = this.AtxImageGameObject;
			
			anmPattern = new Dictionary<int, AtxImageGameObject>();
			var layout = atxImage.layoutInfo;
			// One disabled component per layout block is added to the same holder object and keyed
			// by block ID; a duplicate ID makes Dictionary.Add throw. Each component copies the
			// current rendering order, so switching blocks keeps the draw order.
			for (int i = 0; i < layout.Block.Count; i++)
			{
				AtxImageGameObject aptn = this.GraphicImageGameObject.AddComponent<AtxImageGameObject>();
				aptn.Initialize(this);
				aptn.LoadPatternImage(atxImage, filename, layout.Block[i].id, null);
				aptn.Enable(false);
				aptn.SetRenderingOrder(this.AtxImageGameObject.orderInLayer);
				anmPattern.Add(layout.Block[i].id, aptn);
			}
			// Block ID 0 is shown first. If no block has that ID, nothing is shown until Update
			// decodes an existing ID, because the original component was cleared above.
			ChangeAnmPattern(0);

			return true;
		}

		/// <summary>
		/// アニメーションスクリプトを読み込む.
		/// </summary>
		/// <param name="filename">ファイル名称</param>
		/// <returns>アニメーションスクリプトのデータ</returns>
		private byte[] LoadAnimationScript(string filename)
		{
			// Path.ChangeExtension turns Walk.png into Walk.anm, which is lowercased to walk.anm
			// before reading. ReadFileWithAnimation treats a null result as no script.
			var path = System.IO.Path.ChangeExtension(filename, "anm");
			var bytes = FileManager.Instance.ReadBytes("IMAGE", path.ToLower());
			return bytes;
		}

		/// <summary>
		/// 表示するアニメーションパターンを切り替える.
		/// </summary>
		/// <param name="id">アニメーションパターンのID</param>
		private void ChangeAnmPattern(int id)
		{
			AtxImageGameObject ptn;
			// An ID with no pattern is ignored, and the current pattern stays shown.
			if (anmPattern.TryGetValue(id, out ptn))
			{
				ChangeAnmPattern(ptn);
			}
			return;
		}

		/// <summary>
		/// 表示するアニメーションパターンを切り替える.
		/// </summary>
		/// <param name="ptn">切り替え先のパターン</param>
		private void ChangeAnmPattern(AtxImageGameObject ptn)
		{
			// The outgoing component is hidden before the new one is enabled; a null target leaves
			// the old one hidden and nothing else enabled.
			if (this.AtxImageGameObject != null)
			{
				this.AtxImageGameObject.Enable(false);
			}

			if (ptn != null)
			{
				this.AtxImageGameObject = ptn;
				this.AtxImageGameObject.Enable(true);

				//サイズと矩形再設定
				CommonVisualStatusSet st = (CommonVisualStatusSet) (this.VisualStatusSet as GraphicVisualStatusSet);
				GraphicVisualStatus graStatus = st.newVisualStatus as GraphicVisualStatus;
				graStatus.RectangleList.Clear();
				graStatus.RectangleList.AddRange(this.AtxImageGameObject.RectangleList);
                Vector3 anchor = this.AtxImageGameObject.anchor;
                GetUpdateAnchor(out Vector3 vector31);
				anchor.z = vector31.z;
				SetStatusAnchor(anchor);

				st.ForcedUpdate();
				this.UpdateStatus();
				this.Invalidate();
			}
		}

		/// <summary>
		/// アニメーションパターン削除.
		/// </summary>
		private void DeleteAnmAllPattern()
		{
			// ClearObject releases each pattern's content before Destroy removes the component.
			// The null checks skip components already destroyed, since a destroyed Unity object
			// compares equal to null.
			foreach (var value in anmPattern.Values)
			{
				if (value != null)
				{
					value.ClearObject();
				}
				if (value != null)
				{
					UnityEngine.Object.Destroy(value);
				}
			}

			anmPattern.Clear();
			// Callers test anmPattern for null to know whether an animation is loaded, and must do
			// so before calling this method.
			anmPattern = null;
		}

		/// <summary>
		/// カラーボックスを生成する
		/// </summary>
		/// <param name="color">カラー</param>
		/// <param name="size">サイズ</param>
		/// <returns>生成したか</returns>
		public override bool CreateColorBox(Color32 color, Vector2 size)
		{
			if (this.AtxImageGameObject == null)
			{
				return false;
			}
			// The colour goes into the status set and is forced through first, so the UpdateStatus
			// call below recolours the box with it.
			CommonVisualStatusSet st = (CommonVisualStatusSet) (this.VisualStatusSet as GraphicVisualStatusSet);
			st.SetColor(color);
			st.ForcedUpdate();

			bool result = AtxImageGameObject.CreateColorBox(color, size);
			if (result)
			{
				Vector3 updateAnchor = this.AtxImageGameObject.anchor;
                GetUpdateAnchor(out Vector3 vector31);
                updateAnchor.z = vector31.z;
				SetStatusAnchor(updateAnchor);

				this.SetRectangles();
				// A null FileName marks the box as having no file, which also keeps SetBlurLevel
				// from touching it.
				this.FileName = null;
				this.imageID = -1;
				this.atxImage = null;
			}

			this.UpdateStatus();
			this.Invalidate();
			// Mode, colour and size are recorded even if creation failed; OnAfterLoad recreates
			// the box from them.
			this.imageMode = ImageMode.ColorBox;
			this.boxColor = color;
			this.boxSize = size;
			return result;
		}

		/// <summary>
		/// ステンシル値を設定する.
		/// </summary>
		/// <param name="stencil">ステンシル値</param>
		public void SetStencil(int stencil)
		{
			// The stencil goes to the current component and to every pattern, so later pattern
			// switches keep the same stencil.
			if (AtxImageGameObject != null)
			{
				AtxImageGameObject.SetStencil(stencil);
			}

			if (anmPattern != null)
			{
				foreach (var aptn in anmPattern.Values)
				{
					aptn?.SetStencil(stencil);
				}
			}
		}

		/// <summary>
		/// 平面値を設定する.
		/// </summary>
		/// <param name="plane">平面クラス</param>
		/// <returns>設定したか</returns>
		public override bool SetLinkPlane(CsPlane plane)
		{
			// The plane goes to the current component and every pattern. The method returns true
			// whatever the base returned.
			base.SetLinkPlane(plane);
			if (AtxImageGameObject != null)
			{
				this.AtxImageGameObject.ChangePlane(plane);
			}

			if (anmPattern != null)
			{
				foreach (var aptn in anmPattern.Values)
				{
					aptn?.ChangePlane(plane);
				}
			}

			return true;
		}

		/// <summary>
		/// 矩形情報を設定する.
		/// </summary>
		private void SetRectangles()
		{
			GraphicVisualStatus graG = this.newVisualStatus as GraphicVisualStatus;
			if (graG == null)
			{
				return;
			}

			// A copy is stored, so later changes to the component's list do not alter the status.
			graG.RectangleList = new List<RectInt>(this.AtxImageGameObject.RectangleList);
		}
		
		/// <summary>
		/// カラーモードを設定する
		/// </summary>
		/// <param name="mode">カラーモード</param>
		public override void SetColorMode(ColorMode mode)
		{
			base.SetColorMode(mode);
			if (this.AtxImageGameObject != null)
			{
				AtxImageGameObject.ForceReload();
			}
		}
		
		/// <summary>
		/// ブラー調整を設定する.
		/// </summary>
		/// <param name="level">ブラー調整</param>
		public override void SetBlurLevel(float level)
		{
			base.SetBlurLevel(level);
			// Blur is applied only to images loaded from a file; colour boxes and cleared graphics
			// have no file name.
			if ((!string.IsNullOrEmpty(this.FileName))&&(this.AtxImageGameObject != null))
			{
				this.AtxImageGameObject.ChangeBlur();
			}
		}
		
		/// <summary>
		/// 描画矩形を取得する.
		/// </summary>
		/// <returns>矩形</returns>
		public override UnityEngine.Rect GetBoundingBox()
		{
			// Returns an all-zero rectangle when no component exists.
			UnityEngine.Rect v = new UnityEngine.Rect();
			if (this.AtxImageGameObject != null)
			{
				v = AtxImageGameObject.boundingBox;
			}
			return v;
		}
		
		/// <summary>
		/// 指定したＩＤの属性を取得する.
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>属性</returns>
		public override AttributeInfo GetAttribute(int id)
		{
			AttributeInfo attribute = null;
			if (AtxImageGameObject != null)
			{
				List<LayoutInfo.AttributeInfo> att = AtxImageGameObject.Attribute;
				if (att != null)
				{
					// Linear search: the first attribute with a matching ID is copied into a new
					// AttributeInfo. Null is returned when none matches or no attributes are
					// loaded.
					foreach (var info in att)
					{
						if (info.id == id)
						{
							attribute = new AttributeInfo();
							attribute.x = info.x;
							attribute.y = info.y;
							attribute.width = info.width;
							attribute.height = info.height;
							attribute.color = info.color;
							break;
						}
					}
				}
			}
			return attribute;
		}

		/// <summary>
		/// 画像アンカーを取得する.
		/// </summary>
		/// <returns>画像アンカー</returns>
		public Vector2 GetImageAnchor()
		{
			// Zero when no component exists.
			Vector2 result = Vector2.zero;
			if (this.AtxImageGameObject != null)
			{
				result = AtxImageGameObject.imageAnchor;
			}
			return result;
		}

		/// <summary>
		/// 画像アンカーを取得する
		/// </summary>
		/// <returns>画像アンカー</returns>
		public Vector2 GetEmbeddedAnchor()
		{
			Vector2 result = Vector2.zero;
			if (this.AtxImageGameObject != null)
			{
				result = AtxImageGameObject.imageEmbeddedAnchor;
			}
			return result;
		}

		/// <summary>
		/// 描画順序を設定する.
		/// </summary>
		/// <param name="order">描画順序</param>
		public override void SetRenderingOrder(int order)
		{
			base.SetRenderingOrder(order);
			if (this.AtxImageGameObject != null)
			{
				this.AtxImageGameObject.SetRenderingOrder(order);
			}
		}

		/// <summary>
		/// 一時的な描画順序を設定する.
		/// </summary>
		/// <param name="order">描画順序</param>
		public override void SetTemporarilyRenderingOrder(int order)
		{
			// The component gets the temporary order through the same SetRenderingOrder call as a
			// permanent one.
			base.SetTemporarilyRenderingOrder(order);
			if (this.AtxImageGameObject != null)
			{
				this.AtxImageGameObject.SetRenderingOrder(order);
			}
		}
		
		/// <summary>
		/// シェーダーファイルを変更する.
		/// </summary>
		/// <param name="shadername">シェーダーファイル名称</param>
		public void ChangeShader(string shadername)
		{
			if (this.AtxImageGameObject != null)
			{
				// The shader is loaded from Resources under Materials/Shader and instantiated, so
				// each call hands the component its own copy.
				Shader shader = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Materials/Shader/"+shadername) as Shader);
				AtxImageGameObject.ChangeShader(shader);
			}
		}

		/// <summary>
		/// マテリアルを設定する.
		/// </summary>
		/// <param name="material">マテリアル</param>
		public void SetCustomMaterial(string material)
		{
			if (this.AtxImageGameObject != null)
			{
				// The material is loaded from Resources under Materials and instantiated, so the
				// component receives its own copy.
				Material custom = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Materials/"+material) as Material);
				AtxImageGameObject.ChangeMaterial(custom);
			}
		}

		/// <summary>
		/// ステンシルを有効にする.
		/// </summary>
		/// <param name="enable">true,有効</param>
		public void EnableStencil(bool enable)
		{
			if (this.AtxImageGameObject != null)
			{
				this.AtxImageGameObject.EnableStencil(enable);
			}
		}

		/// <summary>
		/// 複製を作る.
		/// </summary>
		/// <returns>複製物</returns>
		public override CsGraphic MakeClone()
		{
			var res = base.MakeClone();
			// The reload runs on the clone that is returned.
			if (res is CsGraphicAtrasTexture clone)
			{
				// An atlas-backed image is reloaded by atlas, name and block ID, otherwise by file
				// name. For a colour box, FileName is null, so ReadFile returns false.
				if (atxImage != null)
				{
					clone.ReadFile(atxImage, this.FileName, this.imageID);
				}
				else
				{
					clone.ReadFile(this.FileName);
				}
			}
			return res;
        }

		/// <summary>
		/// プレトーンを設定する.
		/// </summary>
		/// <param name="tone">プレトーン</param>
		public void SetPreTone(Color tone)
		{
		}

		/// <summary>
		/// ピクセル値を取得する
		/// </summary>
		/// <param name="pos">座標</param>
		/// <param name="color">色が入ります</param>
		/// <param name="limitAlpha">α値の制限</param>
		public bool TryGetPixel(Vector2 pos, out Color32 color, byte limitAlpha = 128)
		{
			// limitAlpha defaults to 128 and is passed to the component unchanged. Without a
			// component, the colour is zeroed and false is returned.
			if (AtxImageGameObject != null)
			{
				return AtxImageGameObject.TryGetPixel(pos, out color, limitAlpha);
			}

			color = new Color32();
			return false;
        }

        /// <summary>
        /// ピクセル値を取得する
        /// </summary>
        /// <param name="pos">座標</param>
        /// <param name="color">色が入ります</param>
        /// <param name="limitAlpha">α値の制限</param>
        public bool TryGetPixelByOffset(Vector2 pos, out Color32 color, byte limitAlpha = 128)
        {
            if (AtxImageGameObject != null)
            {
                return AtxImageGameObject.TryGetPixelByOffset(pos, out color, limitAlpha);
            }

            color = new Color32();
            return false;
        }

        /// <summary>
        /// Hiding disables the component and puts it to sleep; showing enables it again and resumes
        /// it.
        /// </summary>
        public override void TemporaryHide(bool hide)
		{
			base.TemporaryHide(hide);
			this.AtxImageGameObject.Enable(!hide);
			if (hide)
			{
				this.AtxImageGameObject.Sleep();
				return;
			}
			this.AtxImageGameObject.Resume();
		}

		/// <summary>
		/// セーブ時処理.
		/// </summary>
		/// <param name="saveBuffer">セーブデータ</param>
		public override void OnSaveData(SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);

			var visualSetting = this.VisualStatusSet as GraphicVisualStatusSet;
			var attr = visualSetting.Attribute;
			// imageID is -1 for plain files, colour boxes and cleared graphics.
			saveBuffer.SetInt(strID, this.imageID);
			// 0 stands for no attribute; OnLoadData creates an attribute only for a nonzero value.
			saveBuffer.SetInt(strAttribute, (attr != null) ? attr.Export() : 0);
			saveBuffer.SetInt(strImageMode, (int)this.imageMode);
			saveBuffer.SetInt(strBoxColorR, boxColor.r);
			saveBuffer.SetInt(strBoxColorG, boxColor.g);
			saveBuffer.SetInt(strBoxColorB, boxColor.b);
			saveBuffer.SetInt(strBoxColorA, boxColor.a);
			saveBuffer.SetInt(strBoxSizeW, (int)this.boxSize.x);
			saveBuffer.SetInt(strBoxSizeH, (int)this.boxSize.y);
		}

		/// <summary>
		/// ロード時処理.
		/// </summary>
		/// <param name="saveBuffer">セーブデータ</param>
		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			var result = base.OnLoadData(saveBuffer);

			this.imageID = (int)saveBuffer.GetInt(strID);
			int attr;
			// With 0 and no existing attribute, nothing is created; an existing attribute imports
			// the value, including 0.
			if (saveBuffer.TryGetInt(strAttribute, out attr))
			{
				var visualSetting = this.VisualStatusSet as GraphicVisualStatusSet;
				if (attr != 0 && visualSetting.Attribute == null)
				{
					visualSetting.Attribute = new ImageFlipAttribute();
				}
				if (visualSetting.Attribute != null)
				{
					visualSetting.Attribute.Import(attr);
				}
			}
			// The box values are restored in every mode; OnAfterLoad decides whether they are
			// used.
			this.imageMode = (ImageMode)saveBuffer.GetInt(strImageMode);
			boxColor.r = (byte)saveBuffer.GetInt(strBoxColorR);
			boxColor.g = (byte)saveBuffer.GetInt(strBoxColorG);
			boxColor.b = (byte)saveBuffer.GetInt(strBoxColorB);
			boxColor.a = (byte)saveBuffer.GetInt(strBoxColorA);
			this.boxSize.x = (int)saveBuffer.GetInt(strBoxSizeW);
			this.boxSize.y = (int)saveBuffer.GetInt(strBoxSizeH);

			return result;
		}

		/// <summary>
		/// セーブ情報キーを取得する.
		/// </summary>
		/// <returns>セーブ情報キーリスト</returns>
		public override List<string> GetSavePackKeys()
		{
			// Only the ID and attribute keys are added to the base list; the mode and box keys are
			// not listed.
			List<string> keys = base.GetSavePackKeys();
			keys.Add(strID);
			keys.Add(strAttribute);
			return keys;
		}

		/// <summary>
		/// ロード済み時処理.
		/// </summary>
		public override bool OnAfterLoad()
		{
			bool result = base.OnAfterLoad();

			if (this.imageMode == ImageMode.Atx)
			{
				// Atx mode without a name cannot be rebuilt, so the graphic is cleared instead.
				if (string.IsNullOrEmpty(this.FileName))
				{
					ClearGraphic();
					return result;
				}
				GraphicVisualStatusSet graphicVisualStatusSet = this.VisualStatusSet as GraphicVisualStatusSet;
				// The loaded anchor is captured before the file is set and applied again
				// afterwards. This way it overrides any anchor that SetStatusFileName and
				// UpdateStatus set in between.
				this.GetUpdateAnchor(out Vector3 updateAnchor);
				this.SetStatusFileName(this.FileName, graphicVisualStatusSet.Attribute);
				this.UpdateStatus();
				this.SetStatusAnchor(updateAnchor);
			}
			else if (this.imageMode == ImageMode.ColorBox)
			{
				// The colour box is rebuilt from the loaded colour and size; mode Clear rebuilds
				// nothing.
				this.CreateColorBox(this.boxColor, this.boxSize);
				this.UpdateStatus();
			}
			return result;
		}
	}

	
	/// <summary>
	/// レンダリングテクスチャの画像表示クラス
	/// </summary>
	public class CsGraphicCaptureTexture : CsGraphicRenderTexture
	{
		/// <summary>
		/// Colour the first capture camera clears to; black unless set.
		/// </summary>
		public Color clearColor { get; set; } = Color.black;

		/// <summary>上部レンダリングカメラ</summary>
		private Camera[] renderCamera;

		/// <summary>
		/// デストラクタ.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// デストラクタ.
		/// </summary>
		~CsGraphicCaptureTexture()
		{
			if (this.isDispose == false && this.mainContext != null)
			{
				this.mainContext.Post(_ => this.Dispose(), null);
			}
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
		}
		
		/// <summary>
		/// 表示を破棄する.
		/// </summary>
		public override void ClearGraphic()
		{
			base.ClearGraphic();
			this.renderCamera = null;
		}
		
		/// <summary>
		/// キャプチャーレンダリングする
		/// </summary>
		/// <param name="near">Near設定</param>
		/// <param name="width">幅(0=フル)</param>
		/// <param name="height">高さ(0=フル)</param>
		/// <param name="size">倍率</param>
		public bool Capture(float near, int width = 0, int height = 0, float size = 0.0f)
		{
			nearZ = near;
			//テクスチャ作成
			if (renderTexture == null)
			{
				// The texture is created only once, so later calls with other sizes keep the first
				// texture.
				CreateRenderTexture(width, height);
			}

			//カメラの更新確認
			if (CheckUpdateCamera())
			{
				// When CheckUpdateCamera reports a change, the cameras are reset and dropped, so
				// the block below rebuilds them in this same call.
				ResetRenderCameta();	//カメラのリセットをして再描画する
				this.renderCamera = null;
			}

			//カメラの初期設定
			if (renderCamera == null)
			{
				//テクスチャと画面サイズの比率から描画領域を計算
				Vector2 resolution = SystemData.Instance.ScreenResolution;
				// A width or height of 0 means the full screen resolution.
				if (width == 0)
				{
					width = (int)resolution.x;
				}
				if (height == 0)
				{
					height = (int)resolution.y;
				}
				//高さ2倍の設定
				if (size == 0.0f)
				{
					// The default size is half the texture height, computed in integers: a
					// 1080-high texture gives 540, and so does a 1081-high one.
					size = renderTexture.height / 2;
				}
				// The viewport is centred: a 960-wide request on a 1920-wide texture gives ratioX
				// 0.5 and x = (1 − 0.5) / 2 = 0.25, so it spans 0.25 to 0.75.
				var ratioX =  (float)width / renderTexture.width;
				var ratioY =  (float)height / renderTexture.height;
				var rect = new Rect((1.0f - ratioX) / 2.0f, (1.0f - ratioY) / 2.0f, ratioX, ratioY);
				//上部から画像を描画するカメラ設定
				renderCamera = CreateRenderCamera(nearZ, size);

				if ( renderCamera != null)
				{
					if (renderCamera.Length > 0)
					{
						// Only the first camera clears to clearColor; the others keep the clear
						// settings CreateRenderCamera gave them.
						renderCamera[0].clearFlags = CameraClearFlags.SolidColor;
						renderCamera[0].backgroundColor = this.clearColor;
					}
					foreach (var camera in renderCamera)
					{
						camera.targetTexture = renderTexture;
						// Orthographic cameras keep their full viewport; only perspective cameras
						// get the centred rectangle.
						if (!camera.orthographic)
						{
							camera.rect = rect;
						}
					}
				}
			}
			else
			{
				// Existing cameras are only updated, so the size and rectangle computed above
				// apply only when the cameras are first set up.
				UpdateCamera();
			}

			//上部から画像を描画
			if (renderCamera != null)
			{
				foreach (var camera in renderCamera)
				{
					// Each camera renders once and is then disabled, so Unity does not render it
					// every frame and captures happen only through this method. The method always
					// returns true.
					camera.Render();
					camera.enabled = false;
				}
			}
			return true;
		}
	}
}
