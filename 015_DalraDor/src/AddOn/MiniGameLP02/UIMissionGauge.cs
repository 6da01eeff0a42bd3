/*
 * Draws the mission gauge: a background mesh in the shared packer, a meter bar and a full-gauge
 * image, with a mask sliding over the meter. currentLevel sets how far the mask moves, and past
 * the top level the meter is swapped for the full-gauge image. currentMission is kept between 0
 * and 10000 and is read through UIManager.GetMission. Initialize reads the meter width into
 * barSize before calling Reset, because UpdateLevel uses it to place the mask.
 */
using UnityEngine;

namespace DalraDor.AddOn.MiniGameLP02
{
	public class UIMissionGauge : UIBase
	{
		const float basePriority = 100.0f;
		/// <summary>
		/// Upper clamp for currentMission.
		/// </summary>
		const int maxMission = 10000;
		/// <summary>
		/// Levels 1 to 4 slide the mask from -barSize up to 0; level 5 and above show the
		/// full-gauge image.
		/// </summary>
		const int maxLevel = 3;
		private CsGraphicMeshContainer imgBg;
		private CsGraphicAtrasTexture imgMeter;
		private CsGraphicAtrasTexture imgMask;
		private CsGraphicAtrasTexture imgMeterMax;
		private AtxImage atxImage;
		private AtxImage atxImageGauge;
		/// <summary>
		/// Width of the meter block, in the image's units.
		/// </summary>
		float barSize = 0;
		/// <summary>
		/// True once the level has passed the top; only Reset clears it, and SetDisp uses it to
		/// decide whether the full-gauge image shows.
		/// </summary>
		bool modeMax = false;
		public long currentLevel{ get; private set; }
		public long currentMission { get; private set; }
		public UIMissionGauge(UIManager manager) : base(manager)
		{

		}

		public override void Initialize()
		{
			string imageName = $"{UIManager.mainImageName}";
			atxImage = uiManager.LoadImage(imageName);

			atxImageGauge = uiManager.LoadImage($"{UIManager.gauge3ImageName}");

			imgBg = new CsGraphicMeshContainer();
			imgBg.enableStencil = false;
			imgBg.ReadFile(atxImage, imageName, (int)UIManager.ImgID.Mission);

			Vector3 pos = Vector3.zero;
			pos.z = basePriority;
			imgBg.Status.Anchor = pos;

			imgMeter = new CsGraphicAtrasTexture();
			// The meters share stencil value 12 with the mask, so the mask's x position sets how
			// much of the meter shows.
			imgMeter.SetStencil(12);
			imgMeter.ReadFile(atxImageGauge, $"{UIManager.gauge3ImageName}", (int)UIManager.ImgID.Mission + 10);

			pos = Vector3.zero;
			pos.z = 70;
			imgMeter.Status.Anchor = pos;
			imgMeter.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			imgMeterMax = new CsGraphicAtrasTexture();
			imgMeterMax.SetStencil(12);
			imgMeterMax.ReadFile(atxImageGauge, $"{UIManager.gauge3ImageName}", (int)UIManager.ImgID.Mission + 13);
			pos = Vector3.zero;
			pos.z = 65;
			imgMeterMax.Status.Anchor = pos;
			imgMeterMax.Status.IsDisplay = false;
			imgMeterMax.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			imgMask = new CsGraphicAtrasTexture();
			imgMask.SetCustomMaterial("StencilMaskMaterial");
			imgMask.ReadFile(atxImageGauge, $"{UIManager.gauge3ImageName}", (int)UIManager.ImgID.Mission + 12);
			imgMask.EnableStencil(false);
			imgMask.SetStencil(12);

			pos = Vector3.zero;
			pos.z = 75;
			imgMask.Status.Anchor = pos;

			imgMask.BaseGameObject.name = "Score Stencil";
			imgMask.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			// Only the background goes into the shared packer; the meter, full-gauge image and
			// mask are separate objects under mainGame.
			uiManager.imgPacking.AddMesh((int)UIManager.ImgID.Mission, (float)UIManager.ImgPri.Mission, imgBg);

			// barSize is zero when the block is missing, and then the mask never moves.
			Vector2 size = uiManager.GetImageSize(UIManager.gauge3ImageName, (int)UIManager.ImgID.Mission + 10);
			barSize = size.x;
			Reset();
		}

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
			if (imgMeterMax != null)
			{
				imgMeterMax.Dispose();
				imgMeterMax = null;
			}
		}

