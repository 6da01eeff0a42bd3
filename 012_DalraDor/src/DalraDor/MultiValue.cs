namespace DalraDor
{
    /// <summary>
    /// Value type of the string-keyed MultiDictionary; no code reads a member of it.
    /// </summary>
    public class MultiValue
    {
    }
}
