/*
 * A DRAW-type script object that only sets its type and passes parameters, Sleep and Resume on to
 * the base; its Initialize does nothing, so it builds no render object.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectDraw : FeScriptObject
	{
		public FeScriptObjectDraw(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.DRAW;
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
