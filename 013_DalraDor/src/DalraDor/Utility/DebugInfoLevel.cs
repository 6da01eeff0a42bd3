/*
 * Enumerates four levels: None, then Info, Warning and Error.
 */
namespace DalraDor.Utility
{
    public enum DebugInfoLevel
    {
        None,
        Info,
        Warning,
        Error,
    }
}
