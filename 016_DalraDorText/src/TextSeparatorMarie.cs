/*
 * Registers escape, ruby and tag separators in this listed order, then adds the tag converter for
 * rb and dot.
 */
namespace DalraDor.Text
{
    public class TextSeparatorMarie : TextSeparator
    {
        protected override void Initialize()
        {
            SeparateList.Add(new SeparateEscape());
            SeparateList.Add(new SeparateRubi());
            SeparateList.Add(new SeparateTag());

            ConvertList.Add(new ConvertTagMarie());
        }
    }
}
