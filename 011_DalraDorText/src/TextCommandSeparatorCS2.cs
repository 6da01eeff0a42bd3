/*
 * Registers SeparateSpace as the only separator in Initialize.
 */
namespace DalraDor.Text
{
	public class TextCommandSeparatorCS2 : TextSeparator
	{
		protected override void Initialize()
		{
			SeparateList.Add(new SeparateSpace());
		}
	}
}
