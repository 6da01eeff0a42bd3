/*
 * A contract for a text object. Font size, text, display state and position are read-only and are
 * changed through the setters. Color and the hold flag can be set directly, and SetParentLayer
 * returns a bool.
 */
using UnityEngine;

namespace DalraDor.Text
{
	public interface IFontText
	{
		int FontSize { get; }
		string Text { get; }
		Color32 Color { get; set; }
		bool IsHold { get; set; }
		bool IsDisplay { get; }
		Vector3 Position { get; }

		void SetActive(bool isActive);
		void SetFontSize(int size);
		void SetText(string text);
		void SetColor(Color32 color);
		void SetOutlineColor(Color32 color);
		void SetBasePosition(Vector3 position);
		void SetOffsetPosition(Vector3 position);
		void SetStatusDisplay(bool flag);
		bool SetParentLayer(CsLayerBase parentLayer);
	}
}
