/*
 * Plays a movie on a CsVideoPlane in the default 2D layer set, scaled to fit the screen, fading
 * alpha and volume together. Exec runs one state per call. It loads and places the plane, waits
 * until it is prepared to compute a uniform scale, invalidates other planes and forces a GC, then
 * starts playback and fades in over 0.5 s. Next it waits for the end of playback or a permitted
 * skip. A skip first fades out over 1 s. An error or the end of playback goes straight to Stop.
 * Exit disposes the plane and pops the flow.
 */
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Video;
using DalraDor.File;
using DalraDor.Config;
using DalraDor.Controller;

namespace DalraDor.Module.DalraDor2
{
	/*----------------------------------------------------------------------------*/
	//	独自ムービープレイヤー
	/*----------------------------------------------------------------------------*/
	internal class Cs2FlowMovieWithFade : Cs2FlowBase
	{
		private enum LocalFlow
		{
			Initialize,
			WaitPrepared,
			Play,
			Play2,
			FadeIn,
			Wait,
			FadeOut1,
			FadeOut2,
			Stop,
			Exit,
		};

		private LocalFlow		localFlow;

		private CsVideoPlane	videoPlane;
		/// <summary>
		/// Skip mask from the scene data: 0x1 allows the cancel key, 0x2 allows decide (keyboard or
		/// mouse), 0 disables skipping.
		/// </summary>
		private int				cancelFlag;

		private Color			fadeColor;
		private float			fadePass;
		/// <summary>
		/// Fade lengths in seconds; fadePass accumulates deltaTime until it reaches the current
		/// one.
		/// </summary>
		private float			fadeInTime	= 0.5f;
		private float			fadeOutTime	= 1.0f;
		/// <summary>
		/// Countdown in Wait-state Exec calls; the global base image is destroyed on the call where
		/// it reaches zero, so 60 calls after the fade-in ends.
		/// </summary>
		private int				baseclear	= 60;

		private GarbageCollector.Mode	gcMode;


