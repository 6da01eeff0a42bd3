/*
 * Declares module save and load callbacks, each handed a StreamFolder.
 */
namespace DalraDor.File
{
    public interface IModuleSave
    {
        void OnModuleSave(StreamFolder folder);

        void OnModuleLoad(StreamFolder folder);
    }
}
