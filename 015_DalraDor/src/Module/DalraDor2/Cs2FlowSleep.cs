/*
 * Flow step whose Exec does nothing, so it never advances or pops itself.
 */
using DalraDor;

namespace DalraDor.Module.DalraDor2;

internal class Cs2FlowSleep : Cs2FlowBase
{
	public Cs2FlowSleep(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
		: base(manager, flow, task)
	{
	}

	public override void Exec(float deltaTime)
	{
	}
}
