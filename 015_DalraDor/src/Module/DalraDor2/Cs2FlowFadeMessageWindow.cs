/*
 * Fades the message window in or out over cs2Data.timeFadeWindow seconds, then pops itself. The
 * constructor picks the step: if the window is already in the target state it goes straight to
 * Exit, and a fade-in first shows the window at alpha 0. Jump play mode pops at once, and skip
 * status finishes the fade in one frame.
 */
using UnityEngine;
using DalraDor.Script;

namespace DalraDor.Module.DalraDor2
{
    internal class Cs2FlowFadeMessageWindow : Cs2FlowBase
    {
		private LocalFlow localFlow;
		private bool targetShow;
		private float passTime;

		public Cs2FlowFadeMessageWindow(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, bool show)
			: base(manager, flow, task)
		{
			this.targetShow = show;
			this.passTime = 0;
			if (this.targetShow) {
				if(cs2Data.messageWindow.isDisplay) {
					this.localFlow = LocalFlow.Exit;
				} else {
					this.cs2Data.messageWindow.Show(true);
					this.cs2Data.messageWindow.SetAlpha(0);
					this.localFlow = LocalFlow.FadeOn;
				}
			} else {
				if(!cs2Data.messageWindow.isDisplay) {
					this.localFlow = LocalFlow.Exit;
				} else {
					this.localFlow = LocalFlow.FadeOff;
				}
			}
		}

        public override void Exec(float deltaTime)
        {
			// Jump mode leaves the fade where it is, with the alpha as last set.
			if (this.cs2Data.novelCommand.IsPlayModeJump) {
				this.flowManager.PopFlow();
				return;
			}
            
			this.passTime += deltaTime;
			// Clamping keeps the Lerp factor at most 1; with timeFadeWindow 0.5 and passTime 0.25,
			// proc is 0.5 and alpha is 127.
			if (this.passTime > this.cs2Data.timeFadeWindow) {
				this.passTime = this.cs2Data.timeFadeWindow;
			}
			bool isSkip = cs2Player.GetSkipStatus();
			switch (this.localFlow) {
			case LocalFlow.FadeOn:
				{
					float proc = Mathf.Lerp(0, 1, this.passTime / this.cs2Data.timeFadeWindow);
					if ((this.passTime >= this.cs2Data.timeFadeWindow ) | isSkip) {
						this.cs2Data.messageWindow.SetAlpha(255);
						this.localFlow = LocalFlow.Exit;
					} else {
						this.cs2Data.messageWindow.SetAlpha((int)(proc*255));
					}
				}
				break;
			case LocalFlow.FadeOff:
				{
					float proc = 1-Mathf.Lerp(0, 1, this.passTime / this.cs2Data.timeFadeWindow);
					if ((this.passTime >= this.cs2Data.timeFadeWindow ) | isSkip) {
						// Alpha goes back to 255 before hiding, so the window is left fully opaque
						// for its next Show.
						this.cs2Data.messageWindow.SetAlpha(255);
						this.cs2Data.messageWindow.Show(false);
						this.localFlow = LocalFlow.Exit;
					} else {
						this.cs2Data.messageWindow.SetAlpha((int)(proc*255));
					}
				}
				break;
			case LocalFlow.Exit:
				{
					this.flowManager.PopFlow();
				}
				break;
			}
        }

		private enum LocalFlow
        {
			InitializeOff,
			FadeOff,
			InitializeOn,
			FadeOn,
			Exit,
        }
    }
}
