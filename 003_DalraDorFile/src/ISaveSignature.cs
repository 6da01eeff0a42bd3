/*
 * Declares the SaveFormat enumeration, with Unknown as -1, and an interface that returns a
 * signature string.
 */
using System.IO;
using ProtoBuf;

namespace DalraDor.File
{
    public enum SaveFormat
    {
        Ver_1_10 = 0x110,
        
        Unknown = -1
    }
    
    public interface ISaveSignature
    {
        string GetSignature();
    }
}
