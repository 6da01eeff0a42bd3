/*
 * Declares one callback that hands implementers a key name string.
 */
namespace DalraDor
{
    /// <summary>
    /// キー名を使った機能を初期化通知を受け取る
    /// </summary>
    public interface IKeyName
    {
        void UpdateKeyName(string keyName);
    }
}
