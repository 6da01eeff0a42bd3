/*
 * A named CsLayer exposed through ILayerUI, returning itself as its layer.
 */
using DalraDor.Utility;

namespace DalraDor.UI
{
	public class UILayer : CsLayer, ILayerUI
	{
		public string Name { get; set; }
		public CsLayerBase Layer => this;
	}
}
