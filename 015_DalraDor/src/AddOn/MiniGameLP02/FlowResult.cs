/*
 * Runs the result screen after play as a state machine that Update advances one stage per call.
 * Start stops the BGM and adds the Result UI part. Update fades the HUD out and covers the screen
 * with the top mask. It then fills in the result, which means the score sum and the hi-score and
 * hi-rank updates. Next it uncovers the screen, plays the rank voice, and animates the count and
 * then the rank. It then waits for Retry, Exit or Tweet: Retry and Exit set mainGame.isRetry and
 * fade out the screen and the voice, and Exit frees the Result part, its images and the voice
 * channel before setting exitFlow.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using UnityEngine;
	using global::DalraDor;
	using global::DalraDor.Script;

	/////////////////////////////////////////////////////////////////////////////
	//
	// 終了フロー
	//

	internal class FlowResult : FlowBase
	{
		private enum Flow
		{
			FadeOutUI,
			FadeOut,
			ResultInit,
			FadeIn,
			CountStart,
			CountWait,
			RankStart,
			RankWait,
			Wait,
			WaitTweet,
			FadeOut2,
			FadeOut3,
			Exit,
			Sleep,
		}
		private Flow flow;

		private const float fadeTime = 0.5f;
		private float currentTime;

		/// <summary>
		/// Result UI taken from the part added in Start; it is null when that part is not a
		/// UIResultTr, and the result-content steps are then skipped.
		/// </summary>
		private UIResultTr uiResult;

		/// <summary>
		/// Channel of the rank voice; it fades with the screen in FadeOut2 and is closed in Exit.
		/// </summary>
		private int channel;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="main">メインオブジェクト</param>
		public FlowResult( LP02MiniGameMain main ) : base( main )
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
		/// 開始
		/// </summary>
		public override void Start()
		{
			flow = Flow.FadeOutUI;
			currentTime = 0;

			mainGame.EndBGM();

			uiManager.AddUIPart( UIManager.UI.Result );

			// The as cast yields null instead of throwing when the part has another type.
			uiResult = uiManager.GetUI( UIManager.UI.Result ) as UIResultTr;
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="deltaTime">更新時間</param>
		public override void Update( float deltaTime )
		{
			switch( flow ){
			case Flow.FadeOutUI:
				currentTime += deltaTime;
				float alpha = 1.0f-(currentTime/fadeTime);
				if( alpha <= 0.0f ){
					alpha = 0.0f;
					currentTime = 0;
					flow = Flow.FadeOut;
					// Chain is faded and hidden here together with the HUD parts that FlowOpening
					// showed.
					bool disp = false;
					uiManager.SetUIDisp( UIManager.UI.Bg, disp );
					uiManager.SetUIDisp( UIManager.UI.Bomb, disp );
					uiManager.SetUIDisp( UIManager.UI.Score, disp );
					uiManager.SetUIDisp( UIManager.UI.Tension, disp );
					uiManager.SetUIDisp( UIManager.UI.Time, disp );
					uiManager.SetUIDisp( UIManager.UI.MissionGauge, disp );
					uiManager.SetUIDisp( UIManager.UI.Chain, disp );
				}
				uiManager.SetUIAlpha( UIManager.UI.Bg, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Bomb, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Score, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Tension, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Time, alpha );
				uiManager.SetUIAlpha( UIManager.UI.MissionGauge, alpha );
				uiManager.SetUIAlpha( UIManager.UI.Chain, alpha );
				break;
			case Flow.FadeOut:
				currentTime += deltaTime;
				alpha = currentTime/fadeTime;
				if( alpha >= 1.0f ){
					alpha = 1.0f;
					currentTime = 0;
					flow = Flow.ResultInit;
					bool disp = false;
					// Main is hidden only once the mask is fully opaque.
					uiManager.SetUIDisp( UIManager.UI.Main, disp );
				}
				uiManager.SetTopMaskAlpha( alpha );
				break;
			case Flow.ResultInit:
				if( uiResult != null ){
					uiResult.LoadImages( mainGame.finalRank, mainGame.scriptParam.rankVoice );
					int totalPoint = 0;
					int hiScore = mainGame.GetHiScore();
					// The total is the sum of totalpoint over every entry in listScore; an empty
					// list gives 0.
					foreach( LP02MiniGameMain.Score score in mainGame.listScore ){
						totalPoint += score.totalpoint;
					}
					uiResult.SetPoint( 0, totalPoint );
					// The UI receives the stored best before it is updated below, so a new record
					// is shown against the previous best. For example, hiScore 1200 and total 1500
					// shows 1200 and then stores 1500.
					uiResult.SetHiScore( hiScore );

					if( totalPoint > hiScore ){
						mainGame.SetHiScore( totalPoint );
					}
					// A stored rank of 0 or less counts as unset, so the first result is always
					// recorded; after that, only a lower finalRank replaces it.
					if( mainGame.finalRank < mainGame.GetHiRank() || mainGame.GetHiRank() <= 0 ){
						mainGame.SetHiRank( mainGame.finalRank );
					}
				}
				uiManager.SetUIDisp( UIManager.UI.Result, true );
				currentTime = 0;
				flow = Flow.FadeIn;
				break;
			case Flow.FadeIn:
				currentTime += deltaTime;
				alpha = 1.0f-(currentTime/fadeTime);
				if( alpha <= 0.0f ){
					if( uiResult != null ){
						uiResult.EnableButton( true );
					}
					alpha = 0.0f;
					currentTime = 0;
					flow = Flow.CountStart;
				}
				uiManager.SetTopMaskAlpha( alpha );
				break;
			case Flow.CountStart:
				// The voice id is rankVoice offset by 97; for example, rankVoice 2 plays id 99. An
				// id that is not in the table plays nothing.
				PlayResultVoice( mainGame.scriptParam.rankVoice + 97 );
				if( uiResult != null ){
					uiResult.AnimateCount();
				}
				flow = Flow.CountWait;
				break;
			case Flow.CountWait:
				if( uiResult != null ){
					// Stays in this stage until the count animation ends.
					if( uiResult.IsAnimateCount() ){
						break;
					}
					flow = Flow.RankStart;
				} else {
					flow = Flow.RankStart;
				}
				break;
			case Flow.RankStart:
				if( uiResult != null ){
					uiResult.AnimateRank();
				}
				flow = Flow.RankWait;
				break;
			case Flow.RankWait:
				if( uiResult != null ){
					if( uiResult.IsAnimateRank() ){
						break;
					}
					uiResult.EnableButton( true );
					flow = Flow.Wait;
				} else {
					if( uiResult != null ){
						uiResult.EnableButton( true );
					}
					flow = Flow.Wait;
				}
				break;
			case Flow.Wait:
				if( uiResult == null ){
					break;
				}
				// All three buttons are checked in the same frame and the last match wins; if
				// Retry and Exit both read pushed, isRetry ends false.
				if( uiResult.IsPushRetry() ){
					mainGame.isRetry = true;
					flow = Flow.FadeOut2;
				}
				if( uiResult.IsPushExit() ){
					mainGame.isRetry = false;
					flow = Flow.FadeOut2;
				}
				if( uiResult.IsPushTweet() ){
					Debug.Log( "Push Tweet" );
					uiResult.EnableButton( false );
					// Global int variable 855 is set to 1 here and polled in WaitTweet until it
					// reads 0 again.
					GlobalData.Instance.globalVariableSet.IntVariable[855] = 1;
					flow = Flow.WaitTweet;
				}
				break;
			case Flow.WaitTweet:
				// RenderingNow is called on every frame of the wait; once the flag reads 0, the
				// buttons are reset and re-enabled.
				uiManager.imgPacking.RenderingNow();
				if( GlobalData.Instance.globalVariableSet.IntVariable[855] == 0 ){
					uiResult.ResetButton();
					uiResult.EnableButton( true );
					flow = Flow.Wait;
				}
				break;
			case Flow.FadeOut2:
				currentTime += deltaTime;
				alpha = currentTime/fadeTime;
				if( alpha >= 1.0f ){
					alpha = 1.0f;
					currentTime = 0;
					// uiManager.Reset runs once the mask is opaque. Retry goes straight to Exit
					// with the screen still covered, while Exit shows the top mask and fades it
					// back out in FadeOut3.
					uiManager.Reset();

					if( mainGame.isRetry ){
						flow = Flow.Exit;
					} else {
						uiManager.SetUIDisp( UIManager.UI.TopMask, true );
						flow = Flow.FadeOut3;
					}
				}
				uiManager.SetTopMaskAlpha( alpha );
				// The voice fades with the mask: at alpha 0.6 the volume is 0.4.
				AudioManager.Instance.SetVolume( channel, 1.0f-alpha );
				break;
			case Flow.FadeOut3:
				currentTime += deltaTime;
				alpha = currentTime/fadeTime;
				if( alpha >= 1.0f ){
					alpha = 1.0f;
					currentTime = 0;
					flow = Flow.Exit;
				}
				// The mask alpha runs from 1 down to 0 here, uncovering the screen.
				uiManager.SetTopMaskAlpha( 1.0f-alpha );
				break;
			case Flow.Exit:
				uiManager.DeletePart( UIManager.UI.Result );
				AudioManager.Instance.Close( channel );
				if( uiResult != null ){
					uiResult.ReleaseImages();
				}
				exitFlow = true;
				// Moving to Sleep makes the cleanup in Exit run only once.
				flow = Flow.Sleep;
				break;
			case Flow.Sleep:
				break;
			}
		}

		/// <summary>
		/// Opens the voice on the fixed "pcm 0" track; for an id that is not in the table, channel
		/// is left as it was.
		/// </summary>
		private void PlayResultVoice( int id )
		{
			if( mainGame.voiceSetting.voiceMap.ContainsKey( id ) == true ){

				VoiceSetting.VoiceTable table = mainGame.voiceSetting.voiceMap[id];
				channel = AudioManager.Instance.Open( "voice", table.Filename, "pcm 0", false );
				AudioManager.Instance.Play( channel, false );
			}
		}
	}
}
