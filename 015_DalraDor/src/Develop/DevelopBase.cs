/*
 * Holds development-time state: the selected script model, a running clock that Update advances,
 * and static events for scene selection and quitting. WriteLine stamps each message with that
 * clock before sending it to the Unity console. EndDebug removes every handler, because the static
 * events outlive any single instance.
 */
using DalraDor.Script;
using DalraDor.Utility;

namespace DalraDor.Develop
{
    /// <summary>
    /// ログの種類
    /// </summary>
    public enum LogMessageType
    {
        Normal,
        Warning,
    }

    /// <summary>
    /// デバッグイベントの引数
    /// </summary>
    public class DevelopEventArgs
    {
        /// <summary>選ばれたラベル</summary>
        public LabelInfo LabelInfo { get; private set; }

        public DevelopEventArgs(LabelInfo labelInfo)
        {
            LabelInfo = labelInfo;
        }
    }

    /// <summary>
    /// 開発中の情報 (選択中のスクリプト、ログ) とデバッグ用イベント
    /// </summary>
    public class DevelopBase
    {
        public delegate void DevelopEventHandler(DevelopEventArgs e);

        /// <summary>シーンが選ばれた</summary>
        public static event DevelopEventHandler EventSelectScene;

        /// <summary>システムの終了</summary>
        public static event DevelopEventHandler EventQuitSystem;

        /// <summary>選択中のスクリプト</summary>
        public ScriptModel CurrentScriptModel { get; private set; }

        /// <summary>起動からの経過秒数</summary>
        public float Time { get; private set; }

        public void SetSelectScriptModel(ScriptModel scriptModel)
        {
            CurrentScriptModel = scriptModel;
        }

        public void CallEventSelectScene(LabelInfo labelInfo)
        {
            // Nothing happens when no handler is registered.
            EventSelectScene?.Invoke(new DevelopEventArgs(labelInfo));
        }

        /// <summary>
        /// 経過時間を付けてコンソールに出す
        /// </summary>
        public void WriteLine(string message, LogMessageType type = LogMessageType.Normal)
        {
            // Time is printed to two decimals: 3.456 seconds gives "[3.46] message".
            var line = $"[{Time:0.00}] {message}";
            if (type == LogMessageType.Warning)
            {
                UnityEngine.Debug.LogWarning(line);
            }
            else
            {
                UnityEngine.Debug.Log(line);
            }
        }

        public void Update(float deltaTime)
        {
            // Time grows only by the deltas passed in. It counts from construction rather than
            // from any engine clock, and stays 0 until Update runs.
            Time += deltaTime;
        }

        /// <summary>
        /// 終了時にイベントの登録を外す (static なので次の起動に残さない)
        /// </summary>
        public void EndDebug()
        {
            EventSelectScene = null;
            EventQuitSystem = null;
        }
    }
}
