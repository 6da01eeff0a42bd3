/*
 * Declares a pair of global save and load callbacks, each handed a StreamFolder.
 */
namespace DalraDor.File
{
    public interface IModuleGlobalSave
    {
        void OnModuleGlobalSave(StreamFolder folder);
        void OnModuleGlobalLoad(StreamFolder folder);
    }
}
