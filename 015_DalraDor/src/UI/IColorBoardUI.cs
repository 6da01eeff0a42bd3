namespace DalraDor.UI
{
	/// <summary>
	/// 色の板。当たり判定も入力も持たない
	/// </summary>
	public interface IColorBoardUI : IObjectUI
	{
	}
}
