/*
 * Scroll object whose Initialize only sets the stencil number and skips the base initialization.
 * Its parameters, sleep and resume go to FeScriptObjectScroll2 unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	class FeScriptObjectScroll : FeScriptObjectScroll2
	{
		public FeScriptObjectScroll(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.SCROLL;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
			SetStencilNo();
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
