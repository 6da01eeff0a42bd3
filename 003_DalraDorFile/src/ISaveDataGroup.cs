/*
 * Declares per-name save and load of a SaveBuffer, with loading reporting success as a bool.
 */
namespace DalraDor.File
{
    public interface ISaveDataGroup
    {
        SaveBuffer OnSaveData(string name);
		bool OnLoadData(string name, SaveBuffer saveBuffer);
    }
}
