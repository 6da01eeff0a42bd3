/*
 * Renders one tile of a VRAM surface into its own RenderTexture through an orthographic camera.
 * SetOffsetAndSize stores the tile's rectangle and moves the camera to its center. Initialize then
 * builds the texture and camera. OnPostRender switches the object off after each render, so the
 * tile is drawn again only when VramGameObject reactivates it. A debug path copies the texture
 * into a Texture2D shown on a sprite.
 */
using UnityEngine;

#nullable enable

namespace DalraDor
{
	public class VramCamera : MonoBehaviour
	{
		private bool debugFlag = false;

        private Vector2Int VramCameraOffset = Vector2Int.zero;
        private Vector2Int VramCameraSize = Vector2Int.zero;
		private VramGameObject OwnerGameObject;

		public Texture2D Texture { get; private set; }

		public RenderTexture RenderTexture { get; private set; }

		public Camera Camera { get; private set; }

		private GameObject TestGameObject;
		private SpriteRenderer TestSpriteRenderer;
		private Sprite TestSprite;

        void Awake()
		{
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			// Debug only: reads the RenderTexture back into Texture, then restores the previously
			// active render target.
			if(debugFlag)
			{
				var oldTexture = RenderTexture.active;
				RenderTexture.active = RenderTexture;
				Texture.ReadPixels(new Rect(0, 0, RenderTexture.width, RenderTexture.height), 0, 0);
				Texture.Apply();
				RenderTexture.active = oldTexture;
			}
		}

		void OnPostRender()
		{
			// Deactivating after a render stops this camera until it is reactivated, so each
			// reactivation produces one render.
			gameObject.SetActive(false);
		}

		void OnDestroy()
		{
		}

		public void Initialize(VramGameObject vram)
		{
            OwnerGameObject = vram;

            InitializeCamera();
			
            //テスト用。
            if (debugFlag)
			{
                // Created after InitializeCamera, because it takes its dimensions from the
                // RenderTexture.
                Texture = new Texture2D(RenderTexture.width, RenderTexture.height, TextureFormat.ARGB32, false, false);

				TestGameObject = gameObject.CreateChild();
				TestGameObject.transform.localPosition = new Vector3(0.0f, -4096.0f, 0.0f);
				TestSpriteRenderer = TestGameObject.AddComponent<SpriteRenderer>();
				Rect rect = new Rect(0, 0, 256, 256);
				Vector2 pivot = new Vector2(0, 0);
				TestSprite = Sprite.Create(Texture, rect, pivot, 1.0f, 0);
				TestSpriteRenderer.sprite = TestSprite;
			}
		}

		private void InitializeCamera()
		{
			if (RenderTexture == null || RenderTexture.width != VramCameraSize.x || RenderTexture.height != VramCameraSize.y)
			{
				// The texture takes the tile size, so SetOffsetAndSize must come before
				// Initialize; it is recreated whenever the tile size changes.
				if (RenderTexture != null)
				{
					RenderTexture.Release();
					Destroy(RenderTexture);
				}
				RenderTexture = new RenderTexture(VramCameraSize.x, VramCameraSize.y, 24);
				RenderTexture.Create();
			}

			Camera = gameObject.GetComponent<Camera>();
			if (Camera == null)
			{
				Camera = gameObject.AddComponent<Camera>();
			}

			Camera.targetTexture = RenderTexture;
			Camera.orthographic = true;
			// Half the tile edge: with TextureSize 256, the camera covers 256 units vertically.
			Camera.orthographicSize = OwnerGameObject.TextureSize / 2;//レンダリングする範囲。
			Camera.clearFlags = CameraClearFlags.SolidColor;
			// Clears to transparent, so areas with nothing drawn stay see-through.
			Camera.backgroundColor = new Color32(0, 0, 0, 0);
			Camera.nearClipPlane = -1;
			Camera.cullingMask = 0xFF;
			Camera.allowHDR = false;
			Camera.allowMSAA = false;
		}

		public void DisableCamera()
		{
		}

		public void SetBackgroundColor(Color32 col)
		{
			Camera.backgroundColor = col;
		}

        public void SetOffsetAndSize(ref Vector2Int offset, ref Vector2Int size)
        {
            VramCameraOffset = offset;
            VramCameraSize = size;
			ChangePosition();
        }

        public void ChangePosition()
        {
			// Centers the camera on its tile and negates y, because VRAM rows grow downward.
			// Example: offset (512,256) and size (88,44) give (556,278), stored as (556,-278).
			Vector3 pos = (Vector2)VramCameraOffset;
			pos.x += VramCameraSize.x / 2;
            pos.y += VramCameraSize.y / 2;
			pos.y = -pos.y;
			transform.localPosition = pos;
        }
    }
}
