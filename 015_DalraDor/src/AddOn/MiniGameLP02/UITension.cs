/*
 * Draws a vertical tension gauge from a background mesh plus a meter texture and a mask texture
 * that share stencil value 11; the mask is moved up or down to show the level. SetLevel and
 * AddLevel clamp the level to 0..10000 and move the mask through UpdateLevel. While vibration is
 * on, Update steps a small offset every fourth call and reapplies the level, so the gauge jitters
 * without changing currentLevel. The other methods use the meshes without null checks, so
 * Initialize must run first.
 */
using UnityEngine;
using static DalraDor.Platform;

namespace DalraDor.AddOn.MiniGameLP02
{
	/// <summary>
	/// UI テンションゲージ
	/// </summary>
	public class UITension : UIBase
	{
		/// <summary>UIの基準プライオリティ</summary>
		private const float basePriority = 100;

		/// <summary>最大レベル（ゲージの最大値）</summary>
		private const int maxLevel = 10000;

		/// <summary>背景</summary>
		private CsGraphicMeshContainer imgBg = null;

		/// <summary>レベルメーターの背景＆画像</summary>
		private CsGraphicAtrasTexture imgMeter = null;

		/// <summary>レベルメーターのマスク</summary>
		private CsGraphicAtrasTexture imgMask = null;

		/// <summary>ゲージの高さ</summary>
		float barSize = 0;

		/// <summary>バイブレーション</summary>
		private int Vibration = 0;

		/// <summary>バイブレーションの処理フレーム</summary>
		int VibrationFrame;

		/// <summary>バイブレーションの向き</summary>
		private int VibrationDir = 1;

		/// <summary>バイブレーション処理中か</summary>
		private bool enableVibration = false;


		/// <summary>画像のアトラス</summary>
		private AtxImage atxImage = null;
		/// <summary>
		/// A separate atlas holding the meter (id 210) and mask (id 212) images; the background
		/// comes from the main atlas.
		/// </summary>
		private AtxImage atxImageGauge = null;

		/// <summary>
		/// Kept within 0..10000 by SetLevel and AddLevel, and set to 0 by Reset. The vibration
		/// offset is never stored here.
		/// </summary>
		public int currentLevel
		{
			get;
			private set;
		}

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public UITension(UIManager manager):base(manager)
		{

		}

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public override void Initialize()
		{
			string name = UIManager.mainImageName;
			atxImage = uiManager.LoadImage(name);
			atxImageGauge = uiManager.LoadImage(UIManager.gauge2ImageName);

			// 背景
			imgBg = new CsGraphicMeshContainer();
			imgBg.enableStencil = false;
			imgBg.ReadFile(atxImage, name, 200);

			var vec = Vector3.zero;
			vec.z = basePriority;
			imgBg.Status.Anchor = vec;


			// スコアのメーター部分
			imgMeter = new CsGraphicAtrasTexture();
			// Meter and mask are given the same stencil value 11, pairing them; the time gauge
			// uses 10.
			imgMeter.SetStencil(11);
			imgMeter.ReadFile(atxImageGauge, UIManager.gauge2ImageName, 210);
			vec = Vector3.zero;
			vec.z = 80;
			imgMeter.Status.Anchor = vec;
			// Meter and mask are parented under mainGame rather than added to imgPacking like the
			// background.
			imgMeter.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			// ゲージマスク
			imgMask = new CsGraphicAtrasTexture();
			imgMask.SetCustomMaterial("StencilMaskMaterial");
			imgMask.ReadFile(atxImageGauge, UIManager.gauge2ImageName, 212);
			imgMask.EnableStencil(false);
			imgMask.SetStencil(11);
			vec = Vector3.zero;
			vec.z = 85;
			imgMask.Status.Anchor = vec;
			imgMask.BaseGameObject.name = "Sens Stencil";
			imgMask.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			uiManager.imgPacking.AddMesh(200, basePriority, imgBg);

			var size = uiManager.GetImageSize(UIManager.gauge2ImageName, 210);
			// The meter height is how far the mask travels between an empty gauge and a full one.
			barSize = size.y;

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

			if(imgMeter != null)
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
			if (enableVibration)
			{
				// バイブレーション4フレームに１度
				int width = 5;
				// The offset steps by 5 every fourth Update call, counting frames rather than
				// deltaTime. From 0 it runs 5, 10; then 15 resets to 1 and turns down; 1 - 5 = -4
				// resets to 1 and turns up; then 6, 11, 1, 1, 6, 11 and so on.
				VibrationFrame++;
				if (VibrationFrame >= 4)
				{
					// バイブレーション更新
					Vibration += (VibrationDir * width);
					if (Vibration >= (3 * width))
					{
						Vibration = 1;
						VibrationDir = -1;
					}
					else if (Vibration < 0)
					{
						Vibration = 1;
						VibrationDir = 1;
					}

					VibrationFrame = 0;
				}

				// レベルメーターの更新
				SetLevel(currentLevel);
			}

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
		/// テンション設定
		/// </summary>
		/// <param name="level">テンション（0 ～ 10000）</param>
		public void SetLevel(int level)
		{
			currentLevel = level;
			if (currentLevel < 0)
			{
				currentLevel = 0;
			}
			if (currentLevel > maxLevel)
			{
				currentLevel = maxLevel;
			}

			// レベルメーター更新
			UpdateLevel();
		}

		/// <summary>
		/// テンション加算
		/// </summary>
		/// <param name="add">増減量</param>
		public void AddLevel(int add)
		{
			// The clamp is applied after adding, so a large negative add leaves the level at 0.
			currentLevel += add;
			if (currentLevel < 0)
			{
				currentLevel = 0;
			}
			if (currentLevel > maxLevel)
			{
				currentLevel = maxLevel;
			}

			// レベルメーター更新
			UpdateLevel();
		}

		/// <summary>
		/// レベルメーターの更新
		/// </summary>
		private void UpdateLevel()
		{
			float level = (float)currentLevel;
			// The vibration offset is added only here, so it moves the mask but never changes the
			// stored level.
			level += Vibration;
			var pos = imgMask.Status.Position;
			// Example with barSize 200: level 0 puts the mask at y 200, 5000 at y 100 and 10000 at
			// y 0. A vibration of 10 at level 5000 gives y 99.8.
			pos.y = ((1 - (level / maxLevel)) * barSize);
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
			// Reset hides the background and meter but leaves the mask's display state as it was;
			// SetDisp switches all three.
			imgBg.Status.IsDisplay = false;
			imgMeter.Status.IsDisplay = false;

			currentLevel = 0;
			UpdateLevel();

			CheckUpdateImage();
		}

		/// <summary>
		/// バイブレーション有効無効設定
		/// </summary>
		public void EnableVibration(bool enable)
		{
			enableVibration = enable;
			if (!enable)
			{
				// バイブなしならバイブを０に
				Vibration = 0;
				// Reapplies the level so the mask returns at once to the position without the
				// offset.
				SetLevel(currentLevel);
			}
		}
	}
}
