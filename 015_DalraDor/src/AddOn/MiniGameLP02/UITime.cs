/*
 * Draws a horizontal time gauge from a background mesh plus a meter texture and a mask texture
 * paired through stencil value 10; the mask slides left as time runs out. SetTime is the only
 * input, and it just moves the mask. Update pushes changed Status values to the meshes. Initialize
 * creates all three and calls Reset, which hides the background and meter.
 */
using UnityEngine;
using static DalraDor.Platform;

namespace DalraDor.AddOn.MiniGameLP02
{
	/// <summary>
	/// UI 時間ゲージ
	/// </summary>
	public class UITime : UIBase
	{
		/// <summary>UIの基準プライオリティ</summary>
		private const float basePriority = 100;

		/// <summary>背景</summary>
		private CsGraphicMeshContainer imgBg = null;

		/// <summary>時間ゲージのメーター部分</summary>
		private CsGraphicAtrasTexture imgMeter = null;

		/// <summary>時間ゲージのマスク</summary>
		private CsGraphicAtrasTexture imgMask = null;

		/// <summary>画像のアトラス</summary>
		private AtxImage atxImage = null;
		/// <summary>
		/// A separate atlas holding the meter (id 110) and mask (id 112) images.
		/// </summary>
		private AtxImage atxImageGauge = null;

		/// <summary>ゲージの幅</summary>
		float barSize = 0;

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public UITime(UIManager manager):base(manager)
		{

		}

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public override void Initialize()
		{
			string name = UIManager.mainImageName;
			atxImage = uiManager.LoadImage(name);
			atxImageGauge = uiManager.LoadImage(UIManager.gauge1ImageName);

			// 背景
			imgBg = new CsGraphicMeshContainer();
			imgBg.enableStencil = false;
			imgBg.ReadFile(atxImage, name, 100);

			var vec = Vector3.zero;
			vec.z = basePriority;
			imgBg.Status.Anchor = vec;


			// 時間ゲージのメーター部分
			imgMeter = new CsGraphicAtrasTexture();
			imgMeter.SetStencil(10);
			imgMeter.ReadFile(atxImageGauge, UIManager.gauge1ImageName, 110);
			vec = Vector3.zero;
			vec.z = 90;
			imgMeter.Status.Anchor = vec;
			// Meter and mask are parented under mainGame instead of being added to imgPacking like
			// the background.
			imgMeter.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			// 時間ゲージのマスク
			imgMask = new CsGraphicAtrasTexture();
			imgMask.SetCustomMaterial("StencilMaskMaterial");
			imgMask.SetStencil(10);
			imgMask.ReadFile(atxImageGauge, UIManager.gauge1ImageName, 112);
			imgMask.EnableStencil(false);
			vec = Vector3.zero;
			vec.z = 95;
			imgMask.Status.Anchor = vec;

			imgMask.BaseGameObject.name = "Timer Stencil";
			imgMask.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);
			
			uiManager.imgPacking.AddMesh(100, basePriority, imgBg);
			
			var size = uiManager.GetImageSize(UIManager.gauge1ImageName, 110);
			// The meter width is how far the mask slides between a full gauge and an empty one.
			barSize = size.x;

			Reset();
		}

		/// <summary>
		/// デストロイ関数
		/// </summary>
		public override void Dispose()
		{
			if (imgBg != null)
			{
				imgBg.Dispose();
				imgBg = null;
			}

			if (imgMeter != null)
			{
				imgMeter.Dispose();
				imgMeter = null;
			}

			if (imgMask != null)
			{
				imgMask.Dispose();
				imgMask = null;
			}
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update(float deltaTime)
		{
			CheckUpdateImage();
		}

		/// <summary>
		/// 状態が変更されていた場合、メッシュを更新させる
		/// </summary>
		private void CheckUpdateImage()
		{
			if (imgBg.Status.IsUpdate) { imgBg.UpdateStatus(); }
			if (imgMeter.Status.IsUpdate) { imgMeter.UpdateStatus(); }
			if (imgMask.Status.IsUpdate) { imgMask.UpdateStatus(); }
		}

		/// <summary>
		/// 残り時間の設定
		/// </summary>
		/// <param name="time">残り時間</param>
		public void SetTime(float time)
		{
			// Negative time is clamped to 0. Values above 1 are not clamped and give a positive x.
			if (time < 0)
			{
				time = 0;
			}

			var pos = imgMask.Status.Position;
			// time is read as a fraction of the gauge. With barSize 400: 1 gives x 0, 0.25 gives x
			// -300, and 0 gives x -400.
			pos.x = -((1 - time) * barSize);
			imgMask.Status.Position = pos;
		}

		/// <summary>
		/// アルファの設定
		/// </summary>
		public override void SetAlpha(float alpha)
		{
			Color col = Color.white;
			col.a = alpha;

			if (imgBg != null) { imgBg.Status.Color = col; };
			if (imgMeter != null) { imgMeter.Status.Color = col; };
		}

		/// <summary>
		/// 表示・非表示
		/// </summary>
		public override void SetDisp(bool disp)
		{
			if (imgBg != null) { imgBg.Status.IsDisplay = disp; };
			if (imgMeter != null) { imgMeter.Status.IsDisplay = disp; };
			if (imgMask != null) { imgMask.Status.IsDisplay = disp; }
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void Reset()
		{
			// The mask is not touched here, so it stays wherever the last SetTime put it.
			imgBg.Status.IsDisplay = false;
			imgMeter.Status.IsDisplay = false;

			CheckUpdateImage();
		}
	}
}
