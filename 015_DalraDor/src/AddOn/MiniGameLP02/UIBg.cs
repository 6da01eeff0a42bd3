/*
 * Shows one background image taken from the shared main atlas. Initialize loads the atlas through
 * the UIManager, reads image 0 into a mesh container at anchor depth 300, registers it with the
 * manager's mesh packing and hides it through Reset. Update then only pushes pending status
 * changes to the mesh.
 */
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.AddOn.MiniGameLP02 {

public class UIBg : UIBase {
	const float basePriority = 300f;

	//背景
	private CsGraphicMeshContainer imgBg;

	/// <summary>背景画像のアトラス</summary>
	private AtxImage atxImage;

	public UIBg(UIManager manager)
	 : base(manager) {
	}

	public override void Initialize() {
		var name = UIManager.mainImageName;
		atxImage = uiManager.LoadImage(name);

		imgBg = new CsGraphicMeshContainer();
		imgBg.enableStencil = false;
		imgBg.ReadFile(atxImage, name, 0);
		Vector3 v = Vector3.zero;
		v.z = UIBg.basePriority;
		imgBg.Status.Anchor = v;
		uiManager.imgPacking.AddMesh(0, 50, imgBg);
		Reset();
	}

	public override void Dispose() {
		if (imgBg != null) {
			imgBg.Dispose();
			imgBg = null;
		}
	}

	public override void Update(float deltaTime) {
		CheckUpdateImage();
	}

	void CheckUpdateImage() {
		if (imgBg.Status.IsUpdate) {
			imgBg.UpdateStatus();
		}
	}

	public override void SetAlpha(float alpha) {
		Color color = Color.white;
		color.a = alpha;
		if (imgBg != null) imgBg.Status.Color = color;
	}

	public override void SetDisp(bool disp) {
		if (imgBg != null) imgBg.Status.IsDisplay = disp;
	}

	/// <summary>
	/// Uses imgBg without a null check, so it only works between Initialize and Dispose.
	/// </summary>
	public override void Reset() {
		imgBg.Status.IsDisplay = false;
		CheckUpdateImage();
	}
}

}
