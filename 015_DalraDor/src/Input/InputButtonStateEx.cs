/*
 * Extension predicates over InputButtonState. Now and Old each test a single flag bit, so they
 * also hold for combined states containing Down or Up, while Down, Up, Press and None require
 * exact equality with one value.
 */
namespace DalraDor.Input
{
	public static class InputButtonStateEx
	{
		/// <summary>ボタンが押されているか</summary>
		public static bool Now(this InputButtonState ButtonState)
		{
			return (ButtonState & InputButtonState.Down) != 0;
		}

		/// <summary>ボタンが押されていたか</summary>
		public static bool Old(this InputButtonState ButtonState)
		{
			return (ButtonState & InputButtonState.Up) != 0;
		}

		/// <summary>ボタンを押した瞬間</summary>
		public static bool Down( this InputButtonState ButtonState )
		{
			// A state holding Down together with other bits fails here but still passes Now.
			return ButtonState == InputButtonState.Down;
			
		}
		/// <summary>ボタンを離した瞬間</summary>
		public static bool Up( this InputButtonState ButtonState )
		{
			return ButtonState == InputButtonState.Up;
		}

		/// <summary>ボタンを押して一定時間たったか</summary>
		public static bool Press( this InputButtonState ButtonState )
		{
			return ButtonState == InputButtonState.Press;
		}

		/// <summary>ボタンが押されていない</summary>
		public static bool None( this InputButtonState ButtonState )
		{
			return ButtonState == InputButtonState.None;
		}
	}
}