		public Cs2FlowMovieWithFade(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
		:base(manager, flow, task)
		{
			localFlow		= LocalFlow.Initialize;
		}

		public override void	Exec(float deltaTime)
		{
			switch(localFlow)
			{
			case LocalFlow.Initialize:
				Initialize();
				localFlow = LocalFlow.WaitPrepared;
				break;

			case LocalFlow.WaitPrepared:
				// An error while preparing skips scaling and playback and goes to Stop, then Exit.
				if(videoPlane.IsError())
				{
					localFlow = LocalFlow.Stop;
					break;
				}
				if(videoPlane.IsPrepared())
				{
					Vector3	sz;
					Vector2	videoSize = videoPlane.GetVideoSize();
					// Both axes use the smaller screen-to-video ratio so the whole frame fits.
					// Example: a 1920x1080 screen and a 1280x960 video give 1.5 and 1.125, and
					// both become 1.125, so the video shows at 1440x1080.
					sz.x	= SystemData.Instance.ScreenResolution.x / videoSize.x;
					sz.y	= SystemData.Instance.ScreenResolution.y / videoSize.y;
					sz.z	= 1.0f;
					if(sz.x < sz.y)
					{
						sz.y	= sz.x;
					}
					else
					{
						sz.x	= sz.y;
					}
					videoPlane.SetStatusScale(sz);

					localFlow = LocalFlow.Play;
				}
				break;

			case LocalFlow.Play:
				// Alpha is set to 0 here, one call before playback starts, so the plane is
				// invisible when the first frame arrives.
				PlaneController.Instance.InvalidateAll();
				System.GC.Collect();
				fadeColor	= new Color(1.0f, 1.0f, 1.0f, 0.0f);
				videoPlane.SetStatusColor(fadeColor);
				localFlow = LocalFlow.Play2;
				break;

			case LocalFlow.Play2:
				videoPlane.PlayVideo(1);
				// fadePass is reset here so the fade-in counts from the call that started
				// playback.
				fadePass	= 0.0f;
				localFlow = LocalFlow.FadeIn;
				break;

			case LocalFlow.FadeIn:
				fadePass += deltaTime;
				if(fadePass >= fadeInTime)
				{
					fadePass = fadeInTime;
					fadeColor.a		= 1.0f;
					localFlow	= LocalFlow.Wait;
				}
				else
				{
					// Linear ramp, and volume follows alpha; with fadeInTime 0.5 and fadePass 0.3,
					// alpha and volume are 0.6.
					fadeColor.a	= fadePass / fadeInTime;
				}
				videoPlane.SetStatusColor(fadeColor);
				videoPlane.SetVolume(fadeColor.a);
				
				break;

			//	スキップ
			case LocalFlow.Wait:
				if(baseclear > 0)
				{
					baseclear--;
					if(baseclear == 0)
					{
						GlobalData.Instance.baseImage.Destroy();
					}
				}
				if(cancelFlag != 0)
				{
					bool	bDecide = Cs2InputManager.Instance.IsAction(InputTable.KEY.Decide);
							bDecide |= Cs2InputManager.Instance.IsAction(InputTable.KEY.DecideMouse);
					bool	bCancel = Cs2InputManager.Instance.IsAction(InputTable.KEY.Cancel);
					// Cancel and decide lead to the same fade-out. The end-of-playback check below
					// runs in the same call and overrides it, going to Stop without a fade.
					if((cancelFlag & 0x1) > 0  &&  bCancel)
					{
						localFlow = LocalFlow.FadeOut1;
					}
					if((cancelFlag & 0x2) > 0  &&  bDecide)
					{
						localFlow = LocalFlow.FadeOut1;
					}
				}


				if(videoPlane.IsPlayAll())
				{
					localFlow = LocalFlow.Stop;
					break;
				}
				break;

			case LocalFlow.FadeOut1:
				// The fade-out always starts from opaque white, whatever alpha the plane had.
				fadeColor	= Color.white;
				fadePass	= 0.0f;
				localFlow	= LocalFlow.FadeOut2;
				break;

			case LocalFlow.FadeOut2:
				fadePass += deltaTime;
				if(fadePass >= fadeOutTime)
				{
					fadePass		= fadeOutTime;
				}
				// fadePass is clamped first, so the last step writes exactly 0 to alpha and
				// volume; for example fadePass 0.25 of 1.0 gives 0.75.
				fadeColor.a		= 1.0f - (fadePass / fadeOutTime);
				videoPlane.SetStatusColor(fadeColor);
				videoPlane.SetVolume(fadeColor.a);

				if(fadePass >= fadeOutTime)
				{
					fadeColor.a		= 0.0f;
					localFlow	= LocalFlow.Stop;
					break;
				}
				break;

			case LocalFlow.Stop:
				videoPlane.StopVideo();
				localFlow = LocalFlow.Exit;
				break;

			case LocalFlow.Exit:
				Exit();
				flowManager.PopFlow();
				break;
			}
		}

		private void		Initialize()
		{
			//	サウンド止める
			SoundController.Instance.CommandClearAll();

			videoPlane = new CsVideoPlane();
			videoPlane.UpdateKeyName("MoviePlayer");
			// If the read fails, the plane is not parented or shown and cancelFlag stays 0, so
			// skipping is disabled.
			if(!videoPlane.ReadVideo(cs2Data.playMovieFileName))
			{
				return;
			}
			
			//	動画プレーン
			videoPlane.AttachMixer("movie");
			var	parent		= KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
			videoPlane.SetParentLayer(parent);
			Vector3	v		= new Vector3(0.0f, 0.0f, 5.0f);
			videoPlane.SetStatusAnchor(v);
			// The plane is placed at the centre of the screen resolution, with z 5 for both anchor
			// and position.
			v = new Vector3(SystemData.Instance.ScreenResolution.x / 2.0f, SystemData.Instance.ScreenResolution.y / 2.0f, 5.0f);
			videoPlane.SetStatusPosition(v);
			videoPlane.SetStatusDisplay(true);

			cancelFlag	= cs2Data.playMovieCancelFlag;
		}

		private void		Exit()
		{
			if(videoPlane != null)
			{
				// The field is cleared after Dispose, so a second Exit call does nothing.
				videoPlane.Dispose();
				videoPlane = null;
			}
		}
		/*========================================================================*/
		private void		ErrorReceived(VideoPlayer vp, string message)
		{
			localFlow = LocalFlow.Exit;
		}

		private void		EndReached(VideoPlayer vp)
		{
			localFlow = LocalFlow.Exit;
		}
	}
}
