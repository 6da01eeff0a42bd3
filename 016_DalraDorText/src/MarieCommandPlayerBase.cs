/*
 * Declares a command player that adds nothing to CommandPlayerBase.
 */
namespace DalraDor.Text
{
    public class MarieCommandPlayerBase : CommandPlayerBase
    {
        public MarieCommandPlayerBase()
        {
        }
    }
}
