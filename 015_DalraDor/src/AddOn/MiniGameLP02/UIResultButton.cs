/*
 * Result-screen button drawn from four images at consecutive ids, one for each State value (Norm,
 * Focus, Push and Disable); only the image matching the current state is shown. MakeButton loads
 * the images, registers them for drawing and takes the hit rectangle from the first image. Its
 * call to Reset leaves the button hidden and disabled. While enabled, Update follows mouse and
 * touch input and latches a click, and IsPush reports it until ResetPush or Reset clears it.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using System;
	using UnityEngine;
	
	using global::DalraDor;
	using global::DalraDor.Status;

	/////////////////////////////////////////////////////////////////////////////
	//
	// 結果表示ボタン
	//

	public class UIResultButton : UIBase
	{
		/// <summary>
		/// Used as the z value of each image's anchor.
		/// </summary>
		private const float basePriority = 250.0f;

		private enum State
		{
			Norm,
			Focus,
			Push,
			Disable,
		}

		private LP02MiniGameMain mainObject;

		private AtxImage atxImage;

		/// <summary>
		/// Indexed by State: element i is shown only in the state whose value is i.
		/// </summary>
		private CsGraphicMeshContainer[] imgButton = new CsGraphicMeshContainer[4];
		private Rect rectButton;
		private bool isForcus;
		private bool isPush;
		private State currentState = State.Norm;
		private bool currentDisp;
		private bool enableButton;
		private bool pushButton;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="manager">UIの親</param>
		public UIResultButton( UIManager manager ) : base( manager )
		{
		}
		
		/////////////////////////////////////////////////////////////
		// UIManager基本メソッド

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			mainObject = uiManager.mainGame;
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public override void Dispose()
		{
			for( int i=0 ; i<4 ; i++ ){
				if( imgButton[i] != null ){
					imgButton[i].Dispose();
					imgButton[i] = null;
				}
			}
		}

		public void MakeButton( int imgid, int pri )
		{
			string imgName = UIManager.resultImageName;
			atxImage = uiManager.LoadImage( imgName );
			for( int i=0 ; i<4 ; i++ ){
				imgButton[i] = new CsGraphicMeshContainer();
				imgButton[i].enableStencil = false;
				var anchor = Vector3.zero;
				anchor.z = basePriority;
				imgButton[i].Status.Anchor = anchor;
				// A mesh is registered for drawing only if its image reads; the priorities run
				// from pri to pri+3.
				if( imgButton[i].ReadFile( atxImage, imgName, imgid+i ) == true ){
					uiManager.imgPacking.AddMesh( pri+i, pri+i, imgButton[i] );
				}
			}
			// Reset runs after the meshes exist, so they start hidden.
			Reset();

			var pos = (Vector3)uiManager.GetImagePos( imgName, imgid );
			var size = uiManager.GetImageSize( imgName, imgid );
			// The hit area is the first image's position and size, and it is used for every state.
			rectButton = new Rect( pos, size );
		}

		public override void Update( float deltaTime )
		{
			// A click needs both the press and the release inside the rectangle; leaving it while
			// pressed cancels the press. Once set, pushButton stays true until it is cleared.
			if( enableButton == true ){
				if( isForcus == false ){
					if( IsOnCursor() == true ){
						ChangeButtonStatus( State.Focus );
						isForcus = true;
					}
				} else {
					if( IsOnCursor() == false ){
						ChangeButtonStatus( State.Norm );
						isForcus = false;
						isPush = false;
					} else {
						if( isPush == false ){
							if( mainObject.layerInput.IsTouchDown() == true ){
								ChangeButtonStatus( State.Push );
								isPush = true;
							}
						} else {
							if( mainObject.layerInput.IsTouchUp() == true ){
								ChangeButtonStatus( State.Focus );
								isPush = false;
								pushButton = true;
							}
						}
					}
				}
			}
			// Runs even while disabled, so state changes made elsewhere reach the meshes; it needs
			// MakeButton to have filled every element.
			CheckUpdateImage();
		}

		private void CheckUpdateImage()
		{
			for( int i=0 ; i<4 ; i++ ){
				if( imgButton[i].Status.IsUpdate == true ){
					imgButton[i].UpdateStatus();
				}
			}
		}

		private void ChangeButtonStatus( State state )
		{
			currentState = state;
			for( int i=0 ; i<4 ; i++ ){
				if( imgButton[i] != null ){
					// While hidden, every image is off, but currentState is still recorded so that
					// SetDisp(true) can show the right one.
					if( currentDisp == true ){
						imgButton[i].Status.IsDisplay = (i == (int)state);
					} else {
						imgButton[i].Status.IsDisplay = false;
					}
				}
			}
		}

		////////////////////////////////////////////////////////////
		// 結果画面用ボタンメソッド

		/// <summary>
		/// 座標からボタンの範囲に入っているか
		/// </summary>
		public override bool IsOnCursor( Vector2 pos )
		{
			// Unity's Rect.Contains includes the minimum edges and excludes the maximum edges; pos
			// must be in the same space as the image position.
			return rectButton.Contains(pos);
		}

		/// <summary>
		/// ボタンの範囲にマウスカーソル入っているか
		/// </summary>
		private bool IsOnCursor()
		{
			Vector2 mousePos = mainObject.GetMousePos();
			return IsOnCursor( mousePos );
		}

		/// <summary>
		/// 透明度の設定
		/// </summary>
		public override void SetAlpha( float alpha )
		{
			Color color = Color.white;
			color.a = alpha;
			if( imgButton != null ){
				for( int i=0 ; i<4 ; i++ ){
					if( imgButton[i] != null ){
						imgButton[i].Status.Color = color;
					}
				}
			}
		}

		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="disp">表示状態</param>
		public override void SetDisp( bool disp )
		{
			currentDisp = disp;
			ChangeButtonStatus( currentState );
		}

		public override void Reset()
		{
			isForcus = false;
			isPush = false;
			currentState = State.Norm;
			currentDisp = false;
			enableButton = false;
			pushButton = false;
			// Ends with currentState Disable despite the Norm set above, and with all images
			// hidden because currentDisp is false.
			ChangeButtonStatus( State.Disable );
			SetDisp( false );
			CheckUpdateImage();
		}

		public void EnableButton( bool enable )
		{
			enableButton = enable;
			if( enableButton ){
				// Enabling shows Norm whatever the cursor position is.
				ChangeButtonStatus( State.Norm );
			} else {
				ChangeButtonStatus( State.Disable );
			}
		}

		public bool IsPush()
		{
			return pushButton;
		}

		/// <summary>
		/// Clears the latched click so that the same press is not read again, and returns the
		/// button to Norm.
		/// </summary>
		public void ResetPush()
		{
			isForcus = false;
			isPush = false;
			currentState = State.Norm;
			pushButton = false;
			ChangeButtonStatus( State.Norm );
			CheckUpdateImage();
		}
	}
}
