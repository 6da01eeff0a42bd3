/*
 * CsGraphicRenderTexture holds a square, power-of-two RenderTexture and a set of cameras that copy
 * each displayed scene CsCamera, excluding CsRenderCamera, plus one final camera copied from
 * Camera.main. CheckUpdateCamera reports whether that camera set or any display flag has changed.
 * CreateRenderCamera builds or reuses the cameras, and UpdateCamera copies the source transforms.
 * CreateRenderTexture has to come before CreateRenderCamera, whose viewport maths reads
 * renderTexture.width. ClearGraphic, Dispose and ResetRenderCameta destroy the camera objects.
 */
using System;
using UnityEngine;
using DalraDor.Status;

namespace DalraDor
{
	public class CsGraphicRenderTexture : CsGraphic
	{
		public float nearZ { get; protected set; }
		public RenderTexture renderTexture { get; protected set; }

		/// <summary>
		/// This runs in parallel with renderCamera. The last entry is the final camera copied from
		/// Camera.main.
		/// </summary>
		protected GameObject[] cameraObject = null;
		private Camera[] renderCamera = null;
		/// <summary>
		/// allCameraCount and enableCameraList cache the camera count and each camera's display
		/// flag, by enumeration order, from the last CheckUpdateCamera.
		/// </summary>
		private int allCameraCount = 0;
		private bool[] enableCameraList = null;

		public CsGraphicRenderTexture ()
		{
		}

		public override void Dispose ()
		{
			base.Dispose ();
			if (cameraObject != null) {
				foreach (GameObject go in this.cameraObject) {
					GameObject.Destroy (go);
				}
				this.cameraObject = null;
			}
		}

		~CsGraphicRenderTexture ()
		{
			if (isDispose == false && mainContext != null) {
				mainContext.Post (_ => Dispose (), null);
			}
		}

		//初期化
		protected override void Initialize ()
		{
			//表示ステータスの初期化
			newVisualStatus.Tone = Color.white;
			// The tone starts at white with automatic tone enabled.
			enableAutoTone = true;
		}

		public override void ClearGraphic ()
		{
			base.ClearGraphic ();
			// The texture is released here, and the next CreateRenderTexture call allocates a new
			// one.
			if (this.renderTexture != null) {
				this.renderTexture.Release ();
				this.renderTexture = null;
			}
			if (cameraObject != null) {
				foreach (GameObject go in this.cameraObject) {
					if (go != null) {
						GameObject.Destroy (go);
					}
				}
				this.cameraObject = null;
			}

		}

		/// <summary>
		/// Does nothing if a texture already exists. Each screen dimension is rounded up to a power
		/// of two and the larger one is used for both sides. For example, 1920×1080 gives 2048 and
		/// 2048, so the texture is 2048×2048.
		/// </summary>
		public void CreateRenderTexture (int width = 0, int height = 0)
		{
			if (renderTexture == null) {
				int x;
				int y;
				Vector2 size = SingletonClass<SystemData>.Instance.ScreenResolution;
				x = 1;
				while (x < (int)size.x) {
					x <<= 1;
				}
				y = 1;
				while (y < (int)size.y) {
					y <<= 1;
				}
				if (x >= y) {
					y = x;
				} else {
					x = y;
				}
				// When both width and height are non-zero they replace the screen size, with the
				// same rounding. Values of 0 or 1 give 1.
				if (width != 0 && height != 0) {
					x = 1;
					while (x < width) {
						x <<= 1;
					}
					y = 1;
					while (y < height) {
						y <<= 1;
					}
					if (x >= y) {
						y = x;
					} else {
						x = y;
					}
				}
				this.renderTexture = new RenderTexture (x, y, 16, RenderTextureFormat.Default);
				this.renderTexture.filterMode = FilterMode.Point;
			}
		}

		protected bool CheckUpdateCamera ()
		{
			bool updateCamera = false;
			CameraManager cameraManager = KeyManager<CameraManager, CsCamera>.Instance;
			// On the first call, or when the camera count changes, the flag cache is rebuilt and
			// true is returned. Otherwise each camera's flag is compared by position in Values, so
			// that enumeration order has to stay stable.
			if (enableCameraList == null || allCameraCount != cameraManager.Keys.Count) {
				updateCamera = true;
				allCameraCount = cameraManager.Keys.Count;
				enableCameraList = new bool[allCameraCount];
				int index = 0;
				//描画するカメラの総数計算
				foreach (CsCamera cameraData in cameraManager.Values) {
					enableCameraList [index] = false;
					//レンダリング結果のカメラは除外
					if (!(cameraData is CsRenderCamera)) {
						bool display;
						cameraData.GetUpdateDisplay (out display);
						if (display) {
							enableCameraList [index] = true;
						}
					}
					index++;
				}
			} else {
				int index = 0;
				//描画するカメラの総数計算
				foreach (CsCamera cameraData in cameraManager.Values) {
					//レンダリング結果のカメラは除外
					if (cameraData is CsRenderCamera) {
						if (enableCameraList [index] == true) {
							enableCameraList [index] = false;
							updateCamera = true;
						}
					} else {
						bool display;
						cameraData.GetUpdateDisplay (out display);
						if (display != enableCameraList [index]) {
							enableCameraList [index] = display;
							updateCamera = true;
						}
					}
					index++;
				}
			}
			return updateCamera;
		}

