/*
 * Base for the converters that TextSeparator offers each piece to; a null result from Convert
 * leaves the piece unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalraDor.Text
{
	public class TextConverterBase
	{
		public TextConverterBase()
		{
		}

		public virtual List<SeparateBase> Convert(SeparateBase separater)
		{
			return null;
		}

		protected List<SeparateBase> ToList(SeparateBase separator)
		{
			if (separator == null)
			{
				return null;
			}
			return new List<SeparateBase>() {separator};
		}

		/// <summary>
		/// True for null or for no elements.
		/// </summary>
		protected bool IsEmpty(TextEnumerator text)
		{
			if (text != null)
			{
				if (text.Count > 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
