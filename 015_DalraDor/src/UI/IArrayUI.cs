/*
 * An indexed collection of IObjectUI whose Add and FindIndex both return int indices.
 */
namespace DalraDor.UI
{
	public interface IArrayUI
	{
		IObjectUI this[int index] { get; }
		int Add(IObjectUI ui);
		int FindIndex(IObjectUI ui);
	}
}
