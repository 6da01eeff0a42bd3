/*
 * Enums for input: button state bits, input layers, input sources, mouse and gamepad buttons,
 * gamepad device numbers, drag sources, swipe gestures and logical buttons.
 */
namespace DalraDor.Input
{
	public enum InputButtonState
	{
		None = 0,
		Down = 1,
		Up = 2,
		Press = 3,

		/// <summary>
		/// These aliases reuse the same numbers. Now equals Down (bit 1), Old equals Up (bit 2),
		/// and Mask equals Press (3), which covers both bits.
		/// </summary>
		Now = 1,
		Old = 2,
		Mask = 3,
	}

	public enum InputLayerType
	{
		System,
		UserInterface,
		FrontLayer,
		BackLayer,
	}

	public enum InputType
	{
		Assign,
		Touch,
		TouchMove,
		MouseMove,
		/// <summary>
		/// From here the values jump to 16, so GamepadButton is 17 and Keyboard is 18.
		/// </summary>
		MouseButton = 16,
		GamepadButton,
		Keyboard,
	}

	public enum InputMouseButton
	{
		Left,
		Right,
		Middle,
		Forward,
		Back,
	}

	public enum InputGamepadButton
	{
		Up = 0,
		Down,
		Left,
		Right,
		North,
		East,
		South,
		West,
		LeftStick,
		RightStick,
		LeftShoulder,
		RightShoulder,
		Start,
		Select,

		/// <summary>
		/// The triggers start at 32, so LeftTrigger is 32 and RightTrigger is 33, clear of the 0–13
		/// buttons above.
		/// </summary>
		LeftTrigger = 32,
		RightTrigger,

		/// <summary>
		/// The face-button aliases map onto North–West. Y and Triangle are North (4), B and Circle
		/// East (5), A and Cross South (6), X and Square West (7).
		/// </summary>
		Y = 4,
		B = 5,
		A = 6,
		X = 7,

		Triangle = 4,
		Circle = 5,
		Cross = 6,
		Square = 7,
	}

	/// <summary>
	/// ゲームパッドのデバイス番号。
	/// </summary>
	public enum InputGamepads
	{
		Unknown = -1,
		Current = 0,
		Gamepad1 = 1,
		Gamepad2 = 2,
		Gamepad3 = 3,
		Gamepad4 = 4,
		Gamepad5 = 5,
		Gamepad6 = 6,
		Gamepad7 = 7,
		Gamepad8 = 8,
	}

	public enum DragButtonID
	{
		Touch,
		RightButton,
	}

	public enum InputGesture
	{
		MoveUp,
		MoveDown,
		MoveLeft,
		MoveRight,
	}

	public enum ButtonID
	{
		Decide = 0,
		Cancel,
		ArrowUp,
		ArrowDown,
		ArrowLeft,
		ArrowRight,
	}
}
