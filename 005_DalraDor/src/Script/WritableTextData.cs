/*
 * Text data that can be extended by appending lines.
 */
namespace DalraDor.Script
{
    public class WritableTextData : TextData
    {
        /// <summary>
        /// Appending does not move the cursor.
        /// </summary>
        public void AddLine(string text)
        {
            textData.Add(text);
        }
    }
}
