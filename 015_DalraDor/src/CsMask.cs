/*
 * A MonoBehaviour that builds a mask setup under its own GameObject. On Awake it renames the
 * object "Transition" and reads the screen resolution. It then adds two children, "Camera" with a
 * MaskCameraGameObject and "Mask" with a MaskGameObject, and gives each this component as owner.
 * Initialize records the owning layer set. SetDraw and SetWipe pass the call to both children,
 * which reactivate themselves, and RenderTexture exposes the camera's render texture.
 */
using UnityEngine;
using MessagePack;

namespace DalraDor
{
	using File;
	using System;

	//=============================================================================
	public class CsMask : MonoBehaviour
	{
		//============================================================
		// メンバー変数
		//============================================================
		public MaskCameraGameObject CameraGameObject { get; private set; }
		public MaskGameObject MaskGameObject { get; private set; }

		public RenderTexture RenderTexture
		{
			// Null while the camera child does not exist.
			get { return CameraGameObject?.RenderTexture; }
		}

		public CsLayerSet OwnerLayerSet { get; private set; }

		private Vector2 resolution;
		//============================================================
		// 初期化
		//============================================================
		void Awake()
		{
			// Read once in Awake; later resolution changes are not picked up.
			resolution = SingletonClass<SystemData>.Instance.ScreenResolution;

			gameObject.name = "Transition";

			//------------------------------------------------------------
			// カメラ
			var cameraGo = gameObject.CreateChild();
			CameraGameObject = cameraGo.AddComponent<MaskCameraGameObject>();
			CameraGameObject.Initialize(this);
			cameraGo.name = "Camera";

			//------------------------------------------------------------
			// マスク
			var maskGo = gameObject.CreateChild();
			MaskGameObject = maskGo.AddComponent<MaskGameObject>();
			MaskGameObject.Initialize(this);
			maskGo.name = "Mask";
		}

		//============================================================
		// 設定
		//============================================================
		public void SetDraw(float time)
		{
			CameraGameObject.SetDraw();
			MaskGameObject.SetDraw(time);
		}

		public void SetWipe(float time, CsGraphic wipeGraphic)
		{
			CameraGameObject.SetWipe();
			MaskGameObject.SetWipe(time);
		}

		public void Initialize(CsLayerSet ownerLayerSet)
		{
			// Called separately after the component is added, because Awake has already built the
			// children by then.
			OwnerLayerSet = ownerLayerSet;
		}

		//------------------------------------------------------------
		// Camera
		private void SetCamera()
		{
			var size = Math.Max(resolution.y, CameraGameObject.TextureSize / 2);
			CameraGameObject.gameObject.SetActive(true);
		}

		//------------------------------------------------------------
		// WipeGraphic
		private void SetWipeGraphic(CsGraphic wipeGraphic)
		{
			var graphicGo = wipeGraphic.BaseGameObject;
		}
	}
}
