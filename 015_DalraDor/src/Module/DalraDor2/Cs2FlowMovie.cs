/*
 * Plays a movie file through a VideoPlayer component added to the main camera, running one state
 * per Exec call. Initialize stops sound, builds and starts the player and reads the skip mask.
 * Wait polls input for a permitted skip. Stop and Exit remove the component and ask the flow
 * manager to pop this flow. The player's error and end-of-clip callbacks jump straight to Exit, so
 * those paths never call Stop.
 */
using UnityEngine;
using UnityEngine.Video;
using DalraDor;
using DalraDor.File;
using DalraDor.Config;
using DalraDor.Controller;

namespace DalraDor.Module.DalraDor2
{
	/*----------------------------------------------------------------------------*/
	//	デフォルトムービープレイヤー
	/*----------------------------------------------------------------------------*/
	internal class Cs2FlowMovie : Cs2FlowBase
	{
		/// <summary>
		/// Exec runs exactly one case per call, so a state change set in one call takes effect on
		/// the next call.
		/// </summary>
		private enum LocalFlow
		{
			Initialize,
			Wait,
			Stop,
			Exit,
		};

		private LocalFlow	localFlow;

		private GameObject		gameObject;
		private VideoPlayer		videoPlayer;

		/// <summary>
		/// Skip mask copied from the scene data: bit 0x1 lets the cancel key skip, bit 0x2 lets
		/// decide (keyboard or mouse) skip, and 0 disables skipping; for example 3 allows both
		/// keys.
		/// </summary>
		private int				cancelFlag;


		public Cs2FlowMovie(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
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
				localFlow = LocalFlow.Wait;
				break;

			case LocalFlow.Wait:
				// Input is read only when some skip bit is set; either permitted key moves to
				// Stop, which halts the player before Exit removes it.
				if(cancelFlag != 0)
				{
					bool	bDecide = Cs2InputManager.Instance.IsAction(InputTable.KEY.Decide);
							bDecide |= Cs2InputManager.Instance.IsAction(InputTable.KEY.DecideMouse);
					bool	bCancel = Cs2InputManager.Instance.IsAction(InputTable.KEY.Cancel);
					if((cancelFlag & 0x1) > 0  &&  bCancel)
					{
						localFlow = LocalFlow.Stop;
					}
					if((cancelFlag & 0x2) > 0  &&  bDecide)
					{
						localFlow = LocalFlow.Stop;
						break;
					}
				}
				
				break;

			case LocalFlow.Stop:
				videoPlayer.Stop();
				localFlow = LocalFlow.Exit;
				break;

			case LocalFlow.Exit:
				// The VideoPlayer is destroyed before the flow manager is asked to pop this flow.
				Exit();
				flowManager.PopFlow();
				break;
			}
		}

		private void		Initialize()
		{
			//	サウンド止める
			SoundController.Instance.CommandClearAll();

			var	path = FileManager.Instance.GetPath("MOVIE", cs2Data.playMovieFileName);
			GameObject		g		= Camera.main.gameObject;
			videoPlayer				= g.AddComponent<VideoPlayer>();
			VideoPlayer	player		= videoPlayer;
			// CameraNearPlane draws the video in front of the camera's image, and FitInside scales
			// it to fit without changing its aspect ratio.
			player.renderMode		= VideoRenderMode.CameraNearPlane;
			// The path from the file manager's MOVIE group is turned into a file URL for the
			// player.
			player.url				= "file://" + path;
			player.isLooping		= false;
			// Both handlers set the state to Exit, so an error or the end of the clip finishes the
			// flow on the next Exec.
			player.errorReceived	+= ErrorReceived;
			player.loopPointReached	+= EndReached;
			player.aspectRatio		= VideoAspectRatio.FitInside;

			// Audio track 0 takes its volume from the "movie" entry of the sound config.
			player.SetDirectAudioVolume(0, ConfigData.Instance.Sound.GetVolume("movie"));
			cancelFlag	= cs2Data.playMovieCancelFlag;
			player.Play();
		}

		private void		Exit()
		{
			GameObject	g = Camera.main.gameObject;
			// The component is looked up on the camera again, not taken from the videoPlayer
			// field.
			Object.Destroy(g.GetComponent<VideoPlayer>());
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
