/*
 * Shows one of four count-down images from the shared main atlas at a time. CountDown picks the
 * image from the number given and displays only that one. SetDisp reuses the last choice, and
 * Update just pushes pending status changes.
 */
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.AddOn.MiniGameLP02 {

public class UICountDown : UIBase {
	const float basePriority = 50f;

	private AtxImage atxImage;

	CsGraphicMeshContainer[] imgCD = new CsGraphicMeshContainer[4];

	private int DispID;

	public UICountDown(UIManager manager)
	 : base(manager) {
	}

	public override void Initialize() {
		var name = UIManager.mainImageName;
		atxImage = uiManager.LoadImage(name);
		for (int i=0; i<4; i++){
			imgCD[i] = LoadImage(atxImage, name, 700 + i, 15 + i);
		}
		Reset();
	}

	public override void Dispose() {
		for (int i=0; i<imgCD.Length; i++){
			if (imgCD[i] != null) {
				imgCD[i].Dispose();
				imgCD[i] = null;
			}
		}
	}

	/// <summary>
	/// With i from 0 to 3, pri runs from 15 to 18. That gives anchor depths 35 to 32 and packing
	/// arguments 65 to 68 and 165 to 168.
	/// </summary>
	CsGraphicMeshContainer LoadImage(AtxImage atx, string name, int id, int pri) {
		CsGraphicMeshContainer img = new CsGraphicMeshContainer();
		img.enableStencil = false;
		img.ReadFile(atx, name, id);
		Vector3 v = Vector3.zero;
		v.z = UICountDown.basePriority - pri;
		img.Status.Anchor = v;
		uiManager.imgPacking.AddMesh(50 + pri, 150 + pri, img);
		return img;
	}

	public override void Update(float deltaTime) {
		CheckUpdateImage();
	}

	void CheckUpdateImage() {
		for(int mode=0;mode<imgCD.Length;mode++){
			if (imgCD[mode].Status.IsUpdate) {
				imgCD[mode].UpdateStatus();
			}
		}
	}

	public override void SetAlpha(float alpha) {
		Color color = Color.white;
		color.a = alpha;
		for(int mode=0;mode<imgCD.Length;mode++){
			if (imgCD[mode] != null) imgCD[mode].Status.Color = color;
		}
	}

	public override void SetDisp(bool disp) {
		for (int mode=0;mode<imgCD.Length;mode++){
			if (disp && mode == DispID) {
				imgCD[mode].Status.IsDisplay = true;
			}
			else {
				imgCD[mode].Status.IsDisplay = false;
			}
		}
	}

	public override void Reset() {
		for(int mode=0;mode<imgCD.Length;mode++){
			if (imgCD[mode] != null) {
				imgCD[mode].Status.IsDisplay = false;
			}
		}
		CheckUpdateImage();
	}

	public void CountDown(int no) {
		// Counts map in reverse: no 3 shows atlas image 700 and no 0 shows 703. A number outside 0
		// to 3 matches no slot, so every image is hidden.
		DispID = 3 - no;
		SetDisp(true);
		CheckUpdateImage();
	}
}

}
