/*
 * Renders the mask view into its own texture. Awake creates a square render texture and an
 * orthographic camera that targets it. SetDraw and SetWipe activate the object, and OnPostRender
 * deactivates it once the camera has rendered, so each activation yields one rendered frame.
 * Initialize records the owning CsMask.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Profiling;
using UnityEngine.Playables;

namespace DalraDor
{
	public class MaskCameraGameObject : MonoBehaviour
	{
		//============================================================
		// プロパティ
		//============================================================
		public RenderTexture RenderTexture { get; private set; }
		public Camera Camera { get; private set; }

		//============================================================
		// メンバー
		//============================================================
		public CsMask Owner { get; private set; }
		/// <summary>
		/// Read in Awake, so changing it after the component is added does not resize the existing
		/// texture.
		/// </summary>
		public int TextureSize = 2048;
		private SystemData SystemData = SingletonClass<SystemData>.Instance;

		//============================================================
		// 通常処理
		//============================================================
		void Awake()
		{
			InitializeCamera();
		}

		void Start()
        {
		}

        //============================================================
        // プロパティ
        //============================================================
        public void Initialize(CsMask owner)
		{
			Owner = owner;
		}

		private void InitializeCamera()
		{
			if (RenderTexture == null)
			{
				// Square color texture with a 24-bit depth buffer, created only once.
				RenderTexture = new RenderTexture(TextureSize, TextureSize, 24);
				RenderTexture.Create();
			}
			Camera = gameObject.AddComponent<Camera>();
			Camera.targetTexture = RenderTexture;
			Camera.orthographic = true;
			// Half the screen height, so the view spans the full screen height; a 720-pixel-high
			// screen gives 360.
			Camera.orthographicSize = SystemData.ScreenResolution.y / 2;
			Camera.clearFlags = CameraClearFlags.Color;
			// Clears to fully transparent black on each render.
			Camera.backgroundColor = new Color32(0, 0, 0, 0);
			Camera.nearClipPlane = 0;
			Camera.farClipPlane = 10000f;
		}

		public void SetDraw()
		{
			gameObject.SetActive(true);
		}

		public void SetWipe()
		{
			gameObject.SetActive(true);
		}

		//============================================================
		// 毎フレーム動作
		//============================================================
		void Update()
		{
		}

		void OnPostRender()
		{
			// Switching off after rendering stops the camera until SetDraw or SetWipe turns it on
			// again.
			gameObject.SetActive(false);
		}
	}
}
