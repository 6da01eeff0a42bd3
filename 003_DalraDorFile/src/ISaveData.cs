/*
 * StreamFile and SaveSignatureISaveData call OnSaveData to fill a SaveBuffer and call OnLoadData
 * on a new instance.
 */
using System.Collections.Generic;

namespace DalraDor.File
{
    public interface ISaveData
    {
        void OnSaveData(SaveBuffer saveBuffer);
        bool OnLoadData(SaveBuffer saveBuffer);
        List<string> GetSavePackKeys();
        bool OnAfterLoad();
        
        void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text);
    }
}
