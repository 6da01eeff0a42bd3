/*
 * Shows a point value as a floating number that rises and fades in at the place of a hit. Each
 * AddPoint builds a Node that splits the value into decimal digits, one mesh per digit from the
 * main image, and registers those meshes in the shared imgPacking. Update ages the nodes and
 * disposes those whose 0.5 seconds have run out, and at most ten nodes are alive at once.
 * Disposing a node releases its meshes from imgPacking again.
 */
using DalraDor;
using DalraDor.AddOn.MiniGameLP02;
using DalraDor.File;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.AddOn.MiniGameLP02
{
	public class UIPoint : UIBase
	{
		private AtxImage atxImage;
		private int pointCount = 0;
		/// <summary>
		/// Oldest node first.
		/// </summary>
		private List<Node> PointList = new List<Node>();

		const float basePriority = 30;

		public UIPoint(UIManager manager) : base(manager)
		{

		}

		public override void Initialize()
		{
			string imageName = $"{UIManager.mainImageName}";
			atxImage = uiManager.LoadImage(imageName);
		}

		public override void Dispose()
		{
			int i = 0;
			while (i < PointList.Count)
			{
				// Each node releases its meshes from imgPacking as it is disposed.
				PointList[i].Dispose();
				i++;
			}
			PointList.Clear();

		}

		public override void Update(float deltaTime)
		{
			int i = 0;
			while (i < PointList.Count)
			{
				bool enable = PointList[i].Update(deltaTime);
				if (enable == true)
				{
					i++;
				}
				else
				{
					// i is not advanced after a removal, because the next node has moved into slot
					// i.
					PointList[i].Dispose();
					PointList.RemoveAt(i);
				}
			}
		}

		public void AddPoint(int type, int point, Vector2 pos)
		{
			// Type 10 is drawn with type 3's digit images at the centre of a 1920 x 1080 screen.
			if (type == 10)
			{
				type = 3;
				pos.x = 1920/2;
				pos.y = 1080/2;
			}
			// The running pointCount, cycling through 0 to 9, gives each live number its own range
			// of mesh ids in imgPacking. It also returns to 0 in Reset.
			if (PointList.Count >= 10)
			{
				// Nodes share one lifetime and expire in the order they were added, so the ten
				// live nodes hold ten consecutive slots. Disposing the oldest frees the slot the
				// new node is about to take.
				PointList[0].Dispose();
				PointList.RemoveAt(0);
			}
			Node add = new Node(uiManager, type, point, atxImage, pos, pointCount);
			PointList.Add(add);
			pointCount = (pointCount + 1) % 10;
		}

		public override void SetAlpha(float alpha)
		{

		}

		public override void Reset()
		{
			int i = 0;
			while (i < PointList.Count)
			{
				PointList[i].Dispose();
				i++;
			}
			PointList.Clear();
			pointCount = 0;
		}

		private class Node
		{
			const float LifeTime = 0.5f;
			const float maxMoveUp = 50f;
			UIManager uiManager;
			CsGraphicMeshContainer[] image;
			int[] imgwidth;
			float life;
			int imageId;
			Vector2 basePos;

			/// <summary>
			/// Example: point 305 gives three digits and point 0 gives one digit showing 0.
			/// </summary>
			public Node(UIManager manager, int type, int point, AtxImage atx, Vector2 pos, int count)
			{
				uiManager = manager;
				basePos = pos;

				string imageName = $"{UIManager.mainImageName}";
				int num = point;
				int digit = 0;
				while (num > 0)
				{
					num /= 10;
					digit++;
				}
				if (digit == 0)
				{
					digit = 1;
				}
				image = new CsGraphicMeshContainer[digit];
				imgwidth = new int[digit];

				num = point;
				int size = 0;
				int height = 0;

				// Type 3 gives digit blocks 1300 to 1309, one for each digit value, drawn at
				// priority 1300.
				int imgId = (int)UIManager.ImgID.Point + type * 100;
				int priorityOffset = (int)UIManager.ImgPri.Point + type * 100;
				// Mesh id = 1000 + type*100 + count*10 + digit. Count stays below 10, so these ids
				// stay within the range of this type.
				imageId = imgId + (int)count * 10;

				for (int i = 0; i < digit; i++)
				{
					// i = 0 is the lowest digit, so for 305 the images hold 5, 0, 3 in that order.
					int n = num % 10;
					num /= 10;
					image[i] = new CsGraphicMeshContainer();

					image[i].enableStencil = false;
					image[i].ReadFile(atx, imageName, imgId + n);

					manager.imgPacking.AddMesh(imageId + i, priorityOffset, image[i]);

					Vector2 imgsize = manager.GetImageSize(imageName, imgId + n);
					imgwidth[i] = (int)imgsize.x;
					size += imgwidth[i];
					if (height < imgsize.y)
					{
						height = (int)imgsize.y;
					}
				}

				// Moves the top-left corner so the number is centred on pos; the integer halving
				// drops odd halves.
				pos.x -= size / 2;
				pos.y -= height / 2;

				Vector3 vec = Vector3.zero;
				vec.z = basePriority;

				// Placed from the highest digit rightward, so 305 reads left to right as 3, 0, 5.
				for (int i = digit - 1; i >= 0; i--)
				{
					image[i].Status.Position = pos;
					image[i].Status.Anchor = vec;
					pos.x += imgwidth[i];
				}
				life = LifeTime;
			}

			public bool Update(float deltaTime)
			{
				life -= deltaTime;
				if (life <= 0)
					return false;

				// Example: with life 0.4 the ratio is 0.2, alpha is 0.4, and y is basePos.y - 10;
				// from ratio 0.5 on the digits are fully opaque.
				float ratio = 1f - life / LifeTime;

				// Y comes from basePos, not from the centred y set in the constructor.
				float height = basePos.y - (maxMoveUp * ratio);

				Color color = Color.white;

				if (ratio < 0.5f)
				{
					color.a = ratio * 2f;
				}

				foreach (CsGraphicMeshContainer img in image)
				{
					Vector3 pos = img.Status.Position;
					pos.y = height;
					img.Status.Position = pos;
					img.Status.Color = color;
					img.UpdateStatus();
				}

				return true;
			}

			public void Dispose()
			{
				int i = 0;
				foreach (CsGraphicMeshContainer img in image)
				{
					// Releases the same ids that the constructor added, imageId + i.
					uiManager.imgPacking.RerelaseMesh(imageId + i);
					img.Dispose();
					i++;
				}
			}
		}
	}
}
