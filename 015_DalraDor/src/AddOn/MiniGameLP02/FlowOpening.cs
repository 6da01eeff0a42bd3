/*
 * Drives the opening of the mini game as a state machine that Update advances one stage per call.
 * Start shows the top mask fully transparent, loads the stage's main image and clickable map from
 * scriptParam, and starts the BGM. Update then fades the mask to opaque, shows the main view, and
 * fades the mask away again. Next it fades the HUD parts in, plays opening voice 1 and runs a
 * countdown. When the countdown passes zero it closes the voice channel and sets the inherited
 * exitFlow flag, and the flow then idles in Exit.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using UnityEngine;
	using global::DalraDor;

	/////////////////////////////////////////////////////////////////////////////
	//
	// オープニングフロー
	//

	internal class FlowOpening : FlowBase
	{
		private enum Flow
		{
			FadeTop,
			FadeInMain,
			FadeInUI,
			CountDown,
			CountDownWait,
			Exit,
		}
		private Flow flow;

		private const float fadeTime = 0.5f;
		/// <summary>
		/// Elapsed seconds within the current fade stage; set back to 0 when a fade stage finishes.
		/// </summary>
		private float currentTime;
		/// <summary>
		/// Number sent to the UI countdown; it goes 3, 2, 1, 0, so four numbers are shown about one
		/// second apart.
		/// </summary>
		private int countDown;
		private float countDownDelay;

		/// <summary>
		/// Audio channel of the opening voice; it is closed when the countdown ends.
		/// </summary>
		private int channel;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="main">メインオブジェクト</param>
		public FlowOpening( LP02MiniGameMain main ) : base( main )
		{
		}

		////////////////////////////////////////////////////////////
		// DalraDor準拠メソッド

		/// <summary>
		/// 破棄
		/// </summary>
		public override void Dispose()
		{
		}

		////////////////////////////////////////////////////////////
		// FlowBase基本メソッド

		/// <summary>
		/// 開始処理
		/// </summary>
		public override void Start()
		{
			flow = Flow.FadeTop;
			currentTime = 0;

			uiManager.SetUIDisp( UIManager.UI.TopMask, true );
			uiManager.SetTopMaskAlpha( 0.0f );

			uiManager.ChangeMainVisualImage( mainGame.scriptParam.image, false );
			uiManager.ChangeClickableMap( mainGame.scriptParam.clickableMap );
			mainGame.PlayBGM();

			countDown = 3;
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="deltaTime">更新時間</param>
		public override void Update( float deltaTime )
		{

			// Plays voice id 1 on the fixed "pcm 0" track if the voice table has it; otherwise
			// channel keeps its earlier value.
			void PlayOpeningVoice()
			{
				if( mainGame.voiceSetting.voiceMap.ContainsKey( 1 ) == true ){
					VoiceSetting.VoiceTable table = mainGame.voiceSetting.voiceMap[1];
					channel = AudioManager.Instance.Open( "voice", table.Filename, "pcm 0", false );
					AudioManager.Instance.Play( channel, false );
				}
			}

			switch( flow ){
			case Flow.FadeTop:
				currentTime += deltaTime;
				// alpha is declared here and reused by the later cases, and each case assigns it
				// before use. With deltaTime 0.1 and fadeTime 0.5 it reads 0.2, 0.4, and so on,
				// and reaches 1.0 on the fifth frame.
				float alpha = currentTime/fadeTime;
				if( alpha >= 1.0f ){
					alpha = 1.0f;
					currentTime = 0;
					flow = Flow.FadeInMain;
					// Main is turned on only once the mask is fully opaque, so it appears behind
					// the cover.
					uiManager.SetUIDisp( UIManager.UI.Main, true );
				}
				uiManager.SetTopMaskAlpha( alpha );
				break;
			case Flow.FadeInMain:
				currentTime += deltaTime;
				alpha = 1.0f-(currentTime/fadeTime);
				if( alpha <= 0.0f ){
					alpha = 0.0f;
					currentTime = 0;
					flow = Flow.FadeInUI;
					// The HUD parts are turned on at alpha 0, so they become visible only through
					// the FadeInUI stage.
					uiManager.SetUIDisp( UIManager.UI.Bg, true );
					uiManager.SetUIDisp( UIManager.UI.Bomb, true );
					uiManager.SetUIDisp( UIManager.UI.Score, true );
					uiManager.SetUIDisp( UIManager.UI.Tension, true );
					uiManager.SetUIDisp( UIManager.UI.Time, true );
					uiManager.SetUIDisp( UIManager.UI.MissionGauge, true );
					alpha = 0.0f;
					uiManager.SetUIAlpha( UIManager.UI.Bg, alpha );
					uiManager.SetUIAlpha( UIManager.UI.Bomb, alpha );
					uiManager.SetUIAlpha( UIManager.UI.Score, alpha );
					uiManager.SetUIAlpha( UIManager.UI.Tension, alpha );
					uiManager.SetUIAlpha( UIManager.UI.Time, alpha );
					uiManager.SetUIAlpha( UIManager.UI.MissionGauge, alpha );
				}
				uiManager.SetTopMaskAlpha( alpha );
				break;
			case Flow.FadeInUI:
				currentTime += deltaTime;
				alpha = currentTime/fadeTime;
				if( alpha >= 1.0f ){
					// The voice starts on the frame the HUD reaches full opacity.
					PlayOpeningVoice();
					alpha = 1.0f;
					countDown = 3;
					flow = Flow.CountDown;
				}
				uiManager.SetUIAlpha( UIManager.UI.Bg, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Bomb, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Score, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Tension, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Time, alpha );
				uiManager.SetUIAlpha( UIManager.UI.MissionGauge, alpha );
				break;
			case Flow.CountDown:
				// Shows the current number once, then waits in CountDownWait.
				uiManager.CountDown( countDown );
				countDownDelay = 0;
				flow = Flow.CountDownWait;
				break;
			case Flow.CountDownWait:
				countDownDelay += deltaTime;
				// The delay is set back to 0 rather than reduced by 1, so any time past one second
				// in the triggering frame is dropped.
				if( countDownDelay >= 1.0f ){
					countDown--;
					// Going below 0 ends the opening: the UI gets CountDown(-1), and exitFlow
					// tells the owner that this flow is done.
					if( countDown < 0 ){
						AudioManager.Instance.Close( channel );
						uiManager.CountDown(-1);
						exitFlow = true;
						flow = Flow.Exit;
					} else {
						flow = Flow.CountDown;
					}
				}
				break;
			case Flow.Exit:
				break;
			}
		}
	}
}
