/*
 * Wraps one VRAM surface. Initialize creates a VramGameObject under the global VRAM root and a
 * "Cameras" child for its tiles, then registers this object with WorldMapManager. Size and
 * world-map position are passed on to the VramGameObject, which splits the surface into camera
 * tiles. SetPlane checks a plane's rectangle against the VRAM size before mapping it onto those
 * tiles. Update lets flagged tiles render, and Dispose destroys the game object.
 */
using System.Collections.Generic;
using DalraDor.Motion;
using DalraDor.Status;
using UnityEngine;

#nullable enable

namespace DalraDor
{
	public class CsVram : CsLayerBase, IKeyName
	{
		public VramGameObject VramGameObject { get; private set; }

		public GameObject CameraBaseGameObject { get; private set; }

		public Vector2Int VramSize { get; private set; } = Vector2Int.zero;

        public Vector2Int VramPosition { get; private set; } = Vector2Int.zero;

		public CsVram()
		{
		}

		public override void Dispose()
		{
			if (isDispose == false)
			{
				DestroyObject();
			}
        }

		~CsVram()
		{
			Dispose();
		}

		//IKeyName。
		public void UpdateKeyName(string keyName)
		{
			KeyName = keyName;
			if (VramGameObject != null)
			{
				VramGameObject.gameObject.name = "VRAM : " + KeyName;
			}
		}

		public override void Update()
		{
			// Requires Initialize to have run, since VramGameObject is not null-checked here.
			VramGameObject.UpdateCamera();
		}

		public void SetVramSize(Vector2Int? size = null)
		{
			// Passing null keeps the stored size, so a size set before Initialize is applied when
			// Initialize calls this with null.
			VramSize = size ?? VramSize;
			VramGameObject?.SetVramSize(VramSize);
        }

		public void SetVramPosition(Vector2Int? pos = null)
		{
			VramPosition = pos ?? VramPosition;
		}
		
        public void OnChangeWorldMap(WorldMapArea area)
        {
			VramGameObject.SetWorldMapPosition(area.Min);
        }
        
        public void SetBackgroundColor(Color32 col)
        {
            if(VramGameObject != null)
            {
                VramGameObject.SetBackgroundColor(col);
            }
		}

		public void Initialize()
		{
			var cs = DalraDor.Instance;

			//ターゲットのゲームオブジェクトを作成。
			BaseGameObject = cs.VramGameObject.CreateChild();
			VramGameObject = BaseGameObject.AddComponent<VramGameObject>();
			VramGameObject.Initialize(this);

			// The camera parent must exist before SetVramSize, because building tiles creates each
			// camera as a child of CameraBaseGameObject.
			CameraBaseGameObject = BaseGameObject.CreateChild();
			CameraBaseGameObject.name = "Cameras";

            SetVramSize(null);

            //管理に追加。
            WorldMapManager.Instance.Vram.Add(this);
		}

		private void DestroyObject()
		{
			if(VramGameObject != null)
			{
				var gameObject = VramGameObject.gameObject;
				Object.Destroy(gameObject);
			}
		}

		public bool SetPlane(CsPlane plane, Vector2Int position, Vector2Int size)
		{
			// Limit is an exclusive corner clamped to the VRAM size. For example, with a 512x512
			// VRAM, position (400,0) and size (256,64) give limit (512,64).
			Vector2Int limit = position + size;
			limit.x = Mathf.Min(limit.x, VramSize.x);
			limit.y = Mathf.Min(limit.y, VramSize.y);

			// A start outside the clamped area is rejected, and so is an empty size: position
			// (600,0) on a 512-wide VRAM gives limit.x 512, which fails.
			if (position.x < 0 || position.x >= limit.x
				|| position.y < 0 || position.y >= limit.y)
			{
                return false;
			}

			return VramGameObject.SetPlane(plane, position, limit);
		}

        public void InvallidateVramRect(CsPlane plane, IList<RectInt> rects)
        {
            VramGameObject?.InvalidateVramRect(plane, rects);
        }

		public void ImmediatelyUpdate()
		{
			VramGameObject?.ImmediatelyUpdate();
		}
    }
}
