/*
 * Shows one frame of an atlas image as a script object, picking the frame by ID. An index
 * (currentIdIndex) is looked up in idMap to get the frame number. SetInitializeParam, SetIDTable
 * and SetCurrentID change that state, and ChangeID reloads the graphic from File, then resets
 * size, anchor, color and priority. Initialize creates the atlas graphic if there is none and
 * calls ChangeID before ChangePlane. When File holds a comma, the image loaded for it is kept in
 * currentAtx and currentAtxName until Dispose, or until a different name releases it.
 */
using System.Collections.Generic;
using DalraDor;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// 差分画像表示
	/// </summary>
	/// <remarks>
	/// ―未実装ヘッド―
	/// name      (名称)
	/// disp_no   (画像の差分表示)
	/// pos_x     (表示位置X)
	/// pos_y     (表示位置Y)
	/// kcode     (既定の文字コードでデコード)
	/// size_x    (横幅調整)
	/// size_y    (高さ調整)
	/// idn_table (差分IDテーブルを書き換え)
	/// trs       (透明テーブルの変更?)
	/// all       (DIFIMAGE_OFF的な処理)
	/// --sura
	/// pinpoint_x (ピンポイント X 移動)
	/// pinpoint_y (ピンポイント Y 移動)
	/// pinpoint   (ピンポインント XY 移動)
	/// flip       (反転)
	/// check_attr (なにかのチェック処理) （以下、select コマンドにあるもの）
	/// </remarks>
	internal class FeScriptObjectDifImage : FeScriptObjectCImage
	{
		// オブジェクトデータで持つべきデータ
		protected int	currentIdIndex	= 0;
		protected AtxImage currentAtx;
		protected Dictionary<int, int> idMap	= new Dictionary<int, int>();	// ID のマッピング情報

		protected string File = "";
		protected int currentId = -1;
		protected string currentAtxName = "";

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FeScriptObjectDifImage( FeScriptObjectManager manager, int id ) : base( manager, id )
		{
			this.objectType = FeScriptObject.ObjectType.DIFIMAGE;

			// 標準のidmap
			for( int i = 0; i < 32; i++ ) {
				// The default map is the identity for indices 0 to 31, so an unmapped index below
				// 32 shows the frame of the same number.
				this.idMap.Add( i, i );
			}
		}

		~FeScriptObjectDifImage()
		{
		}

		/// <summary>
		/// Initialize 用データの設定
		/// </summary>
		public override void SetInitializeParam( List<InitializeHead> head, List<InitializeParam> param )
		{
			base.SetInitializeParam( head, param );

			for( int i = 0; i < head.Count && i < param.Count; i++ ) {
				int intHead = (int)head[ i ];
				// Heads at or above 65536 are id table entries, not named heads: head 65536 + n
				// sets idMap[n] to the int param. For example, head 65539 with param 7 maps index
				// 3 to frame 7. A later entry for the same n overwrites an earlier one.
				if( intHead >= 65536 ) {
					int no = intHead - 65536;
					if( this.idMap.ContainsKey( no ) ) {
						this.idMap[ no ] = param[ i ].paramInt;
					} else {
						this.idMap.Add( no, param[ i ].paramInt );
					}
				} else {
					switch( head[ i ] ) {
						case InitializeHead.FILE:
							this.File = param[ i ].paramString;
							this.containLangMacro = this.scriptPlayer.IsLangMacroInclude( this.File );
							break;
						case InitializeHead.IDN:
							this.currentIdIndex = param[ i ].paramInt;
							break;
					}
				}
			}
		}
		public override void Dispose()
		{
			base.Dispose();

			// Releases the image that ChangeID fetched for the comma form of File, under the name
			// it recorded there.
			this.scriptPlayer.ReleaseImage( currentAtxName );
			this.currentAtx = null;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			if( this.csGraphic == null ) {
				CsGraphicAtrasTexture graphic = new CsGraphicAtrasTexture();
				// グラフィックを単色なしに設定
				graphic.SetStencil( 10 );

				this.csGraphic = graphic;
			}

			SetStencilNo();
			this.csObject = this.csGraphic;

			// 親子関係を考慮していない
			this.isAttachParent = false;

			// プライオリティ計算
			SetPriority();
			// プレーン名変更
			ChangeID();
			// ChangeID runs first so the graphic already holds the current frame when the plane is
			// renamed.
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
		public bool ChangeID()
		{
			CsGraphicAtrasTexture	atx = GetAtx();
			if( atx != null ) {
				atx.Invalidate( csGraphic.VisualStatusSet.Old );

				AtxImage    image = null;

				// For "a,b" the lookup name is the localized a followed by b; "face,01" looks up
				// ConvertFileName("face") + "01". SearchImage is tried first, then the image
				// already held under that name. Only after that is the old image released and the
				// new one fetched.
				if( this.File.IndexOf( ',' ) >= 0 ) {
					bool flag = false;

					string[]	list = this.File.Split( ',' );
					if( list.Length >= 2 ) {
						string	blockName = LocalizePathManager.Instance.ConvertFileName( list[ 0 ] ) + list[ 1 ];
						image = scriptPlayer.SearchImage( blockName );
						if( image == null ) {
							// Reusing the held image means a repeat call with the same name does
							// not release and reload it.
							if( this.currentAtxName == blockName ) {
								image = this.currentAtx;
							}
							else {
								this.scriptPlayer.ReleaseImage( this.currentAtxName );
								image = this.scriptPlayer.GetImage( blockName );

								this.currentAtx = image;
								this.currentAtxName = blockName;
							}
						}

						if( image != null ) {
							// This path passes -1 instead of GetCurrentID(). If no image was found
							// or ReadFile returns false, the next step reads the file by path
							// instead.
							flag = atx.ReadFile( image, LocalizePathManager.Instance.ConvertFileName( this.File ), -1);
						}
					}
					if( !flag ) {
						atx.ReadFile( LocalizePathManager.Instance.ConvertFileName( this.File ) );
					}
				}
				else {
					// Without a comma, the image comes from GetImage with the localized name and
					// is read at the frame from GetCurrentID.
					image = this.scriptPlayer.GetImage( LocalizePathManager.Instance.ConvertFileName( this.File ) );
					if( image != null ) {
						atx.SetStatusAttribute( imageAttribute );

						atx.ReadFile( image, LocalizePathManager.Instance.ConvertFileName( this.File ), GetCurrentID() );
					}
				}

				// サイズを縮少する
				ResetImageSize();

				// 中心座標を設定（これはデバッグ表示用）
				if( this.baseType == BaseType.Scene ) {
					if( atx.AtxImageGameObject != null ) {
						Vector2	imageAnchor = atx.AtxImageGameObject.imageAnchor;
						Vector2	imageOffset = atx.AtxImageGameObject.imageOffset;
						Vector3						anc = imageOffset;
						Vector3						ajust = imageAnchor;
						// Vector2 converts to Vector3 with z = 0, so the anchor is offset plus
						// anchor in x and y. For example, offset (4,2) and anchor (10,20) give
						// (14,22,0).
						this.Status.Anchor = anc + ajust;
					}
				}

				atx.Status.Color = this.Status.Color;

				// 表示プライオリティ更新
				SetPriority();
				atx.Invalidate( atx.Status );
			}

			// ステータスを更新
			ApplyStatus();
			// ChangeID returns true on every path, so callers that test it always go on to
			// ChangePlane.
			return true;
		}

		/// <summary>
		/// DifImage としてプレーン名の変更と即時画像切り替えを行う
		/// </summary>
		public void LoadImage( string fileName )
		{
			this.File = fileName;
			this.containLangMacro = scriptPlayer.IsLangMacroInclude( this.File );
			if( ChangeID() ) {
				ChangePlane();
			}
		}

		/// <summary>
		/// An index with no map entry is used as the frame number itself; index 40 with no entry
		/// gives frame 40.
		/// </summary>
		public int GetCurrentID()
		{
			int	no;
			if( this.idMap.ContainsKey( currentIdIndex ) ) {
				no = this.idMap[ this.currentIdIndex ];
			} else {
				no = this.currentIdIndex;
			}
			return no;
		}

		/// <summary>
		/// 現在のID世代を切り替えて新しい画像に切り替える
		/// </summary>
		public void SetCurrentID( int id, bool force = false )
		{
			// IDNの切り替えと再読み込み
			if( this.currentIdIndex != id || force ) {
				// The frame is reloaded only when the index changes, unless force is set.
				this.currentIdIndex = id;
				ChangeID();
			}
		}

		/// <summary>
		/// Only the table changes here; the new mapping shows at the next ChangeID.
		/// </summary>
		public void SetIDTable( int id, int no )
		{
			if( this.idMap.ContainsKey( id ) ) {
				this.idMap[ id ] = no;
			} else {
				this.idMap.Add( id, no );
			}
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
			CsGraphicAtrasTexture   graphic = this.csGraphic as CsGraphicAtrasTexture;
			if( graphic == null ) {
				return;
			}

			// Size = 画像のサイズ
			Size = new Vector2( graphic.AtxImageGameObject.boundingBox.width, graphic.AtxImageGameObject.boundingBox.height );
			// Offset = 画像の表示オフセット位置
			Offset = new Vector2( graphic.AtxImageGameObject.boundingBox.x, graphic.AtxImageGameObject.boundingBox.y );
		}

		/// <summary>
		/// 画像が持つ属性情報を取得
		/// </summary>
		public bool GetAttribute( int id, out Rect rect, out int color )
		{
			rect = new Rect();
			color = 0;

			CsGraphicAtrasTexture atx = this.csGraphic as CsGraphicAtrasTexture;
			if( atx == null ) {
				return false;
			}

			// 画像の中心位置を算出
			Vector2	anchor = atx.AtxImageGameObject.GetRealAnchor();

			// 画像のアトリビュート情報を取得
			CsGraphic.AttributeInfo info = atx.GetAttribute( id );
			if( info == null ) {
				return false;
			}

			// 画像中心位置を原点とした座標に
			rect.position = new Vector2( info.x - anchor.x, info.y - anchor.y );
			rect.size = new Vector2( info.width, info.height );
			color = info.color;

			return true;
		}

		//-----------------------------------
		// クローン用
		//-----------------------------------
		public bool Clone( FeScriptObjectDifImage src )
		{
			if( src == null ) {
				return false;
			}

			base.Clone( src );
			// The map is copied, so a later SetIDTable on either object leaves the other
			// unchanged. currentAtx and currentAtxName are not copied, so the clone finds or loads
			// its own image in ChangeID.
			this.idMap			= new Dictionary<int, int>( src.idMap );
			this.File			= src.File;
			this.currentIdIndex	= src.currentIdIndex;

			// idで更新する
			ChangeID();

			//更新
			CsGraphicAtrasTexture	graphicAtrasTexture = this.GetAtx();
			if( graphicAtrasTexture != null ) {
				graphicAtrasTexture.SetRenderingOrder( (int)this.Priority );
			}
			this.Initialize();

			return true;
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

		/// <summary>
		/// 言語切り替え通知
		/// </summary>
		public override void ChangeLanguage()
		{
			base.ChangeLanguage();

			// Reloads when File contains a language macro, or when the language config marks this
			// file as needing a reload.
			if( this.containLangMacro || ConfigData.Instance.Language.IsNeedReload( this.File ) ) {
				if( ChangeID() ) {
					// プレーン更新
					ChangePlane();
				}
			}
		}
	}
}
