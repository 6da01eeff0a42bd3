using TMPro;
using UnityEngine;

namespace DalraDor.Text
{
	/// <summary>
	/// One font put in the scene: its asset and the names it is chosen by. Fonts sharing a key name
	/// make one set (body text and ruby); at Start the font registers with TextMeshProFontManager,
	/// where the lowest Priority of each kind becomes the default.
	/// </summary>
	public class TextMeshProFont : MonoBehaviour
	{
		[field: SerializeField] public string DisplayName { get; set; }
		[field: SerializeField] public string FontKeyName { get; set; }
		[field: SerializeField] public bool IsRubi { get; set; }
		[field: SerializeField] public int Priority { get; set; }
		[field: SerializeField] public TMP_FontAsset Asset { get; set; }

		private void Start()
		{
			TextMeshProFontManager.Instance.Add(this);
		}
	}
}
