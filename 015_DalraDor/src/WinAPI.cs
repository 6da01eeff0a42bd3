/*
 * Records the window title, topmost flag and minimized flag as properties; nothing here clears
 * IsMinimized once MinimizeWindow has set it.
 */
namespace DalraDor
{
	/// <summary>
	/// ウインドウの操作 (タイトル・最前面・最小化)
	/// 変更するウインドウが無い環境なので、状態を保持する
	/// </summary>
	public class WinAPI : SingletonClass<WinAPI>
	{
		public string WindowTitle { get; private set; } = "";
		public bool IsTopmost { get; private set; }
		public bool IsMinimized { get; private set; }

		public void SetWindowTitle(string title)
		{
			WindowTitle = title;
		}

		public void SetWindowTopmost(bool topmost)
		{
			IsTopmost = topmost;
		}

		public void MinimizeWindow()
		{
			IsMinimized = true;
		}
	}
}
