/*
 * Attribute for a flow block, holding the words of its statement text split on spaces and tabs,
 * with empty entries dropped.
 */
using System;

namespace DalraDor.Script
{
	public class AttributeFeScript : FlowBlockAttribute
	{
		private static char[] Separator = new char[] { ' ', '\t' };

		public string[] fixStatement;
		public bool sameLine = false;
		public int trueNext = 0;
		public int falseNext = 0;

		public AttributeFeScript(string statement)
		{
			fixStatement = statement.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
