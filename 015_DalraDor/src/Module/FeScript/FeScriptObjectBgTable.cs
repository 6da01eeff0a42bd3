/*
 * Image object of type BGTABLE whose Initialize returns at once, so none of the base image setup
 * runs. Its parameters, sleep and resume are handled by the base image class.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	class FeScriptObjectBgTable : FeScriptObjectImage
	{
		public FeScriptObjectBgTable(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.BGTABLE;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
			return;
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
