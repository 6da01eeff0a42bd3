/*
 * Hosts one pooled Unity VideoPlayer on its own GameObject, which is created inactive under the
 * manager and is moved under a Player's owner while in use and back when freed. It also holds
 * display settings (blend factors, mask texture, color, size), which ResetParam returns to
 * defaults, and flags when the mesh needs rebuilding.
 */
using UnityEngine;
using UnityEngine.Video;


namespace DalraDor.Video
{
	public class PlayerGameObject: MonoBehaviour
	{
		public VideoPlayer VideoPlayer { get; private set; } = null!;

		/// <summary>
		/// Called once by the manager right after creation; the index matches this object's
		/// position in the pool.
		/// </summary>
		public void Initialize(int index)
		{
			PlayerIndex = index;
			gameObject.name = string.Format("Player : {0}", PlayerIndex);
		}

		private int PlayerIndex;

		public void ResetParam()
		{
			isUpdateMesh = false;
			useVideoSize = true;
			blendMode = CsPlaneBase.BlendMode.Normal;
			Color = new Color32(255, 255, 255, 255);
			plSize = new Vector2Int(640, 360);
		}

		private bool useVideoSize = true;

		private GameObject ParentGameObject = null!;
		private bool isDisp = true;

		/// <summary>
		/// A non-null parent activates this object; null moves it back under the manager and
		/// deactivates it, or does nothing if no manager instance exists. Passing false to
		/// SetParent keeps the local transform rather than the world position.
		/// </summary>
		public void SetParentGameObject(GameObject go)
		{
			bool needActive = go != null;
			if (go == null)
			{
				if (VideoPlayerManager.Instance == null)
					return;
				go = VideoPlayerManager.Instance.gameObject;
			}
			ParentGameObject = go;
			gameObject.transform.SetParent(ParentGameObject.transform, false);
			gameObject.SetActive(needActive);
		}

		private RenderTexture renderTexture = null!;

		private Texture maskTexture = null!;

		/// <summary>
		/// Points the VideoPlayer's material output at the owner's MeshRenderer, so the player's
		/// OwnerGameObject must be set first; null clears the target.
		/// </summary>
		internal void AttachPlayer(Player player)
		{
			if (player == null)
			{
				VideoPlayer.targetMaterialRenderer = null;
				return;
			}
			
			VideoPlayer.targetMaterialRenderer = player.OwnerGameObject.MeshRenderer;

		}
		#region MonoBehaviour

		/// <summary>
		/// Parks the object under the manager, inactive, and adds the VideoPlayer with playOnAwake
		/// off, so nothing plays before Play.
		/// </summary>
		protected void Awake()
		{
			SetParentGameObject(null);
			VideoPlayer = gameObject.AddComponent<VideoPlayer>();
			VideoPlayer.playOnAwake = false;
			return;
		}

		protected void Start()
		{
			ResetParam();
		}

		int preDispCounter = 0;

		#endregion


		internal void Play()
		{
			VideoPlayer.Play();
			preDispCounter = 2;
		}

		private bool isUpdateMesh = false;
		public void SetUpdateMesh()
		{
			isUpdateMesh = true;
		}

		private CsPlaneBase.BlendMode blendMode;

		public void SetDisplay(bool disp)
		{
			isDisp = disp;
		}

		// MaskImage
		public void SetMaskTexture(Texture2D mask)
		{
			// This component takes ownership of the mask: the previous one is destroyed when it is
			// replaced.
			if (maskTexture != null)
				Destroy(maskTexture);

			maskTexture = mask;

			isUpdateMesh = true;
		}

		public void SetBlendMode(CsPlaneBase.BlendMode mode)
		{
			float SrcFactor;
			float DstFactor;
			// Maps each mode to the Unity blend factors written to the shader's _SrcFactor and
			// _DstFactor. For example, Add1 gives SrcAlpha and One for an additive blend, Multiple
			// gives Zero and SrcColor, and unknown modes fall back to Normal's SrcAlpha and
			// OneMinusSrcAlpha. Only materials already in Materials are updated.
			switch (mode)
			{
				case CsPlaneBase.BlendMode.Normal: SrcFactor = (float)UnityEngine.Rendering.BlendMode.SrcAlpha; DstFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha; break;
				case CsPlaneBase.BlendMode.Add1: SrcFactor = (float)UnityEngine.Rendering.BlendMode.SrcAlpha; DstFactor = (float)UnityEngine.Rendering.BlendMode.One; break;
				case CsPlaneBase.BlendMode.Add2: SrcFactor = (float)UnityEngine.Rendering.BlendMode.One; DstFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha; break;
				case CsPlaneBase.BlendMode.Multiple: SrcFactor = (float)UnityEngine.Rendering.BlendMode.Zero; DstFactor = (float)UnityEngine.Rendering.BlendMode.SrcColor; break;
				case CsPlaneBase.BlendMode.Inversion: SrcFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusDstColor; DstFactor = (float)UnityEngine.Rendering.BlendMode.Zero; break;
				case CsPlaneBase.BlendMode.Double: SrcFactor = (float)UnityEngine.Rendering.BlendMode.DstColor; DstFactor = (float)UnityEngine.Rendering.BlendMode.One; break;
				default: SrcFactor = (float)UnityEngine.Rendering.BlendMode.SrcAlpha; DstFactor = (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha; break;
			}
			foreach (var mat in Materials)
			{
				mat.SetFloat("_SrcFactor", SrcFactor);
				mat.SetFloat("_DstFactor", DstFactor);
			}
			blendMode = mode;
		}


		private System.Collections.Generic.List<Vector3> Vertices = new System.Collections.Generic.List<Vector3>();
		private System.Collections.Generic.List<Vector2> UVs = new System.Collections.Generic.List<Vector2>();

		public System.Collections.Generic.List<Material> Materials = new System.Collections.Generic.List<Material>();

		private Color32 Color = new Color32(255, 255, 255, 255);

		private Vector2Int plSize = new Vector2Int(640, 360);
	}
}
