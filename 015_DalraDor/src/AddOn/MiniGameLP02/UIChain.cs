/*
 * Shows a row of chain marks, either three or five, cut from the shared main atlas, with a pop-in,
 * hold and shrink animation per mark. SetChain picks the row from max, shows each newly reached
 * mark at zero scale with a 0.4 s timer, and hides the other row. Update advances each mark's
 * timer. When the last mark of a row finishes popping in, every mark of that row gets a 0.9 s out
 * timer, so the whole row holds and then shrinks away together. Timers, positions and sizes sit in
 * parallel arrays indexed like the image arrays.
 */
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.AddOn.MiniGameLP02 {

public class UIChain : UIBase {
	const float basePriority = 250f;

	private AtxImage atxImage;

	//チェインイメージ
	CsGraphicMeshContainer[] imgChain3 = new CsGraphicMeshContainer[3];
	CsGraphicMeshContainer[] imgChain5 = new CsGraphicMeshContainer[5];
	/// <summary>
	/// Positions come from atlas entries 1420 and 1430 onward, while the images are entries 1400
	/// and 1410 onward; sizes come from each mesh's bounding box.
	/// </summary>
	Vector3[] imgPos3 = new Vector3[3];
	Vector3[] imgPos5 = new Vector3[5];
	Vector2[] imgSize3 = new Vector2[3];
	Vector2[] imgSize5 = new Vector2[5];

	const float anmFrame = 0.4f;
	float[] Remain3 = new float[3];
	float[] Remain5 = new float[5];
	float[] RemainOut3 = new float[3];
	float[] RemainOut5 = new float[5];


	public UIChain(UIManager manager)
	 : base(manager) {
	}

	public override void Initialize() {
		var name = UIManager.mainImageName;
		atxImage = uiManager.LoadImage(name);

		//チェイン
		for (int mode=0; mode<3; mode++) {
			imgChain3[mode] = new CsGraphicMeshContainer();
			imgChain3[mode].enableStencil = false;
			imgChain3[mode].ReadFile(atxImage, name, 1400 + mode);
			Vector3 v = Vector3.zero;
			v.z = UIChain.basePriority;
			imgChain3[mode].Status.Anchor = v;
			imgPos3[mode] = uiManager.GetImagePos(name, 1420 + mode);
			imgSize3[mode] = new Vector2(imgChain3[mode].boundingBox.width, imgChain3[mode].boundingBox.height);
			// The three-mark row registers with first arguments 350 to 352, and the five-mark row
			// with 360 to 364; both rows pass 150 as the second argument.
			uiManager.imgPacking.AddMesh(350 + mode, 150, imgChain3[mode]);
		}
		for (int mode=0; mode<5; mode++) {
			imgChain5[mode] = new CsGraphicMeshContainer();
			imgChain5[mode].enableStencil = false;
			imgChain5[mode].ReadFile(atxImage, name, 1410 + mode);
			Vector3 v = Vector3.zero;
			v.z = UIChain.basePriority;
			imgChain5[mode].Status.Anchor = v;
			imgPos5[mode] = uiManager.GetImagePos(name, 1430 + mode);
			imgSize5[mode] = new Vector2(imgChain5[mode].boundingBox.width, imgChain5[mode].boundingBox.height);
			uiManager.imgPacking.AddMesh(360 + mode, 150, imgChain5[mode]);
		}

		Reset();
	}

	public override void Dispose() {
		for(int mode=0;mode<3;mode++){
			if (imgChain3[mode] != null) {
				imgChain3[mode].Dispose();
				imgChain3[mode] = null;
			}
		}
		for(int mode=0;mode<5;mode++){
			if (imgChain5[mode] != null) {
				imgChain5[mode].Dispose();
				imgChain5[mode] = null;
			}
		}
	}

	public override void Update(float deltaTime) {
		for (int mode=0; mode<3; mode++) {
			if (Remain3[mode] > 0f) {
				Remain3[mode] -= deltaTime;
				float scale = CalcScale(Remain3[mode]);
				Vector3 v = Vector3.one;
				v.x = scale;
				v.y = scale;
				imgChain3[mode].Status.Scale = v;
				imgChain3[mode].Status.Position = AdjustPosition(imgPos3[mode], imgSize3[mode], v);
				// Only the last mark starts the row's out timers. If that mark is never reached,
				// the shown marks stay at full size.
				if (mode == 2 && Remain3[mode] <= 0f) {
					RemainOut3[0] = 0.9f;
					RemainOut3[1] = 0.9f;
					RemainOut3[2] = 0.9f;
				}
			}
			else if (RemainOut3[mode] > 0f) {
				RemainOut3[mode] -= deltaTime;
				// The out phase holds for 0.5 s. Then, from RemainOut 0.4 to 0, it replays
				// CalcScale backwards, from scale 1 up to 1.5 and down to 0, before hiding the
				// mark.
				if (RemainOut3[mode] <= UIChain.anmFrame) {
					float scale = CalcScale(UIChain.anmFrame - RemainOut3[mode]);
					Vector3 v = Vector3.one;
					v.x = scale;
					v.y = scale;
					imgChain3[mode].Status.Scale = v;
					imgChain3[mode].Status.Position = AdjustPosition(imgPos3[mode], imgSize3[mode], v);
					if (RemainOut3[mode] <= 0f) {
						imgChain3[mode].Status.IsDisplay = false;
					}
				}
			}
		}
		for (int mode=0; mode<5; mode++) {
			if (Remain5[mode] > 0f) {
				Remain5[mode] -= deltaTime;
				float scale = CalcScale(Remain5[mode]);
				Vector3 v = Vector3.one;
				v.x = scale;
				v.y = scale;
				imgChain5[mode].Status.Scale = v;
				imgChain5[mode].Status.Position = AdjustPosition(imgPos5[mode], imgSize5[mode], v);
				if (mode == 4 && Remain5[mode] <= 0f) {
					RemainOut5[0] = 0.9f;
					RemainOut5[1] = 0.9f;
					RemainOut5[2] = 0.9f;
					RemainOut5[3] = 0.9f;
					RemainOut5[4] = 0.9f;
				}
			}
			else if (RemainOut5[mode] > 0f) {
				RemainOut5[mode] -= deltaTime;
				if (RemainOut5[mode] <= UIChain.anmFrame) {
					float scale = CalcScale(UIChain.anmFrame - RemainOut5[mode]);
					Vector3 v = Vector3.one;
					v.x = scale;
					v.y = scale;
					imgChain5[mode].Status.Scale = v;
					imgChain5[mode].Status.Position = AdjustPosition(imgPos5[mode], imgSize5[mode], v);
					if (RemainOut5[mode] <= 0f) {
						imgChain5[mode].Status.IsDisplay = false;
					}
				}
			}
		}

		CheckUpdateImage();
	}

	void CheckUpdateImage() {
		for(int mode=0;mode<3;mode++){
			if (imgChain3[mode] != null && imgChain3[mode].Status.IsUpdate) {
				imgChain3[mode].UpdateStatus();
			}
		}
		for(int mode=0;mode<5;mode++){
			if (imgChain5[mode] != null && imgChain5[mode].Status.IsUpdate) {
				imgChain5[mode].UpdateStatus();
			}
		}
	}

	public override void SetAlpha(float alpha) {
		Color color = Color.white;
		color.a = alpha;
		for(int mode=0;mode<3;mode++){
			if (imgChain3[mode] != null) imgChain3[mode].Status.Color = color;
		}
		for(int mode=0;mode<5;mode++){
			if (imgChain5[mode] != null) imgChain5[mode].Status.Color = color;
		}
	}

	public override void SetDisp(bool disp) {
		for (int mode=0; mode<3; mode++) {
			if (imgChain3[mode] != null) imgChain3[mode].Status.IsDisplay = disp;
		}
		for (int mode=0; mode<5; mode++) {
			if (imgChain5[mode] != null) imgChain5[mode].Status.IsDisplay = disp;
		}
	}

	public override void Reset() {
		for(int mode=0;mode<3;mode++){
			if (imgChain3[mode] != null) {
				imgChain3[mode].Status.IsDisplay = false;
			}
			Remain3[mode] = 0f;
			RemainOut3[mode] = 0f;
		}
		for(int mode=0;mode<5;mode++){
			if (imgChain5[mode] != null) {
				imgChain5[mode].Status.IsDisplay = false;
			}
			Remain5[mode] = 0f;
			RemainOut5[mode] = 0f;
		}
		// Unlike Clear, Reset also restores full opacity on every mark.
		SetAlpha(1f);
		CheckUpdateImage();
	}

	/// <summary>
	/// A max of 3 selects the three-mark row, and any other positive max selects the five-mark row.
	/// Count is clamped to the row length; a zero or negative count shows nothing new but still
	/// hides the other row.
	/// </summary>
	public void SetChain(int max, int count) {
		if (max <= 0) return;

		if (max == 3) {
			count = Mathf.Min(count, 3);
			for (int mode=0; mode<count; mode++) {
				// Marks already on screen are skipped, so raising count from 1 to 2 starts only
				// the second mark's pop-in.
				if (imgChain3[mode] != null && !imgChain3[mode].Status.IsDisplay) {
					imgChain3[mode].Status.IsDisplay = true;
					if (Remain3[mode] <= 0f) {
						Remain3[mode] = UIChain.anmFrame;
						RemainOut3[mode] = 0f;
						imgChain3[mode].Status.Scale = Vector3.zero;
					}
				}
			}
			for (int mode = 0; mode < 5; mode++) {
				if (imgChain5[mode] != null) {
					// This hides every mark of the other row, clearing their timers so
					// none of them can start animating.
					imgChain5[mode].Status.IsDisplay = false;
					Remain5[mode] = 0f;
					RemainOut5[mode] = 0f;
				}
			}
		}
		else {
			count = Mathf.Min(count, 5);
			for (int mode = 0; mode < count; mode++) {
				if (imgChain5[mode] != null && !imgChain5[mode].Status.IsDisplay) {
					imgChain5[mode].Status.IsDisplay = true;
					if (Remain5[mode] <= 0f) {
						Remain5[mode] = UIChain.anmFrame;
						RemainOut5[mode] = 0f;
						imgChain5[mode].Status.Scale = Vector3.zero;
					}
				}
			}
			for (int mode = 0; mode < 3; mode++) {
				if (imgChain3[mode] != null) {
					imgChain3[mode].Status.IsDisplay = false;
					Remain3[mode] = 0f;
					RemainOut3[mode] = 0f;
				}
			}
		}
	}

	/// <summary>
	/// Hides all marks and stops pop-ins, but leaves the out timers counting down.
	/// </summary>
	public void Clear() {
		SetDisp(false);
		for(int mode=0;mode<3;mode++){
			Remain3[mode] = 0f;
		}
		for(int mode=0;mode<5;mode++){
			Remain5[mode] = 0f;
		}
	}

	/// <summary>
	/// Keeps each mark centred on its unscaled box. A 60 by 60 mark at scale 1.5 moves by -15, -15.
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
		// Sweeps an angle from pi to 2.5 pi over anmFrame and halves positive cosines. Remain 0.4
		// gives scale 0, about 0.133 gives the 1.5 peak, and 0 or below gives 1.
		if (remain <= 0f) return 1f;

		const float offset = 3.1415927f;
		const float pival = 3.1415927f * 2.5f;

		float cos = Mathf.Lerp(offset, pival, (UIChain.anmFrame - remain) / UIChain.anmFrame);
		cos = Mathf.Cos(cos);
		if (cos > 0) cos *= 0.5f;

		return cos + 1f;
	}
}

}
