/*
 * Contract for a script task: exit code, ending it, and changing language.
 */
namespace DalraDor.Script
{
    public interface IScriptTask
    {
        int ExitCode { get; }

        void EndTask();
        void ChangeLanguage();
    }
}
