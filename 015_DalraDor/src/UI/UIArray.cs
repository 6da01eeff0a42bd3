/*
 * Ordered list of objects where Add returns the new item's position, and the indexer gives null
 * for any index outside the list instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.UI
{
	public class UIArray : IArrayUI
	{
		protected List<IObjectUI> _List = new List<IObjectUI>();
		public IObjectUI this[int index] { get { return _List.ElementAtOrDefault(index); } }

		public virtual int Add(IObjectUI ui)
		{
			var index = _List.Count;
			_List.Add(ui);
			return index;
		}

		public int FindIndex(IObjectUI ui)
		{
			return _List.IndexOf(ui);
		}
	}
}
