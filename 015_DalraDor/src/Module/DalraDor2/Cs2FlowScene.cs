/*
 * Main playback flow: on each Exec it handles a pending effect capture, routes input either to
 * advancing text or to other actions, plays the novel command for this frame, and updates sound.
 * On the first call it also deletes the interruption save.
 */
using DalraDor.Controller;

namespace DalraDor.Module.DalraDor2
{
	internal class Cs2FlowScene : Cs2FlowBase
	{
		//	スクリプトコマンド
		private NovelCommand	novelCommand;

		private bool			firstBoot = true;


		public Cs2FlowScene(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
		:base(manager, flow, task)
		{
			novelCommand	= cs2Player.novelCommand;
		}

		public override void	Exec(float deltaTime)
		{
			if(firstBoot)
			{
				cs2Player.DeleteInterruptionSave();
				// Clearing the flag makes the interruption save deletion happen once per flow
				// instance.
				firstBoot = false;
			}

			if(cs2Player.NextFrameCapture)
			{
				cs2Player.RenderEffectCapture(false, 45000);
				cs2Player.NextFrameCapture = false;
			}

			if(cs2Player.InputIsNext())
			{
				cs2Player.PressNext();
			}
			else
			{
				cs2Player.InputAction();
			}

			if(cs2Player.reserveEffectCapture)
			{
				cs2Player.RenderEffectCapture(false, 45000);
				cs2Player.reserveEffectCapture = false;
			}

			// Input is handled before the command plays, so a press affects this same frame.
			novelCommand.Play(deltaTime);

			CheckSound(deltaTime);
		}
		/*------------------------------------------------------------------------*/
		//	サウンド
		/*------------------------------------------------------------------------*/
		private void		CheckSound(float deltaTime)
		{
			SoundController.Instance.Update(deltaTime);
			SoundController.Instance.CheckAutoClose();
		}
	}
}
