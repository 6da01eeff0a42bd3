/*
 * Wraps a single publicly writable string in an object.
 */
namespace DalraDor.TaskUtility
{
    public class BridgeText
    {
        public string Text;

        public BridgeText(string text)
        {
            this.Text = text;
        }
        
    }
}
