/*
 * A NUMIMG-type image object that keeps the image parameter parsing but whose Initialize only
 * calls SetStencilNo, so it creates no mesh container and loads no image at start.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectNumImg : FeScriptObjectImage
	{
		public FeScriptObjectNumImg(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.NUMIMG;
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
