/*
 * Plays short frame-by-frame hit effects, each drawn from one of three atlases. AddMark maps the
 * type to an atlas and creates a Node that builds one mesh per frame. Update steps every node one
 * frame per call, then disposes and removes a node once its frames are used up.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.AddOn.MiniGameLP02 {

public class UIHitMark : UIBase {
	const float basePriority = 50f;

	/// <summary>
	/// Never reset, so each new Node gets its own block of 100 packing ids starting at 3000.
	/// </summary>
	private int HitMarkCount;

	private AtxImage[] atxImage = new AtxImage[3];

	private List<Node> HitMarkList = new List<Node>();

	public UIHitMark(UIManager manager)
	 : base(manager) {
	}

	public override void Initialize() {
		var name = UIManager.hitMarkImageName;
		atxImage[0] = uiManager.LoadImage(name);

		name = UIManager.hitMarkImageName2;
		atxImage[1] = uiManager.LoadImage(name);

		name = UIManager.hitMarkImageName3;
		atxImage[2] = uiManager.LoadImage(name);
	}

	public override void Dispose() {
		for (int mode=0; mode<HitMarkList.Count; mode++) {
			if (HitMarkList[mode] != null) {
				HitMarkList[mode].Dispose();
				HitMarkList[mode] = null;
			}
		}
		HitMarkList.Clear();
	}

	public override void Update(float deltaTime) {
		// The index only advances when a node survives, because RemoveAt shifts the next node into
		// the current slot.
		for (int mode = 0; mode < HitMarkList.Count;) {
			if (HitMarkList[mode].Update(deltaTime)) {
				mode++;
			}
			else {
				HitMarkList[mode].Dispose();
				HitMarkList.RemoveAt(mode);
			}
		}
	}

	public void AddMark(int type, Vector2 pos) {
		type = TypeToIndex(type);
		Node node = new Node(uiManager, type, atxImage[type], pos, HitMarkCount);
		HitMarkList.Add(node);
		HitMarkCount++;
	}

	public override void SetAlpha(float alpha) {
	}

	public override void Reset() {
		for (int mode=0; mode<HitMarkList.Count; mode++) {
			HitMarkList[mode].Dispose();
		}
		HitMarkList.Clear();
	}

	/// <summary>
	/// Type 0 maps to the first atlas, any other value below 10 (including negatives) to the
	/// second, and 10 or more to the third.
	/// </summary>
	int TypeToIndex(int type) {
		if (type == 0) return 0;
		else if (type < 10) return 1;
		else return 2;
	}

	//内包クラス
	class Node {
		UIManager uiManager;
		CsGraphicMeshContainer[] image;
		int imageId;
		int currentID;
		int patternCount = 23;

		public Node(UIManager manager, int type, AtxImage atx, Vector2 pos, int count) {
			uiManager = manager;

			string name = UIManager.hitMarkImageName;
			Vector3 scale = Vector3.one;
			// Types 0 and 1 shift the given position by -300 or -400 on both axes. Type 2 ignores
			// it and always draws at (160, -260) at double scale.
			switch (type) {
			case 0:
				name = UIManager.hitMarkImageName;
				patternCount = 23;
				pos.x -= 300f;
				pos.y -= 300f;
				break;
			case 1:
				name = UIManager.hitMarkImageName2;
				patternCount = 27;
				pos.x -= 400f;
				pos.y -= 400f;
				break;
			case 2:
				name = UIManager.hitMarkImageName3;
				patternCount = 32;
				pos.x = 160f;
				pos.y = -260f;
				scale.x = 2f;
				scale.y = 2f;
				break;
			}

			image = new CsGraphicMeshContainer[patternCount];
			// Frame ids are imageId plus the frame index. With at most 32 frames, blocks 100 apart
			// never overlap; for example, mark 2 uses 3200 to 3231.
			imageId = 3000 + count * 100;

			for (int mode = 0; mode < patternCount; mode++) {
				image[mode] = new CsGraphicMeshContainer();
				image[mode].enableStencil = false;
				image[mode].ReadFile(atx, name, mode);
				manager.imgPacking.AddMesh(imageId + mode, 500, image[mode]);
				image[mode].Status.Position = pos;
				Vector3 v = image[mode].Status.Anchor;
				v.z = basePriority;
				image[mode].Status.Anchor = v;
				image[mode].Status.IsDisplay = false;
				image[mode].Status.Scale = scale;
				image[mode].UpdateStatus();
			}
		}

		/// <summary>
		/// Advances per call, not by time, since deltaTime is unused. The frame shown is currentID
		/// before the increment, and a 23-frame node returns false on its 24th call.
		/// </summary>
		public bool Update(float deltaTime) {
			if (currentID >= patternCount) {
				return false;
			}
			for (int mode = 0; mode < patternCount; mode++) {
				image[mode].Status.IsDisplay = (mode == currentID);
				image[mode].UpdateStatus();
			}
			currentID++;
			return true;
		}

		public void Dispose() {
			for (int mode = 0; mode < patternCount; mode++) {
				uiManager.imgPacking.RerelaseMesh(imageId + mode);
				image[mode].Dispose();
			}
		}
	}
}

}
