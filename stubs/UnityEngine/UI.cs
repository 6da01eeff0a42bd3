// Plain stand-in for the Unity engine API (which cannot run here): UnityEngine.UI (uGUI) components as state, and UnityEvent.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> m_calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => m_calls.Add(call);
		public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
		public void Invoke(T0 arg0) { foreach (var c in m_calls.ToArray()) c(arg0); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	/// <summary>
	/// The pointer part of Unity's EventSystem on a screen-space overlay canvas, done by each active control itself:
	/// the pointer is on the control when it lies in its RectTransform (positions in screen pixels); a left press and
	/// release both on an interactable control is a click; a press selects it, a press elsewhere deselects it.
	/// </summary>
	public class Selectable : MonoBehaviour
	{
		bool m_pressed;
		public bool interactable { get; set; } = true;

		void Update()
		{
			var button = InputSystem.Mouse.current.leftButton;
			if (button.wasPressedThisFrame || button.wasReleasedThisFrame)
			{
				var p = InputSystem.Mouse.current.position.ReadValue();
				bool over = interactable && transform is RectTransform rt && rt.rect.Contains(rt.InverseTransformPoint(new Vector3(p.x, p.y, rt.position.z)));
				if (button.wasPressedThisFrame) { m_pressed = over; Select(over); }
				else if (m_pressed) { m_pressed = false; if (over) Click(); }
			}
			Typed();
		}
		internal virtual void Select(bool on) { }
		internal virtual void Click() { }
		internal virtual void Typed() { }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		internal override void Click() => onClick.Invoke();
	}

	/// <summary>
	/// Text entry: a click on it focuses it; while focused, keys type (A-Z, Shift for capitals, digits, Space), Backspace
	/// deletes, and Enter or a click elsewhere ends editing (onEndEdit). characterLimit cuts the text.
	/// </summary>
	public class InputField : Selectable
	{
		public class EndEditEvent : UnityEvent<string> { }
		string m_text = "";
		public int characterLimit { get; set; }
		public bool isFocused { get; set; }
		public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
		public string text
		{
			get => m_text;
			set { m_text = value ?? ""; if (characterLimit > 0 && m_text.Length > characterLimit) m_text = m_text.Substring(0, characterLimit); }
		}

		internal override void Select(bool on)
		{
			if (isFocused && !on) EndEdit();
			isFocused = on;
		}

		internal override void Typed()
		{
			if (!isFocused) return;
			var keys = InputSystem.Keyboard.current;
			bool shift = keys[InputSystem.Key.LeftShift].isPressed || keys[InputSystem.Key.RightShift].isPressed;
			for (var k = InputSystem.Key.A; k <= InputSystem.Key.Z; k++) if (keys[k].wasPressedThisFrame) text += (char)((shift ? 'A' : 'a') + (k - InputSystem.Key.A));
			for (var k = InputSystem.Key.Digit1; k <= InputSystem.Key.Digit0; k++) if (keys[k].wasPressedThisFrame) text += "1234567890"[k - InputSystem.Key.Digit1];
			if (keys[InputSystem.Key.Space].wasPressedThisFrame) text += " ";
			if (keys[InputSystem.Key.Backspace].wasPressedThisFrame && m_text.Length > 0) text = m_text.Substring(0, m_text.Length - 1);
			if (keys[InputSystem.Key.Enter].wasPressedThisFrame) EndEdit();
		}

		void EndEdit()
		{
			isFocused = false;
			onEndEdit.Invoke(text);
		}
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
	}
}
