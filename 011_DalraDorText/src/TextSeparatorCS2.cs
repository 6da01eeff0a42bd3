/*
 * Registers the escape, English word, rubi, kinsoku and tag separators in this order, plus one
 * ConvertTagMarie converter.
 */
namespace DalraDor.Text
{
	public class TextSeparatorCS2 : TextSeparator
	{
		protected override void Initialize()
		{
			SeparateList.Add(new SeparateEscapeCS2());
			SeparateList.Add(new SeparateEnglishWord());
			SeparateList.Add(new SeparateRubi());
			SeparateList.Add(new SeparateKinsokuText());
			SeparateList.Add(new SeparateTag());

			ConvertList.Add(new ConvertTagMarie());
		}
	}
}
