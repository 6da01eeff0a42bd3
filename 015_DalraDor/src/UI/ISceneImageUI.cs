namespace DalraDor.UI
{
	/// <summary>
	/// シーン全体のテクスチャを表示するオブジェクト
	/// </summary>
	public interface ISceneImageUI : IObjectUI
	{
	}
}
