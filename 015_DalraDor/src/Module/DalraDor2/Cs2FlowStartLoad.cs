/*
 * Runs as a per-frame state machine driven by the flow manager through Exec. Load moves to
 * StartFadeIn, which zeroes the timer. FadeIn then lowers a black mask's alpha over 0.5 seconds.
 * Exit re-enables scene buttons, resets the virtual cursor position and pops this flow.
 */
using DalraDor;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

internal class Cs2FlowStartLoad : Cs2FlowBase
{
	private enum LocalFlow
	{
		Load,
		StartFadeIn,
		FadeIn,
		Exit
	}

	private LocalFlow localFlow;

	private double passTime;

	private global::DalraDor.CsColorPlane topMask;

	private const double fadeTime = 0.5;

	private int dataNo;

	public Cs2FlowStartLoad(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
		: base(manager, flow, task)
	{
		// Because the step starts in Exit, the first Exec runs Exit and pops the flow straight
		// away.
		localFlow = LocalFlow.Exit;
	}

	public override void Exec(float deltaTime)
	{
		switch (localFlow)
		{
		case LocalFlow.Load:
			localFlow = LocalFlow.StartFadeIn;
			break;
		case LocalFlow.StartFadeIn:
			passTime = 0.0;
			localFlow = LocalFlow.FadeIn;
			break;
		case LocalFlow.FadeIn:
		{
			passTime += deltaTime;
			// Mathf.Lerp clamps its factor to 0..1, so alpha runs from 255 down to 0 and stays 0
			// past 0.5 s. At 0.25 s Lerp gives 127.5, which truncates to 127, so alpha is 128.
			int num = 255 - (int)Mathf.Lerp(0f, 255f, (float)(passTime / 0.5));
			topMask.SetStatusColor(new Color32(0, 0, 0, (byte)num));
			if (passTime >= 0.5)
			{
				localFlow = LocalFlow.Exit;
			}
			break;
		}
		case LocalFlow.Exit:
			Exit();
			flowManager.PopFlow();
			break;
		}
	}

	private void Exit()
	{
		SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(enable: true);
		SingletonMonoBehaviour<Cs2InputManager>.Instance.ResetVirtualCursorPosition();
	}
}
