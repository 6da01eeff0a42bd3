/*
 * Pops a bonus image in, holds it and shrinks it away. DispBonus shows the image at zero scale and
 * starts a 0.4 s pop-in timer. Update scales it around its centre with CalcScale, then starts a
 * 0.9 s out timer whose last 0.4 s replays the curve in reverse and hides the image.
 */
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.AddOn.MiniGameLP02 {

public class UIBonus : UIBase {
	const float basePriority = 50f;

	private CsGraphicMeshContainer imgBonus;
	private AtxImage atxImage;
	private Vector3 imgPos;
	private Vector2 imgSize;

	const float anmFrame = 0.4f;
	float Remain;
	float RemainOut;

	public UIBonus(UIManager manager)
	 : base(manager) {
	}

	public override void Initialize() {
		var name = UIManager.mainImageName;
		atxImage = uiManager.LoadImage(name);

		imgBonus = LoadImage(atxImage, name, 710, 20);
		// The position comes from atlas entry 720, while the drawn image is entry 710; the size
		// comes from the loaded mesh's bounding box.
		imgPos = uiManager.GetImagePos(name, 720);
		imgSize = new Vector2(imgBonus.boundingBox.width, imgBonus.boundingBox.height);

		Reset();
	}

	public override void Dispose() {
		if (imgBonus != null) {
			imgBonus.Dispose();
			imgBonus = null;
		}
	}

	CsGraphicMeshContainer LoadImage(AtxImage atx, string name, int id, int pri) {
		CsGraphicMeshContainer img = new CsGraphicMeshContainer();
		img.enableStencil = false;
		img.ReadFile(atx, name, id);
		Vector3 v = Vector3.zero;
		v.z = UIBonus.basePriority - pri;
		img.Status.Anchor = v;
		uiManager.imgPacking.AddMesh(60 + pri, 620 + pri, img);
		return img;
	}

	public override void Update(float deltaTime) {
		if (Remain > 0f) {
			Remain -= deltaTime;
			float scale = CalcScale(Remain);
			Vector3 v = Vector3.one;
			v.x = scale;
			v.y = scale;
			imgBonus.Status.Scale = v;
			imgBonus.Status.Position = AdjustPosition(imgPos, imgSize, v);
			if (Remain <= 0f) {
				RemainOut = 0.9f;
			}
		}
		else if (RemainOut > 0f) {
			RemainOut -= deltaTime;
			// For the first 0.5 s of the out timer the image holds at full size. From RemainOut
			// 0.4 down to 0, the argument to CalcScale goes from 0 to 0.4, so the scale runs from
			// 1 up to 1.5 and then down to 0.
			if (RemainOut <= UIBonus.anmFrame) {
				float scale = CalcScale(UIBonus.anmFrame - RemainOut);
				Vector3 v = Vector3.one;
				v.x = scale;
				v.y = scale;
				imgBonus.Status.Scale = v;
				imgBonus.Status.Position = AdjustPosition(imgPos, imgSize, v);
				if (RemainOut <= 0f) {
					imgBonus.Status.IsDisplay = false;
				}
			}
		}

		CheckUpdateImage();
	}

	void CheckUpdateImage() {
		if (imgBonus.Status.IsUpdate) {
			imgBonus.UpdateStatus();
		}
	}

	public override void SetAlpha(float alpha) {
		Color color = Color.white;
		color.a = alpha;
		if (imgBonus != null) imgBonus.Status.Color = color;
	}

	public override void SetDisp(bool disp) {
		imgBonus.Status.IsDisplay = disp;
	}

	public override void Reset() {
		if (imgBonus != null) {
			imgBonus.Status.IsDisplay = false;
		}
		Remain = 0f;
		RemainOut = 0f;
		CheckUpdateImage();
	}

	public void DispBonus() {
		// Does nothing while the image is already shown, including the hold and shrink phase, so
		// repeated calls do not restart the animation.
		if (imgBonus != null && !imgBonus.Status.IsDisplay) {
			imgBonus.Status.IsDisplay = true;
			if (Remain <= 0f) {
				Remain = UIBonus.anmFrame;
				imgBonus.Status.Scale = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Offsets the origin so the scaled image stays centred on its unscaled box. A 100 by 40 image
	/// at scale 0.5 moves by +25, +10, and scale 1 returns org unchanged.
	/// </summary>
	Vector3 AdjustPosition(Vector3 org, Vector2 size, Vector3 scale) {
		Vector3 ret = org;

		ret.x += size.x / 2f;
		ret.y += size.y / 2f;
		ret.x -= size.x / 2f * scale.x;
		ret.y -= size.y / 2f * scale.y;

		return ret;
	}

	//拡縮アニメーション
	float CalcScale(float remain) {
		// Sweeps an angle from pi to 2.5 pi and halves positive cosines. Remain 0.4 gives cos(pi)
		// = -1 and scale 0, remain about 0.133 gives cos(2 pi) halved to 0.5 and scale 1.5, and
		// remain 0 or below gives 1.
		if (remain <= 0f) return 1f;

		const float offset = 3.1415927f;
		const float pival = 3.1415927f * 2.5f;

		float cos = Mathf.Lerp(offset, pival, (UIBonus.anmFrame - remain) / UIBonus.anmFrame);
		cos = Mathf.Cos(cos);
		if (cos > 0) cos *= 0.5f;

		return cos + 1f;
	}
}

}
