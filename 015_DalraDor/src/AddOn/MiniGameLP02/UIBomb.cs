/*
 * Drives one clickable button over a panel image, both cut from the shared main atlas, with one
 * mesh per button state. Each Update runs a hover and press state machine, but only while the
 * button is enabled. A press released over the button latches a flag that the owner reads with
 * IsPlayBomb. Which state image is visible is decided in ChangeButtonStatus, gated by the last
 * SetDisp value.
 */
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.AddOn.MiniGameLP02 {

public class UIBomb : UIBase {
	const float basePriority = 100f;

	LP02MiniGameMain mainObject;

	//イメージ用
	private CsGraphicMeshContainer imgBg;

	/// <summary>背景画像のアトラス</summary>
	private AtxImage atxImage;

	//当たりのRect
	private Rect rectButton;
	private bool isForcus;
	private bool isPush;

	CsGraphicMeshContainer[] imgButton = new CsGraphicMeshContainer[4];
	/// <summary>
	/// Each value is also the index into imgButton and the offset from atlas image 410, so Norm
	/// shows 410 and Disable shows 413.
	/// </summary>
	private enum State {
		Norm = 0,
		Focus = 1,
		Push = 2,
		Disable = 3
	}
	private State currentState;
	private bool currentDisp;

	private bool enableButton;
	private bool playBomb;

	public UIBomb(UIManager manager)
	 : base(manager) {
	}

	public override void Initialize() {
		mainObject = uiManager.mainGame;

		var name = UIManager.mainImageName;
		atxImage = uiManager.LoadImage(name);

		imgBg = new CsGraphicMeshContainer();
		imgBg.enableStencil = false;
		imgBg.ReadFile(atxImage, name, 400);
		uiManager.imgPacking.AddMesh(410, 410, imgBg);
		Vector3 v = Vector3.zero;
		v.z = basePriority;
		imgBg.Status.Anchor = v;

		// A state mesh is registered with the packing only when its image reads successfully, but
		// its status is set either way.
		for (int mode=0; mode<4; mode++) {
			imgButton[mode] = new CsGraphicMeshContainer();
			imgButton[mode].enableStencil = false;
			v = Vector3.zero;
			v.z = 90f;
			imgButton[mode].Status.Anchor = v;
			if (imgButton[mode].ReadFile(atxImage, name, 410 + mode)) {
				uiManager.imgPacking.AddMesh(420 + mode, 420 + mode, imgButton[mode]);
			}
		}

		Reset();

		// The hit rectangle is the position and size of atlas image 410, the normal-state image.
		v = uiManager.GetImagePos(name, 410);
		Vector2 size = uiManager.GetImageSize(name, 410);
		rectButton = new Rect(v, size);
	}

	public override void Dispose() {
		if (imgBg != null) {
			imgBg.Dispose();
			imgBg = null;
		}

		foreach (var img in imgButton) {
			img.Dispose();
		}
	}

	/// <summary>
	/// A click needs touch down and touch up while the cursor stays inside rectButton. Leaving the
	/// rectangle while pressed returns to Norm and drops the press, so no bomb is played.
	/// </summary>
	public override void Update(float deltaTime) {
		if (enableButton) {
			if (!isForcus) {
				if (IsOnCursor()) {
					ChangeButtonStatus(State.Focus);
					isForcus = true;
				}
			}
			else {
				if (IsOnCursor() == false) {
					ChangeButtonStatus(State.Norm);
					isForcus = false;
					isPush = false;
				}
				else {
					if (!isPush) {
						if (mainObject.layerInput.IsTouchDown()) {
							ChangeButtonStatus(State.Push);
							isPush = true;
						}
					}
					else {
						if (mainObject.layerInput.IsTouchUp()) {
							ChangeButtonStatus(State.Focus);
							isPush = false;
							playBomb = true;
						}
					}
				}
			}
		}

		CheckUpdateImage();
	}

	void CheckUpdateImage() {
		if (imgBg.Status.IsUpdate) {
			imgBg.UpdateStatus();
		}
		for (int mode=0; mode<4; mode++) {
			if (imgButton[mode].Status.IsUpdate) {
				imgButton[mode].UpdateStatus();
			}
		}
	}

	/// <summary>
	/// Records the state even while hidden. When currentDisp is false every state mesh is hidden;
	/// otherwise only the one whose index equals the state is shown.
	/// </summary>
	void ChangeButtonStatus(State state) {
		currentState = state;
		for (int mode=0; mode<4; mode++) {
			if (imgButton[mode] != null) {
				if (currentDisp) {
					imgButton[mode].Status.IsDisplay = (mode == (int)state);
				}
				else {
					imgButton[mode].Status.IsDisplay = false;;
				}
			}
		}
	}

	public override bool IsOnCursor(Vector2 pos) {
		return rectButton.Contains(pos);
	}

	bool IsOnCursor() {
		Vector2 pos = mainObject.GetMousePos();
		return IsOnCursor(pos);
	}

	public override void SetAlpha(float alpha) {
		Color color = Color.white;
		color.a = alpha;
		if (imgBg != null) imgBg.Status.Color = color;
		if (imgButton != null) {
			for (int mode=0; mode<4; mode++) {
				if (imgButton[mode] != null) imgButton[mode].Status.Color = color;
			}
		}
	}

	public override void SetDisp(bool disp) {
		currentDisp = disp;
		if (imgBg != null) imgBg.Status.IsDisplay = disp;
		ChangeButtonStatus(currentState);
	}

	/// <summary>
	/// Leaves the button in the Disable state with everything hidden. A later SetDisp(true) shows
	/// the panel with the disabled image until EnableButton(true) is called.
	/// </summary>
	public override void Reset() {
		isForcus = false;
		isPush = false;
		currentState = State.Norm;
		currentDisp = false;
		enableButton = false;
		playBomb = false;
		imgBg.Status.IsDisplay = false;
		ChangeButtonStatus(State.Disable);

		SetDisp(false);
		CheckUpdateImage();
	}

	public void EnableButton(bool enable) {
		enableButton = enable;
		if (enableButton) {
			ChangeButtonStatus(State.Norm);
		}
		else {
			ChangeButtonStatus(State.Disable);
		}
	}

	/// <summary>
	/// The flag stays true across frames until ClearPlayBomb is called.
	/// </summary>
	public bool IsPlayBomb() {
		return playBomb;
	}

	public void ClearPlayBomb() {
		playBomb = false;
	}
}

}
