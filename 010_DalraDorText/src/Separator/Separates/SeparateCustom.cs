/*
 * Bare piece of type Custom whose CustomName starts as null.
 */
using UnityEngine;

namespace DalraDor.Text.Separator.Separates
{
	public class SeparateCustom : SeparateBase
	{
		public string CustomName { get; protected set; } = null;

		public SeparateCustom() : base()
		{
			Type = SeparateType.Custom;
		}
	}
}
