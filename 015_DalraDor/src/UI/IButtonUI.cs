namespace DalraDor.UI
{
	/// <summary>
	/// ボタン。当たり判定を持ち、タッチで押される
	/// </summary>
	public interface IButtonUI : IObjectUI
	{
	}
}
