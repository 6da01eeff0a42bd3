/*
 * An EFKPLANE-type plane that keeps the CPlane parameter parsing but has an empty Initialize, so
 * csPlane stays null and Dispose, Sleep and Resume skip their plane steps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectEfkPlane : FeScriptObjectCPlane
	{
		public FeScriptObjectEfkPlane(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.EFKPLANE;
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
