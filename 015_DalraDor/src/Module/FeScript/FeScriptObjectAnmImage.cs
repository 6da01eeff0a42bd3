using System.Collections.Generic;
using DalraDor;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// アニメーション画像表示(新規作成)
	/// </summary>
	/// <remarks>
	/// ―未実装ヘッド―
	/// name       (名称)
	/// file       (画像ファイルのロード)
	/// disp_no    (画像の表示)
	/// anmcount   (ループ表示回数)
	/// anm        (アニメーション)
	/// size_x     (横幅調整)
	/// size_y     (高さ調整)
	/// pinpoint_x (ピンポイント X 移動)
	/// pinpoint_y (ピンポイント Y 移動)
	/// pinpoint   (ピンポインント XY 移動)
	/// flip       (反転)
	/// check_attr (なにかのチェック処理) （以下、select コマンドにあるもの）
	/// </remarks>
	public class FeScriptObjectAnmImage : FeScriptObjectCImage
	{
		protected string			File = "";
		protected string			AnmScript = "";

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FeScriptObjectAnmImage( FeScriptObjectManager manager, int id ) : base( manager, id )
		{
			// Construction only sets the type; the graphic is created in Initialize.
			this.objectType = FeScriptObject.ObjectType.ANMIMAGE;
		}

		~FeScriptObjectAnmImage()
		{
		}

		/// <summary>
		/// Initialize 用データの設定
		/// </summary>
		public override void SetInitializeParam( List<InitializeHead> head, List<InitializeParam> param )
		{
			base.SetInitializeParam( head, param );

			for( int i = 0; i < head.Count && i < param.Count; i++ ) {
				switch( head[ i ] ) {
					case InitializeHead.FILE:
						this.File = param[ i ].paramString;
						this.containLangMacro = this.scriptPlayer.IsLangMacroInclude( this.File );
						// With no anm header, the animation script defaults to the image file
						// name; an anm header that comes later still overrides it.
						if( this.AnmScript == "" ) {
							this.AnmScript = this.File;
						}
						break;
					case InitializeHead.ANM:
						this.AnmScript = param[ i ].paramString;
						break;
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			// The graphic is reused across repeated Initialize calls, such as after Clone, so the
			// atlas object is not duplicated.
			if( this.csGraphic == null ) {
				CsGraphicAtrasTexture graphic = new CsGraphicAtrasTexture();
				// グラフィックを単色なしに設定
				graphic.SetStencil( 10 );

				this.csGraphic = graphic;
			}

			this.csObject = this.csGraphic;

			// 親子関係を考慮していない
			this.isAttachParent = false;

			// プライオリティ計算
			SetPriority();
			// プレーン名変更
			LoadImage();
			// LoadImage runs before ChangePlane and ApplyStatus so that they see the loaded image
			// and its size.
			ChangePlane();
			// すべてのステータスを更新
			ApplyStatus();

			CsGraphicAtrasTexture graphicAtrasTexture = this.GetAtx();
			if( graphicAtrasTexture != null ) {
				graphicAtrasTexture.UpdateKeyName( this.finalObjectName );
				graphicAtrasTexture.SetRenderingOrder( (int)this.Priority );
			}
		}

		/// <summary>
		/// ロード
		/// </summary>
		public bool LoadImage()
		{
			// Language macros in the file name are resolved on every load, so reloading picks up
			// the current language.
			string file = scriptPlayer.ConvertLang( this.File );

			CsGraphicAtrasTexture	atx = GetAtx();
			if( atx != null ) {
				// The old visual state is invalidated before the image is replaced, so the
				// previous frame's area is redrawn.
				atx.Invalidate( csGraphic.VisualStatusSet.Old );

				AtxImage   image = scriptPlayer.GetImage( file );
				if( image != null ) {
					atx.SetStatusAttribute( imageAttribute );
					atx.ReadFileWithAnimation( image, file, AnmScript );
					atx.SetStencil( 10 );
				}

				// サイズを縮少する
				ResetImageSize();

				// Copies this object's colour onto the graphic after a reload, so loading the
				// image does not lose it.
				atx.Status.Color = this.Status.Color;

				// 表示プライオリティ更新
				SetPriority();
				atx.Invalidate( atx.Status );
			}

			// ステータスを更新
			ApplyStatus();
			// Always true, so callers' reload branches always run.
			return true;
		}

		/// <summary>
		/// 画像のサイズをつくる
		/// </summary>
		/// <remarks>
		/// 元の画像のトリミングした結果のサイズと差異が出るので perlで作った attr2.txt 形式のファイル
		/// から best_anmsize()で解析したものを使う
		/// </remarks>
		protected void ResetImageSize()
		{
			// Size and Offset come from the atlas bounding box, not from the raw texture.
			CsGraphicAtrasTexture   graphic = this.csGraphic as CsGraphicAtrasTexture;
			if( graphic == null ) {
				return;
			}

			// Size = 画像のサイズ
			Size = new UnityEngine.Vector2( graphic.AtxImageGameObject.boundingBox.width, graphic.AtxImageGameObject.boundingBox.height );
			// Offset = 画像の表示オフセット位置
			Offset = new UnityEngine.Vector2( graphic.AtxImageGameObject.boundingBox.x, graphic.AtxImageGameObject.boundingBox.y );
		}

		//-----------------------------------
		// 描画ステータス設定用アクセサ
		//-----------------------------------

		/// <summary>
		/// 一時休止
		/// </summary>
		public override void Sleep()
		{
			base.Sleep();
		}

		/// <summary>
		/// 一時休止解除
		/// </summary>
		public override void Resume()
		{
			base.Resume();
		}
	}
}
