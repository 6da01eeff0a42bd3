/*
 * A contract for UI holding a settable name and a read-only CsLayerBase layer.
 */
namespace DalraDor.UI
{
	public interface ILayerUI
	{
		string				Name { get; set; }
		CsLayerBase			Layer { get; }
	}
}
