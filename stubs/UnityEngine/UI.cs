// Plain stand-in for the Unity engine API (which cannot run here): UnityEngine.UI (uGUI) components as state, and UnityEvent.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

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

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable { }

	/// <summary>Text entry: the host types by setting text and ends editing by invoking onEndEdit; characterLimit cuts the text.</summary>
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
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
	}
}
