/*
 * Converts a separated tag piece into replacement pieces for two tag names, rb and dot. Convert
 * hands the piece to ConvertTag only when its type is Tag. Any other piece type, or any other tag
 * name, returns null. Both handlers follow the same path: plain text when the tag text is empty,
 * otherwise a ruby piece whose body is the tag's text and whose ruby is the tag text.
 */
using System.Collections.Generic;

namespace DalraDor.Text
{
    public class ConvertTagMarie : TextConverterBase
    {
        public ConvertTagMarie()
        {
        }

        public override List<SeparateBase> Convert(SeparateBase separator)
        {
            SeparateType type = separator.Type;
            if (type != SeparateType.Tag)
            {
                return null;
            }

            SeparateTag tag = (SeparateTag)separator;
            return ConvertTag(tag);
        }

        private List<SeparateBase> ConvertTag(SeparateTag tag)
        {
            // Lowercasing lets RB, Rb and rb all reach the same case.
            string name = tag.TagName.ToString().ToLower();
            switch (name)
            {
                case "rb": return ConvertRubi(tag);
                case "dot": return ConvertDot(tag);
				default: return null;
			}
        }

        private List<SeparateBase> ConvertRubi(SeparateTag tag)
        {
            // A tag with no body text yields null, the same result as an unmatched tag.
            if (tag.TextLength == 0) return null;

            if (IsEmpty(tag.TagText))
            {
                // text style, like </rb>
                SeparateText text = new SeparateText();
                text.Add(tag.ToText());
                return ToList(text);
            }

            // ruby style, like </rb text>
            SeparateRubi rubi = new SeparateRubi();
            rubi.SetMode(SeparateRubi.ModeType.Rubi);
            rubi.Add(tag.ToText());
            rubi.RubiAdd(tag.TagText);

            return ToList(rubi);
        }

        private List<SeparateBase> ConvertDot(SeparateTag tag)
        {
            if (tag.TextLength == 0) return null;

            if (IsEmpty(tag.TagText))
            {
                // text style, like </dot>
                SeparateText text = new SeparateText();
                text.Add(tag.ToText());
                return ToList(text);
            }

            // ruby style, like </dot text>
            SeparateRubi rubi = new SeparateRubi();
            // The steps match ConvertRubi; only this mode differs, so dot tags build the same ruby
            // piece in Dot mode.
            rubi.SetMode(SeparateRubi.ModeType.Dot);
            rubi.Add(tag.ToText());
            rubi.RubiAdd(tag.TagText);

            return ToList(rubi);
        }
    }
}
