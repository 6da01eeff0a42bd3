/*
 * Stores the given lines, with null turned into an empty array, and shows them joined by newlines
 * in a Text on this object or a child, if one exists.
 */
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// デバッグメッセージを表示する画面 (同じオブジェクトの Text に行ごとに出す)
	/// </summary>
	public class DebugMessageView : MonoBehaviour
	{
		public string[] Messages { get; private set; } = new string[0];

		public void SetMessage(string[] messages)
		{
			Messages = messages ?? new string[0];
			var text = GetComponentInChildren<UnityEngine.UI.Text>();
			if (text != null)
			{
				text.text = string.Join("\n", Messages);
			}
		}
	}
}
