/*
 * Holds one status value that says what the script system is doing at the moment, such as waiting,
 * jumping, showing a choice or playing a movie. It provides a setter, a copy from another instance
 * and a test for whether the status is one of several values. The owner and the main flag are
 * stored when the object is built, and the status starts as Normal. Callers read the state through
 * the Status property or through CheckStatus with any number of candidate values.
 */
namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// グローバルモード
    /// </summary>
    public class GlobalMode
    {
        /// <summary>
        /// 状態を表す定数
        /// </summary>
        public enum StatusType
        {
            /// <summary>
            /// Normal is pinned to 0, so a default-valued StatusType reads as Normal. Every later
            /// member takes the next number in declaration order, so inserting a member shifts the
            /// numeric value of all members after it.
            /// </summary>
            Normal = 0,               // 通常
            Wait,                           // ウエイト中
            Jump,                           // ジャンプ中
            Select,                         // 選択中
            History,                        // 履歴中
            Load,                           // ロード中
            SaveLoad,                       // セーブロード中
            Movie,                          // 動画再生中
            QuickSave,                      // クイックセーブロード中
            Fes,                            // 演出再生中
            Select2,                        // 選択肢表示中 (自動メッセージ非表示付き)
            ChangeMessageWindow,            // メッセージウィンドウ切り替え中
            FadeMessageWindow,              // フェード切り替え中
            Config,                         // 初期設定画面表示中
            FexSelect,                      // 演出選択中
            FexInfo,                        // 演出情報表示中
            FexEnd,                         // 演出終了後の処理中
            Pause,                          // 一時停止中
            FesSelect,                      // 演出の選択肢表示中
            ExtendButton,                   // ボタン補助中
            LogReturn,                      // ログの戻り中
            JavaScript,                     // ジャバスクリプト実行中
            ExtendOsawari,                  // おさわり補助中
            EmotionPosition,                // おさわり感情演出
        };


        /// <summary> スクリプトシステム </summary>
        private ModuleDalraDor2 cs2;
        private bool IsMain;

        public StatusType Status { get; private set; }       // ステータス

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GlobalMode(ModuleDalraDor2 owner, bool isMain)
        {
            // The owner reference and the main flag are fixed here; Set, Copy and CheckStatus only
            // read or change Status.
            this.cs2 = owner;
            this.IsMain = isMain;
            this.Status = StatusType.Normal;
        }

        /// <summary>
        /// ステータスを設定する
        /// </summary>
        public void Set(StatusType type)
        {
            this.Status = type;

            if (!this.IsMain)
            {
                return;
            }
        }

        /// <summary>
        /// 各種設定をコピーする
        /// </summary>
        /// <param name="source">コピー</param>
        public void Copy(GlobalMode source)
        {
            // Only the status is taken from the source; this instance's owner and main flag stay
            // as they were.
            this.Set(source.Status);
        }
        /// <summary>
        /// 状態をチェック
        /// </summary>
        public bool CheckStatus(params StatusType[] statusList)
        {
            // Returns true on the first listed value equal to the current status. Example: with
            // Status == Select, CheckStatus(Wait, Select) matches on the second element and
            // returns true. With no arguments the params array is empty, the loop does not run,
            // and the result is false.
            foreach (var stt in statusList)
            {
                if (stt == this.Status)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
