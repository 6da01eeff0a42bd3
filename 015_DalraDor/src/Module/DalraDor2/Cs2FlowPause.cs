/*
 * Exec is empty and the single Wait state is never read, so this flow does no work on any frame.
 */
namespace DalraDor.Module.DalraDor2
{
	internal class Cs2FlowPause : Cs2FlowBase
	{
		private enum LocalFlow
		{
			Wait,
		};

		private LocalFlow	localFlow;


		public Cs2FlowPause(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task)
		:base(manager, flow, task)
		{
			localFlow		= LocalFlow.Wait;
		}

		public override void	Exec(float deltaTime)
		{
		}
	}
}
