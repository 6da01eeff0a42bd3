namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// タスク終了時の状態
    /// </summary>
    public class ExitStatus
    {
        /// <summary>
        /// タスク終了時の状態を表す定数
        /// </summary>
        public enum StatusType
        {
            None,                 // なにもなし
            NothingScene,   // シーンが見つからない
        };

        public StatusType Status { get; private set; }       // ステータス

        /// <summary>
        /// 状態が空であるかどうか
        /// </summary>
        public bool IsNone { get { return this.Status == StatusType.None; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExitStatus()
        {
            // A new status starts as None, which IsNone reports as true.
            this.Clear();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExitStatus(StatusType type)
        {
            this.Status = type;
        }

        /// <summary>
        /// 削除する
        /// </summary>
        public void Clear()
        {
            this.Status = StatusType.None;
        }

        /// <summary>
        /// 設定する
        /// </summary>
        public void Set(StatusType type)
        {
            this.Status = type;
        }

        /// <summary>
        /// 複製する
        /// </summary>
        public virtual ExitStatus Clone()
        {
            // Clone goes through the virtual CopyMember, so subclasses copy their extra members by
            // overriding it.
            var o = new ExitStatus();
            o.CopyMember(this);
            return o;
        }

        /// <summary>
        /// 内容をコピーする
        /// </summary>
        protected virtual void CopyMember(ExitStatus src)
        {
            this.Status = src.Status;
        }
    }
}
