namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// CS2 から呼ぶ画面スクリプトの約束
    /// </summary>
    public static class Cs2Script
    {
        /// <summary>
        /// コンフィグ画面スクリプトの終了コード (セーブ・ロード画面と同じく -3 でアプリケーション終了)
        /// </summary>
        public enum ConfigScriptKind
        {
            ExitApplication = -3,
        }
    }
}
