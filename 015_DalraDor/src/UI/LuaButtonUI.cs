/*
 * A Lua object that shows pattern 2 while focused and 0 after, and on touch down shows 3 and fires
 * OnClick at once.
 */
using UnityEngine;

namespace DalraDor.UI
{
	public class LuaButtonUI : LuaObjectUI, IButtonUI
	{
		public LuaButtonUI(UIContainer parentContainer) : base(parentContainer)
		{
		}

		public override void OnFocusEnter()
		{
			base.OnFocusEnter();
			SetPatternIndex(2);
		}

		public override void OnFocusLeave()
		{
			base.OnFocusLeave();
			SetPatternIndex(0);
		}

		public override void OnTouchDown()
		{
			SetPatternIndex(3);
			OnClick();
		}
	}
}
