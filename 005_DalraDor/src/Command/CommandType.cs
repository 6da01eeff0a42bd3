/*
 * Kinds of command, with fixed numbers, including block open and close markers.
 */
namespace DalraDor.Command
{
    public enum CommandType
    {
        Command = 0,
        End = 1,
        BlockOpen = 2,
        BlockClose = 3,
        Name = 4,
        Message = 5,
    }
}
