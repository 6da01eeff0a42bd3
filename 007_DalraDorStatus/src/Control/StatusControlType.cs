namespace DalraDor.Status.Control
{
	/// <summary>
	/// Values run from 0 in the order listed, with Unknown last at 9.
	/// </summary>
	public enum StatusControlType : int
	{
		Anchor,				//アンカーポイントを変更する制御
		Position,			//座標を変更する制御
		Scale,				//拡大を変更する制御
		Rotate,				//回転を変更する制御
		Shift,				//シフトを変更する制御
		Color,				//カラーを変更する制御
		Tone,				//トーンを変更する制御
		Display,			//表示を変更する制御
		File,				//ファイル名を変更する制御
		Unknown,			//不明な制御
	}
}
