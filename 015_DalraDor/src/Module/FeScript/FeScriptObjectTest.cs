/*
 * Script object of type TEST that puts one image plane on the root layer. The plane shows the
 * "heart" region of the image registered as "sys_userfont", when that image exists, and is then
 * placed at the fixed position (100, 200).
 */
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectTest : FeScriptObjectCPlane
	{
		private CsImagePlane imgPlane;

		public FeScriptObjectTest(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = FeScriptObject.ObjectType.TEST;
		}

		public override void SetInitializeParam(System.Collections.Generic.List<InitializeHead> head, System.Collections.Generic.List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
			imgPlane = new CsImagePlane();
			csPlane = imgPlane;
			csObject = csPlane;
			csPlane.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			csPlane.UpdateKeyName(finalObjectName);
			if (isAttachParent)
			{
				csPlane.enableCorrectPosition = false;
			}
			if (Viewport != Rect.zero)
			{
				csPlane.SetViewport(Viewport);
			}
			AtxImage image = scriptPlayer.GetImage("sys_userfont");
			if (image != null)
			{
				imgPlane.ReadFile(image, "heart");
			}
			SetPriority();
			ApplyStatus();
			// Runs after ApplyStatus, so the fixed position overrides whatever position the status
			// set.
			csPlane.SetStatusPosition(new Vector3(100f, 200f, 0f));
		}

		public override void Dispose()
		{
			base.Dispose();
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
