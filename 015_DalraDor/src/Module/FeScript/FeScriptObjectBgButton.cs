/*
 * Full-screen background button that calls script handlers for left and right presses. Initialize
 * replaces the base button setup and does not call it. It registers itself with the button
 * manager, then sizes and places the hit area to cover the whole screen, and enables it.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	class FeScriptObjectBgButton : FeScriptObjectButton
	{
		public FeScriptObjectBgButton(FeScriptObjectManager manager, int id)
		   : base(manager, id)
		{
			Priority = 1000;
			objectType = ObjectType._BGBUTTON_;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
			SetStencilNo();

			// ボタンに登録
			buttonManager.AddButton(objectID, finalObjectName, this.Priority, this);

			// The resolution is halved and negated to get the corner. For example, 1920x1080 gives
			// a position of (-960,-540) and a size of 1920x1080, so the area is centered on the
			// origin.
			var screenSize = SystemData.Instance.ScreenResolution;
			screenSize.x = -(screenSize.x / 2f);
			screenSize.y = -(screenSize.y / 2f);
			buttonManager.SetPosition(objectID, screenSize);
			buttonManager.SetSize(objectID, SystemData.Instance.ScreenResolution);
			buttonManager.ChangePriority(objectID, 0);
			buttonManager.Enable(objectID);
		}

		public void ChangePriority(int priority)
		{
			Priority = priority;
			buttonManager.ChangePriority(objectID, priority);
		}

		public override void ChangeButtonStatus(ButtonStatus status, InputTable.KEY key)
		{
			string handler = null;
			switch (status)
			{
				case ButtonStatus.Push:
					handler = ".PUSH_L";
					break;
				case ButtonStatus.PushR:
					handler = ".PUSH_R";
					break;
			}
			if (handler != null)
			{
				objectManager.scriptPlayer.CallHandler(handler, this, this.objectDim, null, false);
			}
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