		public override void Update(float deltaTime)
		{
			CheckUpdateImage();
		}

		private void CheckUpdateImage()
		{
			if (imgBg.Status.IsUpdate)
			{
				imgBg.UpdateStatus();
			}
			if (imgMeter.Status.IsUpdate)
			{
				imgMeter.UpdateStatus();
			}
			if (imgMask.Status.IsUpdate)
			{
				imgMask.UpdateStatus();
			}
			if (imgMeterMax.Status.IsUpdate)
			{
				imgMeterMax.UpdateStatus();
			}
		}

		public override void SetAlpha(float alpha)
		{

			Color color = Color.white;
			color.a = alpha;

			// The mask keeps its own colour; only the visible images fade.
			if (imgBg != null)
			{
				imgBg.Status.Color = color;
			}
			if (imgMeter != null)
			{
				imgMeter.Status.Color = color;
			}
			if (imgMeterMax != null)
			{
				imgMeterMax.Status.Color = color;
			}
		}

		public override void SetDisp(bool disp)
		{
			if (imgBg != null)
			{
				imgBg.Status.IsDisplay = disp;
			}
			if (imgMeter != null)
			{
				imgMeter.Status.IsDisplay = disp;
			}
			if (imgMask != null)
			{
				imgMask.Status.IsDisplay = disp;
			}
			if (imgMeterMax != null)
			{
				// The full-gauge image is shown only when the gauge is displayed and the full mode
				// is on.
				imgMeterMax.Status.IsDisplay = disp == true ? modeMax : false;
			}
		}

		public override void Reset()
		{
			currentLevel = 0;
			currentMission = 0;

			imgBg.Status.IsDisplay = false;
			imgMeter.Status.IsDisplay = false;
			modeMax = false;

			// Puts the mask back in its level-0 place, then pushes the changed status at once.
			UpdateLevel();
			CheckUpdateImage();
		}

		public void SetMission(int mission)
		{
			currentMission = mission;
			if (currentMission < 0)
			{
				currentMission = 0;
			}
			if (currentMission > maxMission)
			{
				currentMission = maxMission;
			}

			UpdateMission();

		}

		public void AddMission(int add)
		{
			// Example: 9950 + 100 gives 10050, which is clamped to 10000; a negative add below
			// zero stops at 0.
			currentMission += add;
			if (currentMission < 0)
			{
				currentMission = 0;
			}
			if (currentMission > maxMission)
			{
				currentMission = maxMission;
			}

			UpdateMission();
		}

		public void SetLevel(int level)
		{
			// Levels have no upper clamp; anything past the top shows the full-gauge image.
			currentLevel = level;
			if (currentLevel < 0)
				currentLevel = 0;

			UpdateLevel();
		}
		public void AddLevel(int add)
		{
			currentLevel += add;
			if (currentLevel < 0)
				currentLevel = 0;

			UpdateLevel();
		}
		private void UpdateMission()
		{
		}

		private void UpdateLevel()
		{
			// lv is the level minus one, so level 1 leaves the mask one full bar width to the
			// left.
			float lv = (float)currentLevel - 1;

			// Level 5 or above: the mask goes to x = 0 and the meter is swapped for the full-gauge
			// image.
			if (lv > maxLevel)
			{
				Vector3 pos = imgMask.Status.Position;
				pos.x = 0;
				imgMask.Status.Position = pos;
				imgMeter.Status.IsDisplay = false;
				imgMeterMax.Status.IsDisplay = true;
				modeMax = true;
			}
			else
			{
				Vector3 meterPos = imgMask.Status.Position;
				// Example with barSize 300: level 2 gives lv 1 and x = -(1 - 1/3) * 300 = -200;
				// level 4 gives x = 0; level 0 gives lv -1 and x = -400.
				meterPos.x = (-(1 - lv / maxLevel)) * barSize;
				imgMask.Status.Position = meterPos;
			}
		}
	}
}
