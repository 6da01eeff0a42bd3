/*
 * Script object of type VIEWPORT that adds no fields or initialization work of its own and defers
 * setup, sleep and resume to FeScriptObject.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectViewport : FeScriptObject
	{
		public FeScriptObjectViewport(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = FeScriptObject.ObjectType.VIEWPORT;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}
	}
}
