/*
 * Models each input as a two-bit pressed state for this frame and the last, plus a long-press
 * timer. Each subclass reads one device, and an assignment reads a set of them. Read reports
 * whether the device is down, and Update turns that flag into the new state. Layers share a taken
 * set: a key or pad button recorded with Take reads as released on later layers. Mouse buttons and
 * touch depend only on the pointer flag.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace DalraDor.Input
{
	/// <summary>
	/// 入力一つの状態。ButtonState は今のフレーム(Now)と前のフレーム(Old)に押されていたかのビット。
	/// LayerInputManager.Update が毎フレーム更新する。
	/// </summary>
	public abstract class InputStatus
	{
		public InputButtonState ButtonState { get; protected set; }

		/// <summary>長押しのしきい値を越えて押されている時間(秒)。越えるまでは 0</summary>
		public float LongPressTime { get; protected set; }
		/// <summary>
		/// Seconds held since the press began, including the part below the threshold that
		/// LongPressTime leaves out.
		/// </summary>
		float pressTime;

		public virtual bool IsButton => true;
		public virtual bool IsStick => false;

		public bool Now() => ButtonState.Now();
		public bool Old() => ButtonState.Old();
		public bool Down() => ButtonState.Down();
		public bool Up() => ButtonState.Up();
		public bool Press() => ButtonState.Press();

		/// <summary>状態を捨てて、押されていない状態に戻す</summary>
		public virtual void Invalid()
		{
			ButtonState = InputButtonState.None;
			pressTime = LongPressTime = 0;
		}

		/// <summary>入力の種類と番号から一意なキーを作る (番号は下位16ビット)</summary>
		public static int GetUniqueKey(InputType type, int code)
		{
			// The type fills the upper bits and the code is masked to 16 bits: type 2 with code
			// 0x12345 gives 0x20000 | 0x2345 = 0x22345.
			return ((int)type << 16) | (code & 0xFFFF);
		}

		/// <summary>ゲームパッドのボタンの一意なキー。パッドは 8 ビット目から (Unknown が 0)</summary>
		public static int GetGamepadKey(InputGamepadButton button, InputGamepads gamepad)
		{
			// The pad value plus one goes in bits 8 and up: pad value 0 with button value 3 gives
			// code 0x103.
			return GetUniqueKey(InputType.GamepadButton, (((int)gamepad + 1) << 8) | (int)button);
		}

		/// <summary>デバイスが押されているか。pointer はこのレイヤーがマウスを持つか、taken は上のレイヤーが取った入力</summary>
		internal abstract bool Read(bool pointer, ICollection<int> taken, float stickThreshold);

		/// <summary>この入力を取ったことを記録し、下のレイヤーに渡さない</summary>
		internal virtual void Take(ICollection<int> taken)
		{
		}

		internal void Update(bool now, float deltaTime, float longTimeThreshold)
		{
			// Old is taken from the previous Now before ButtonState is replaced, so calling Update
			// twice in one frame shifts the state twice.
			bool old = Now();
			ButtonState = (now ? InputButtonState.Now : InputButtonState.None) | (old ? InputButtonState.Old : InputButtonState.None);
			// The hold time grows only while the input is pressed in both frames. With a 0.5
			// threshold and 0.1 s frames, LongPressTime stays 0 through the sixth pressed frame
			// and is about 0.1 on the seventh.
			pressTime = now && old ? pressTime + deltaTime : 0;
			LongPressTime = Mathf.Max(0, pressTime - longTimeThreshold);
		}
	}

	/// <summary>タッチ (マウスの左ボタン) の押下</summary>
	public class InputStatusPress : InputStatus
	{
		internal override bool Read(bool pointer, ICollection<int> taken, float stickThreshold)
		{
			// Reads the left button only when this layer owns the pointer. The taken set is not
			// checked.
			return pointer && Mouse.current.leftButton.isPressed;
		}
	}

	/// <summary>キーボードのキー</summary>
	public class InputStatusKey : InputStatus
	{
		public Key Key { get; private set; }

		public InputStatusKey(Key key)
		{
			Key = key;
		}

		int ID => GetUniqueKey(InputType.Keyboard, (int)Key);

		internal override bool Read(bool pointer, ICollection<int> taken, float stickThreshold)
		{
			// Key.None never reads as pressed, and a key taken by an upper layer reads as
			// released.
			return Key != Key.None && !taken.Contains(ID) && Keyboard.current[Key].isPressed;
		}

		internal override void Take(ICollection<int> taken)
		{
			taken.Add(ID);
		}
	}

	/// <summary>マウスのボタン。マウスを持つレイヤーだけが読む</summary>
	public class InputStatusMouseButton : InputStatus
	{
		public InputMouseButton Button { get; private set; }

		public InputStatusMouseButton(InputMouseButton button)
		{
			Button = button;
		}

		internal override bool Read(bool pointer, ICollection<int> taken, float stickThreshold)
		{
			var mouse = Mouse.current;
			ButtonControl control;
			switch (Button)
			{
				case InputMouseButton.Right: control = mouse.rightButton; break;
				case InputMouseButton.Middle: control = mouse.middleButton; break;
				case InputMouseButton.Forward: control = mouse.forwardButton; break;
				case InputMouseButton.Back: control = mouse.backButton; break;
				// Any value other than the four listed reads the left button.
				default: control = mouse.leftButton; break;
			}
			return pointer && control.isPressed;
		}
	}

	/// <summary>ゲームパッドのボタン。スティックは傾き(X, Y)がしきい値を越えると押下</summary>
	public class InputStatusGamepadButton : InputStatus
	{
		public InputGamepadButton Button { get; private set; }
		public float X { get; private set; }
		public float Y { get; private set; }

		public override bool IsStick => Button == InputGamepadButton.LeftStick || Button == InputGamepadButton.RightStick;
		public override bool IsButton => !IsStick;

		public InputStatusGamepadButton(InputGamepadButton button)
		{
			Button = button;
		}

		/// <summary>
		/// Built with InputGamepads.Unknown every time, so each button has a single taken key
		/// whichever pad is current.
		/// </summary>
		int ID => GetGamepadKey(Button, InputGamepads.Unknown);

		public override void Invalid()
		{
			base.Invalid();
			X = Y = 0;
		}

		internal override bool Read(bool pointer, ICollection<int> taken, float stickThreshold)
		{
			var pad = Gamepad.current;
			if (taken.Contains(ID))
			{
				// A taken stick also reports zero tilt, so this status shows no movement.
				X = Y = 0;
				return false;
			}
			if (!IsStick)
			{
				return pad[(GamepadButton)Button].isPressed;
			}
			var tilt = (Button == InputGamepadButton.LeftStick ? pad.leftStick : pad.rightStick).ReadValue();
			X = tilt.x;
			Y = tilt.y;
			// Pressed is judged on the tilt length: (0.3, 0.4) has length 0.5 and counts as
			// pressed with a threshold of 0.5.
			return tilt.magnitude >= stickThreshold;
		}

		internal override void Take(ICollection<int> taken)
		{
			taken.Add(ID);
		}
	}

	/// <summary>割り当て。登録したキー・マウスボタン・パッドボタンのどれかが押されていれば押下</summary>
	public class InputStatusAssign : InputStatus
	{
		readonly List<InputStatus> buttons = new List<InputStatus>();

		/// <summary>Key / InputMouseButton / InputGamepadButton を追加する</summary>
		public void Add(object button)
		{
			switch (button)
			{
				case Key key: buttons.Add(new InputStatusKey(key)); break;
				case InputMouseButton mouse: buttons.Add(new InputStatusMouseButton(mouse)); break;
				case InputGamepadButton pad: buttons.Add(new InputStatusGamepadButton(pad)); break;
			}
		}

		internal override bool Read(bool pointer, ICollection<int> taken, float stickThreshold)
		{
			bool now = false;
			foreach (var button in buttons)
			{
				// |= rather than || reads every member, so each stick member's X and Y update even
				// after an earlier member reads pressed.
				now |= button.Read(pointer, taken, stickThreshold);
			}
			return now;
		}

		internal override void Take(ICollection<int> taken)
		{
			foreach (var button in buttons)
			{
				// Every keyed member is recorded, pressed or not. Mouse members add nothing, since
				// they do not override Take.
				button.Take(taken);
			}
		}
	}

	/// <summary>ポインタの位置 (ゲーム解像度の座標)</summary>
	public abstract class InputStatusMove
	{
		public Vector2 NowPosition { get; internal set; }
	}

	/// <summary>マウスが乗っている間の位置</summary>
	public class InputStatusMouseMove : InputStatusMove
	{
	}

	/// <summary>タッチ (左ボタン) している間の位置</summary>
	public class InputStatusTouchMove : InputStatusMove
	{
	}
}
