using TMPro;
using UnityEngine;

namespace DalraDor.Text
{
	/// <summary>
	/// One piece of text (a character of a laid-out line) shown through a TextMeshPro component. Its
	/// layer type is Text, so it hangs under a NovelLayer; TextMeshProTextManager pools it. Positions
	/// are in layout space (y down): the shown position is the base position plus the offset.
	/// </summary>
	public class TextMeshProText : CsLayerBase, IFontText
	{
		private readonly TextMeshPro textMesh;
		private Vector3 basePosition;
		private Vector3 offsetPosition;

		public TextMeshProText()
		{
			LayerType = LayerType.Text;
			BaseGameObject = new GameObject("TextMeshProText");
			textMesh = BaseGameObject.AddComponent<TextMeshPro>();
		}

		public override void Dispose()
		{
			if (!isDispose && BaseGameObject != null)
			{
				Object.Destroy(BaseGameObject);
				BaseGameObject = null;
			}
			base.Dispose();
		}

		public int FontSize => (int)textMesh.fontSize;
		public string Text => textMesh.text;
		public Color32 Color { get => textMesh.color; set => textMesh.color = value; }
		public bool IsHold { get; set; }
		public Vector3 Position => basePosition + offsetPosition;

		public void SetFont(TextMeshProFont font)
		{
			textMesh.font = font?.Asset;
		}

		public void SetActive(bool isActive) => BaseGameObject.SetActive(isActive);
		public void SetFontSize(int size) => textMesh.fontSize = size;
		public void SetText(string text) => textMesh.text = text;
		public void SetColor(Color32 color) => Color = color;
		public void SetOutlineColor(Color32 color) => textMesh.outlineColor = color;

		public void SetBasePosition(Vector3 position)
		{
			basePosition = position;
			BaseGameObject.transform.localPosition = Position.FlipY();
		}

		public void SetOffsetPosition(Vector3 position)
		{
			offsetPosition = position;
			BaseGameObject.transform.localPosition = Position.FlipY();
		}

		protected override void OnChangeParent(CsLayerBase parentLayer)
		{
			base.OnChangeParent(parentLayer);
			BaseGameObject.transform.SetParent(parentLayer.BaseGameObject.transform, false);
		}
	}
}
