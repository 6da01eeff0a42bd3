/*
 * Splits a VRAM surface into a grid of fixed-size tiles, each drawn by one VramCamera into its own
 * RenderTexture. CreateVram lays out or reuses cameras whenever the size changes and marks every
 * tile dirty. InvalidateVramRect marks the tiles that overlap changed rectangles, and UpdateCamera
 * reactivates them so each renders once. SetPlane cuts a plane's rectangle at tile boundaries and
 * hands each piece, with its tile's texture, to the plane's render object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable

namespace DalraDor
{
	public class VramGameObject : MonoBehaviour
	{
		/// <summary>
		/// Edge length of one tile. The mask arithmetic in SetPlane depends on it being a power of
		/// two, as 256 is.
		/// </summary>
		public int TextureSize { get; private set; } = 256;

		private CsVram OwnerVram;

		private Vector2Int VramSize = Vector2Int.zero;

		//現在のカメラ、格納用のリスト。
		private List<VramCamera> VramCameras = new List<VramCamera>();

		/// <summary>
		/// One dirty flag per tile in use, in row-major order matching VramCameras.
		/// </summary>
		private List<bool> InvalidateCameras = new List<bool>();

		private int VramColmns;

		private int VramRows;

		public void Initialize(CsVram csVram)
		{
			OwnerVram = csVram;
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void SetVramSize(Vector2Int size)
		{
			// An unchanged size keeps the current tiles and flags.
			if (VramSize == size)
			{
				return;
			}

			VramSize = size;

			CreateVram();
		}
        
		private void ClearVramCamera()
		{
		}

		private VramCamera AddVramCamera()
		{
			var gameObj = OwnerVram.CameraBaseGameObject.CreateChild();
			return gameObj.AddComponent<VramCamera>();
		}

        private void CreateVram()
        {
			int index = 0;
            Vector2Int size = Vector2Int.zero;
            Vector2Int position = Vector2Int.zero;

            // Rounds up to whole tiles. For example, 600x300 with 256 gives 3 columns and 2 rows,
            // and the last tiles are 88 wide and 44 high.
            VramColmns = (VramSize.x + (TextureSize - 1)) / TextureSize;
            VramRows = (VramSize.y + (TextureSize - 1)) / TextureSize;

            for (int row = 0; row < VramRows; row++)
            {
                position.y = row * TextureSize;
                size.y = Math.Min(TextureSize, VramSize.y - position.y);

                for (int column = 0; column < VramColmns; column++)
                {
                    position.x = column * TextureSize;
                    size.x = Math.Min(TextureSize, VramSize.x - position.x);

					VramCamera camera = null;
					// Existing cameras are reused in order, and new ones are created only when the
					// grid grows.
					if (index < VramCameras.Count)
					{
						camera = VramCameras[index];
					}
					else
					{
						camera = AddVramCamera();
						VramCameras.Add(camera);
					}

					camera.SetOffsetAndSize(ref position, ref size);
                    camera.Initialize(this);

                    camera.gameObject.name = string.Format("({0}, {1})-({2}, {3})"
                    , position.x, position.y, position.x + size.x - 1, position.y + size.y - 1);

                    index++;
                }
            }

            // Every tile in the new layout starts dirty, so it renders once.
            CreateInvalidate(index);

            // Surplus cameras from a larger earlier layout fall outside the flag list, so
            // UpdateCamera never reactivates them.
            while (index < VramCameras.Count)
			{
				VramCameras[index++].DisableCamera();
			}
        }

		public void SetWorldMapPosition(Vector3 position)
		{
			transform.position = position;
			foreach(var item in VramCameras)
			{
				item.ChangePosition();
			}
        }

        public bool SetPlane(CsPlane plane, Vector2Int position, Vector2Int limit)
        {
			var VramRect = plane.PlaneRenderGameObject;

			// With 256, mask is 255. AND with mask gives the offset inside a tile, and AND with
			// invMask rounds down to a tile boundary.
			int mask = TextureSize - 1;
			int invMask = ~(mask);

            Vector2Int dstPos = Vector2Int.zero;
            Vector2Int size = Vector2Int.zero;
			Vector2Int texturePos = Vector2Int.zero;

			//グラフィックの作成。
			VramRect.ClearVramTexture();

			//テクスチャを作っていく。
			texturePos.y = position.y & (mask);
			// Example: position (300,100) and limit (600,300) yield pieces in tile (1,0) at offset
			// (44,100) with size 212x156, tile (2,0) 88 wide, and then a second row 44 high.
			for (dstPos.y = position.y; dstPos.y < limit.y;)
			{
				int row = dstPos.y / TextureSize;
				size.y = Math.Min(TextureSize - texturePos.y, limit.y - dstPos.y);

				texturePos.x = position.x & (mask);
				for (dstPos.x = position.x; dstPos.x < limit.x;)
				{
					int column = dstPos.x / TextureSize;
					size.x = Math.Min(TextureSize - texturePos.x, limit.x - dstPos.x);

					//作らないとダメ。
					int index = VramColmns * row + column;
					TextureArea area = new TextureArea(VramCameras[index].RenderTexture);
					area.SetArea(TextureSize, texturePos, size);
					Vector2Int offset = dstPos - position;
					
					VramRect.AddVramTexture(offset, size, ref area);
					
					texturePos.x = 0;
					// Jumps to the start of the next tile. For example, 300 becomes 556, then 512
					// after masking.
					dstPos.x = ((dstPos.x + TextureSize) & invMask);
				}

				texturePos.y = 0;
				dstPos.y = ((dstPos.y + TextureSize) & invMask);
			}

            return true;
        }

        private void CreateInvalidate(int size)
        {
            InvalidateCameras = new List<bool>();
            for (int i = 0; i < size; i++)
            {
                InvalidateCameras.Add(true);
            }
        }

        private void ClearInvalidate()
        {
            for (int i = 0; i < InvalidateCameras.Count; i++)
            {
                InvalidateCameras[i] = false;
            }
        }

        public void UpdateCamera()
        {
            // Reactivated cameras render on the next frame, and OnPostRender turns them off again.
            int camCount = InvalidateCameras.Count;
            for (int i = 0; i < camCount; i++)
            {
                if (InvalidateCameras[i])
                {
                    VramCameras[i].gameObject.SetActive(true);

                    InvalidateCameras[i] = false;
				}
			}
        }

        public void InvalidateVramRect(CsPlane plane, IList<RectInt> rects)
        {
            // There are no tiles before a size has been set.
            if (InvalidateCameras.Count == 0)
            {
                return;
            }

            var vramRect = plane.VramRect;
            foreach(var src in rects)
            {
				// Rectangles are in plane-local coordinates. Lower edges are clamped at 0 and
				// upper edges at the plane's VRAM extent, then the result is offset by the plane's
				// VRAM position.
				int x0 = vramRect.x + Math.Max(src.x, 0);
				int y0 = vramRect.y + Math.Max(src.y, 0);
				int x1 = vramRect.x + Math.Min(src.xMax, vramRect.xMax);
				int y1 = vramRect.y + Math.Min(src.yMax, vramRect.yMax);

                if (x0 < x1 && y0 < y1)
                {
                    InvalidateVramRect(x0, y0, x1, y1);
                }
            }
        }

		private void InvalidateVramRect(int x0, int y0, int x1, int y1)
		{
			// Turns exclusive pixel bounds into inclusive tile indices. For example, x 300..600
			// becomes tile columns 1..2, and y 10..20 becomes row 0.
			x0 /= TextureSize;
			y0 /= TextureSize;
			x1 = (x1 - 1) / TextureSize;
			y1 = (y1 - 1) / TextureSize;
			//カメラの数を超えるときは、対象外。
			if (x1 > VramColmns || y1 > VramRows)
			{
				return;
			}

			//y0 -> y1
			for (int top = y0; top <= y1; top++)
			{
				int index = top * VramColmns + x0;
				for (int left = x0; left <= x1; left++)
				{
					if(index >= 0 && InvalidateCameras.Count > index)
					{
						InvalidateCameras[index++] = true;
					}
				}
			}
		}

		public void SetBackgroundColor(Color32 col)
		{
            // The color is applied only to tiles currently flagged dirty.
            int camCount = InvalidateCameras.Count;
            for (int i = 0; i < camCount; i++)
            {
                if (InvalidateCameras[i])
                {
					VramCameras[i].SetBackgroundColor(col);
				}
            }
        }

		public void ImmediatelyUpdate()
		{
			foreach (var item in VramCameras)
			{
				// Renders the active cameras now instead of waiting for the frame's normal
				// rendering.
				if (item.Camera.gameObject.activeInHierarchy)
				{
					item.Camera.Render();
				}
			}
		}
    }
}
