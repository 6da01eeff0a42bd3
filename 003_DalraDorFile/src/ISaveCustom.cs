/*
 * Declares Serialize and Deserialize over a MemoryStream, each reporting success as a bool.
 */
using System.IO;

namespace DalraDor.File
{
    public interface ISaveCustom
    {
        bool Deserialize(MemoryStream stream);
        bool Serialize(MemoryStream stream);
    }
}
