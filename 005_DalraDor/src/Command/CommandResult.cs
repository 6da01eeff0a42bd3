/*
 * Holds an error flag that Clear resets and a separate end flag.
 */
namespace DalraDor.Command
{
    public class CommandResult
    {
        private bool isError = false;
        public bool IsError => isError;

        public bool IsEnd = false;

        public void Clear()
        {
            isError = false;
        }
    }
}
