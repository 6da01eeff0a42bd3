using UnityEngine;

namespace DalraDor.Text
{
	/// <summary>
	/// An emoji in a line of text: the picture registered in EmojiManager for the text, on an image
	/// plane of layer type Text so it hangs under a NovelLayer like a character. EmojiManager pools
	/// it; a released one has its picture parked under the manager's reuse object. Positions are in
	/// layout space (y down): the shown position is the base position plus the offset.
	/// </summary>
	public class FontTextEmoji : CsImagePlane, IFontText
	{
		private Vector3 basePosition;
		private Vector3 offsetPosition;

		public FontTextEmoji()
		{
			LayerType = LayerType.Text;
		}

		public int FontSize { get; private set; }
		public string Text { get; private set; }
		public Color32 Color { get => Status.Color; set => SetStatusColor(value); }
		public bool IsHold { get; set; }
		public Vector3 Position => basePosition + offsetPosition;

		/// <summary>
		/// Puts the picture back under this plane and clears the status and motion of its last use.
		/// </summary>
		public void InitializeReuse()
		{
			PlaneImageGameObject.SetHierarchy();
			ClearStatus();
			IsHold = false;
		}

		public void SetActive(bool isActive)
		{
			BaseGameObject.SetActive(isActive);
			PlaneImageGameObject.gameObject.SetActive(isActive);
		}

		public void SetFontSize(int size)
		{
			FontSize = size;
		}

		public void SetText(string text)
		{
			Text = text;
			var emoji = EmojiManager.Instance.GetEmoji(text);
			if (emoji != null)
			{
				ReadFile(emoji.AtxImage, emoji.Name, emoji.ID);
			}
		}

		public void SetColor(Color32 color)
		{
			Color = color;
		}

		/// <summary>
		/// A picture has no outline; the colour is not used.
		/// </summary>
		public void SetOutlineColor(Color32 color)
		{
		}

		public void SetBasePosition(Vector3 position)
		{
			basePosition = position;
			SetStatusPosition(Position);
		}

		public void SetOffsetPosition(Vector3 position)
		{
			offsetPosition = position;
			SetStatusPosition(Position);
		}
	}
}