		public Camera[] CreateRenderCamera (float near, float orthographicSize)
		{
			CameraManager cameraManager = KeyManager<CameraManager, CsCamera>.Instance;
			// The count starts at 1 to leave room for the final camera.
			int camListLength = 1;

			//描画するカメラの総数計算
			foreach (CsCamera cameraData in cameraManager.Values) {
				//レンダリング結果のカメラは除外
				if (cameraData is CsRenderCamera) {
					continue;
				}

				//カメラの画面表示がOFFなら何もしない
				bool update;
				cameraData.GetUpdateDisplay (out update);
				if (!update) {
					continue;
				}
				camListLength++;
			}

			//カメラ数が違っていたら
			if (cameraObject != null && camListLength != cameraObject.Length) {
				foreach (GameObject go in this.cameraObject) {
					GameObject.Destroy (go);
				}
				this.cameraObject = null;
			}

			//レンダリングカメラの作成
			if (cameraObject == null) {
				this.renderCamera = new Camera[camListLength];
				this.cameraObject = new GameObject[camListLength];
				for (int i = 0; i < camListLength; i++) {
					cameraObject [i] = new GameObject ("RenderCamera");
				}
			}

			//レンダリングカメラに情報コピー
			camListLength = 0;
			foreach (CsCamera cameraData in cameraManager.Values) {
				//レンダリング結果のカメラは除外
				if (cameraData is CsRenderCamera) {
					continue;
				}

				//カメラの画面表示がOFFなら何もしない
				bool update;
				cameraData.GetUpdateDisplay (out update);
				if (!update) {
					continue;
				}

				Camera cameraComponent = MakeCamera (camListLength, cameraData.CameraGameObject.GetComponent<Camera> ());
				
				//リソースの解像度
				Vector2 rsc = SingletonClass<SystemData>.Instance.ScreenResolution;
				Vector2 wsc = SingletonClass<SystemData>.Instance.WindowResolution;
				
				//比率計算
				float p = rsc.y / rsc.x;
				// For a 1920×1080 screen and a 2048 texture, rt=0.9375 and p=0.5625. The viewport
				// is then (0.03125, 0.236328125, 0.9375, 0.52734375), which places the
				// screen-sized region in the centre of the texture.
				float rt = rsc.x / this.renderTexture.width;
				
				//リソースはコピー直したカメラ自身を対象
				cameraComponent.rect = new Rect (
					(1 - rt) * 0.5f,
					(1 - p * rt) * 0.5f,
					rt,
					p * rt
				);

				cameraComponent.allowHDR = false;

				this.renderCamera [camListLength] = cameraComponent;
				camListLength++;
			}
			//最終描画用
			this.renderCamera [camListLength] = MakeCamera (camListLength, Camera.main);
			this.renderCamera [camListLength].orthographicSize = orthographicSize;

			if (this.renderTexture != null) {
				this.renderCamera [camListLength].aspect = (float)this.renderTexture.width / (float)this.renderTexture.height;
			} else {
				this.renderCamera [camListLength].aspect = 1;
			}
			// The first camera clears to opaque black and the others clear only depth, so their
			// output layers on top in order.
			this.renderCamera [0].clearFlags = CameraClearFlags.SolidColor;
			this.renderCamera [0].backgroundColor = new Color (0, 0, 0, 1);

			if (this.renderCamera.Length > 1) {
				for (int i = 1; i < this.renderCamera.Length; i++) {
					this.renderCamera [i].clearFlags = CameraClearFlags.Depth;
				}
			}
			this.renderCamera [camListLength].rect = new Rect (0, 0, 1, 1);
			// For a camera at z=-10 and near=1, the near plane is 10 + (-1) = 9.
			this.renderCamera [camListLength].nearClipPlane = -this.cameraObject [camListLength].transform.position.z + -near;
			this.renderCamera [camListLength].farClipPlane = 10000f;
			return this.renderCamera;

		}

		/// <summary>
		/// Reuses the Camera component on the object if one exists, then copies src's settings and
		/// position.
		/// </summary>
		private Camera MakeCamera (int index, Camera src)
		{
			Camera cameraComponent = this.cameraObject [index].GetComponent<Camera> ();
			//カメラがなければ追加
			if (cameraComponent == null) {
				cameraComponent = this.cameraObject [index].AddComponent<Camera> ();
			}
			//カメラをコピー
			cameraComponent.CopyFrom (src);
			this.cameraObject [index].transform.position = src.transform.position;
			cameraComponent.enabled = true;
			cameraComponent.allowHDR = false;
			return cameraComponent;
		}

		/// <summary>
		/// Indexes renderCamera in the same filtered order CreateRenderCamera used, so it assumes
		/// the displayed set has not changed since then. The final camera is not updated.
		/// </summary>
		protected void UpdateCamera ()
		{
			int index = 0;
			foreach (CsCamera cameraData in KeyManager<CameraManager, CsCamera>.Instance.Values) {
				//レンダリング結果のカメラは除外
				if (cameraData is CsRenderCamera) {
					continue;
				}

				//カメラの画面表示がOFFなら何もしない
				bool update;
				cameraData.GetUpdateDisplay (out update);
				if (!update) {
					continue;
				}

				this.renderCamera [index].transform.position = cameraData.CameraGameObject.transform.position;
				this.renderCamera [index].transform.localScale = cameraData.CameraGameObject.transform.localScale;
				this.renderCamera [index].transform.rotation = cameraData.CameraGameObject.transform.rotation;
				index++;
			}
		}

		/// <summary>
		/// The next CreateRenderCamera then builds all camera objects from scratch.
		/// </summary>
		public void ResetRenderCameta ()
		{
			if (this.cameraObject != null) {
				foreach (GameObject go in this.cameraObject) {
					GameObject.Destroy (go);
				}
			}
			this.cameraObject = null;
			this.renderCamera = null;
		}

	}
}
