// Plain stand-in for the Unity engine API (which cannot run here): the Input System's keyboard, mouse and gamepad, driven by a host or test.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public enum Key
	{
		None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
		LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
		NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
		Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected,
		AltGr = RightAlt, LeftWindows = LeftMeta, RightWindows = RightMeta, LeftApple = LeftMeta, RightApple = RightMeta, LeftCommand = LeftMeta, RightCommand = RightMeta
	}

	public abstract class InputControl<TValue> where TValue : struct
	{
		public abstract TValue ReadValue();
	}

	public abstract class InputDevice
	{
		internal InputDevice() { PlayerLoop.BeforeFrame += Update; }
		/// <summary>Takes what the host did since the last frame as this frame's state.</summary>
		internal abstract void Update();
	}

	/// <summary>The host presses and releases keys (Press / Release on a key's control, or on the keyboard); the next frame sees them.</summary>
	public class Keyboard : InputDevice
	{
		readonly KeyControl[] m_keys;
		public static Keyboard current { get; private set; } = new Keyboard();
		Keyboard()
		{
			m_keys = new KeyControl[(int)Key.IMESelected + 1];
			for (int i = 0; i < m_keys.Length; i++) m_keys[i] = new KeyControl((Key)i);
			anyKey = new ButtonControl();
		}
		public KeyControl this[Key key] => m_keys[(int)key];
		public ButtonControl anyKey { get; }
		public void Press(Key key) => this[key].Press();
		public void Release(Key key) => this[key].Release();
		internal override void Update()
		{
			bool any = false, anyDown = false, anyUp = false;
			foreach (var k in m_keys) { k.Update(); any |= k.isPressed; anyDown |= k.wasPressedThisFrame; anyUp |= k.wasReleasedThisFrame; }
			anyKey.Set(any, anyDown, anyUp);
		}
	}

	/// <summary>The host moves the pointer (Move), scrolls (Scroll) and presses buttons; the next frame sees them.</summary>
	public class Mouse : InputDevice
	{
		public static Mouse current { get; private set; } = new Mouse();
		Vector2 m_target, m_last, m_scroll;
		public Vector2Control position { get; } = new Vector2Control();
		public DeltaControl delta { get; } = new DeltaControl();
		public DeltaControl scroll { get; protected set; } = new DeltaControl();
		public ButtonControl leftButton { get; } = new ButtonControl();
		public ButtonControl rightButton { get; } = new ButtonControl();
		public ButtonControl middleButton { get; } = new ButtonControl();
		public ButtonControl forwardButton { get; } = new ButtonControl();
		public ButtonControl backButton { get; } = new ButtonControl();

		public void Move(Vector2 screenPosition) => m_target = screenPosition;
		public void Scroll(Vector2 amount) => m_scroll += amount;
		internal override void Update()
		{
			position.value = m_target;
			delta.value = m_target - m_last;
			m_last = m_target;
			scroll.value = m_scroll;
			m_scroll = Vector2.zero;
			leftButton.Update(); rightButton.Update(); middleButton.Update(); forwardButton.Update(); backButton.Update();
		}
	}

	public enum GamepadButton
	{
		DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West, LeftStick, RightStick, LeftShoulder, RightShoulder, Start, Select,
		LeftTrigger = 32, RightTrigger
	}

	/// <summary>The host presses buttons (this[button].Press()); the next frame sees them. The sticks stay at rest.</summary>
	public class Gamepad : InputDevice
	{
		readonly ButtonControl[] m_buttons = new ButtonControl[(int)GamepadButton.RightTrigger + 1];
		public static Gamepad current { get; private set; } = new Gamepad();
		Gamepad() { for (int i = 0; i < m_buttons.Length; i++) m_buttons[i] = new ButtonControl(); }
		public ButtonControl this[GamepadButton button] => m_buttons[(int)button];
		public Vector2Control leftStick { get; } = new Vector2Control();
		public Vector2Control rightStick { get; } = new Vector2Control();
		internal override void Update()
		{
			foreach (var b in m_buttons) b.Update();
		}
	}
}

namespace UnityEngine.InputSystem.Controls
{
	public class ButtonControl : InputControl<float>
	{
		bool m_down, m_pressedEvent, m_releasedEvent;
		public bool isPressed { get; private set; }
		public bool wasPressedThisFrame { get; private set; }
		public bool wasReleasedThisFrame { get; private set; }
		public override float ReadValue() => isPressed ? 1f : 0f;

		/// <summary>Host input: press the button (seen from the next frame).</summary>
		public void Press() { if (!m_down) { m_down = true; m_pressedEvent = true; } }
		/// <summary>Host input: release the button (seen from the next frame).</summary>
		public void Release() { if (m_down) { m_down = false; m_releasedEvent = true; } }

		internal void Update() { Set(m_down, m_pressedEvent, m_releasedEvent); m_pressedEvent = m_releasedEvent = false; }
		internal void Set(bool pressed, bool down, bool up) { isPressed = pressed; wasPressedThisFrame = down; wasReleasedThisFrame = up; }
	}

	public class KeyControl : ButtonControl
	{
		internal KeyControl(Key key) { keyCode = key; }
		public Key keyCode { get; }
	}

	public class Vector2Control : InputControl<Vector2>
	{
		internal Vector2 value;
		public override Vector2 ReadValue() => value;
	}

	public class DeltaControl : Vector2Control { }
}
