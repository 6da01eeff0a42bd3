/*
 * Keeps a list of containers for each button ID, sorted by ascending InputPriority.
 * GetPrimaryEntry scans that list from the tail, so the active container with the highest priority
 * gets the button.
 */
using System.Collections.Generic;
using DalraDor.Input;

namespace DalraDor.UI
{
	public class UIInput
	{
		private Dictionary<ButtonID, LinkedList<UIContainer>> ButtonEntries = new Dictionary<ButtonID, LinkedList<UIContainer>>();

		public UIContainer GetPrimaryEntry(ButtonID id)
		{
			if(ButtonEntries.TryGetValue(id, out var list) == false)
			{
				return null;
			}

			for(var node = list.Last; node != null; node = node.Previous)
			{
				if(node.Value.IsActive)
				{
					return node.Value;
				}
			}

			return null;
		}

		public void AddEntry(ButtonID id, UIContainer container)
		{
			// 入力優先度が大きい順に並び変える
			var p = container.InputPriority;
			if(ButtonEntries.TryGetValue(id, out var list) == false)
			{
				// 対応するマップがない場合は新規作成して記録する
				list = new LinkedList<UIContainer>();
				list.AddLast(container);
				ButtonEntries[id] = list;
				return;
			}

			// Scanning from the tail puts the new container after the last one whose priority is
			// equal or lower. With equal priorities the newest comes last, e.g. priorities 1,5
			// plus a new 5 give 1,5,5(new).
			for(var node = list.Last; node != null; node = node.Previous)
			{
				if(node.Value.InputPriority <= p)
				{
					list.AddAfter(node, container);
					return;
				}
			}

			list.AddFirst(container);
		}
	}
}
