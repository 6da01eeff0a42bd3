/*
 * Covers the 1920x1080 screen with a plain color plane whose opacity and visibility are set
 * through SetAlpha and SetDisp. Initialize creates the plane under mainGame, calls Reset to place
 * and hide it, then pushes that state through CheckUpdate. Update repeats the push every frame.
 * The plane's anchor z of -10 is below the positive anchor z values used by the other UI pieces.
 */
using UnityEngine;
using static DalraDor.Platform;

namespace DalraDor.AddOn.MiniGameLP02
{
	/// <summary>
	/// UI 最前面マスク
	/// </summary>
	public class UITopMask : UIBase
	{
		/// <summary>最前面のマスク</summary>
		private CsColorPlane topMask = null;

		/// <summary>
		/// UIの基準プライオリティ
		/// </summary>
		private const float basePriority = 10;


		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public UITopMask(UIManager manager) : base(manager)
		{

		}

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public override void Initialize()
		{
			topMask = new CsColorPlane();
			topMask.SetSize(new Vector2Int(1920, 1080));
			topMask.BaseGameObject.name = "TopMask";
			topMask.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			Reset();
			CheckUpdate();
		}

		/// <summary>
		/// デストロイ関数
		/// </summary>
		public override void Dispose()
		{
			if (topMask != null)
			{
				topMask.Dispose();
				topMask = null;
			}
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update(float deltaTime)
		{
			CheckUpdate();
		}

		/// <summary>
		/// 状態が変更されていた場合、メッシュを更新させる
		/// </summary>
		private void CheckUpdate()
		{
			if (topMask.Status.IsUpdate) { topMask.UpdateStatus(); }
		}

		/// <summary>
		/// アルファの設定
		/// </summary>
		public override void SetAlpha(float alpha)
		{
			// White with the given alpha, so fading the mask in or out changes only its opacity.
			Color col = Color.white;
			col.a = alpha;

			if(topMask != null)
			{
				topMask.Status.Color = col;
			}
		}

		/// <summary>
		/// 表示・非表示
		/// </summary>
		public override void SetDisp(bool disp)
		{
			if (topMask != null)
			{
				topMask.Status.IsDisplay = disp;
			}
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void Reset()
		{
			// Anchor z is -basePriority, that is -10.
			var vec = Vector3.zero;
			vec.z = -basePriority;
			topMask.Status.Anchor = vec;

			// The position is the centre of the 1920x1080 plane, (960, 540).
			vec.x = 1920.0f / 2.0f;
			vec.y = 1080.0f / 2.0f;
			vec.z = 0;
			topMask.Status.Position = vec;
			topMask.Status.IsDisplay = false;
		}
	}
}
