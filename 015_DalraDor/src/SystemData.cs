using DalraDor.Config;
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// 実行中のシステムの状態 (フォーカス・ポーズ・終了、解像度、配置位置、VRAM)
	/// </summary>
	public class SystemData : SingletonClass<SystemData>
	{
		/// <summary>
		/// FES が描画に使う VRAM
		/// </summary>
		public enum ReferenceVram
		{
			Game,
			System,
		}

		public bool IsFocus = true;
		public bool IsPause;
		public bool IsQuit;

		/// <summary>ゲーム画面の解像度</summary>
		public Vector2 ScreenResolution = new Vector2(1280.0f, 720.0f);
		/// <summary>ウインドウの大きさ</summary>
		public Vector2 WindowResolution = new Vector2(1280.0f, 720.0f);

		/// <summary>
		/// 画面の中心が原点なので、左上へのオフセット。1280x720 なら (-640, 360, 0)
		/// </summary>
		public Vector3 ResolutionOffset => new Vector3(-ScreenResolution.x / 2f, ScreenResolution.y / 2f, 0);

		/// <summary>既定の位置からの 2D/3D レイヤーセットのオフセット</summary>
		public Vector3 PositionOffset2D = Vector3.zero;
		public Vector3 PositionOffset3D = Vector3.zero;

		/// <summary>
		/// VRAM を置くワールド位置 (左上)。画面のレイヤーがVRAMのカメラに映らないよう離しておく
		/// </summary>
		public Vector2 VramBasePosition = new Vector2(0.0f, -8192.0f);

		public CsVram CurrentVram;
		public CsVram SystemVram;

		/// <summary>
		/// 設定データ (ConfigData.Initialize の後) から解像度を読む
		/// </summary>
		public void Initialize()
		{
			var config = ConfigData.Instance;
			ScreenResolution = config.SystemSetting.ScreenSize;
			WindowResolution = config.Graphic.WindowSize;
		}

		/// <summary>
		/// 終了時にシステム設定を保存する
		/// </summary>
		public void SaveSystemData()
		{
			ConfigData.Instance.Save();
		}

		/// <summary>
		/// ゲーム解像度の位置 (左上原点) をウインドウの位置 (左下原点) にする。(640, 360) は 1920x1080 のウインドウで (960, 540)
		/// </summary>
		public static Vector2 GetPositionWindowFromGame(Vector2 position)
		{
			var screen = Instance.ScreenResolution;
			return new Vector2(position.x * Screen.width / screen.x, Screen.height - position.y * Screen.height / screen.y);
		}
	}
}
