/*
 * Keeps a cursor position in game code and moves it to a target in straight-line steps, one per
 * Update, over a given number of frames. ToPosition starts a move from the current Position and
 * clamps the target into its area. ChangePosition retargets, using the last area given. The hWnd
 * arguments are not used.
 */
using System;
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// カーソルを指定フレームかけて目的の位置へ動かす
	/// 動かすウインドウ (hWnd) が無い環境なので、カーソルの位置を保持する
	/// </summary>
	public class MoveCursorGameObject : MonoBehaviour
	{
		public Vector2 Position { get; private set; }

		private Vector2 from;
		private Vector2 to;
		private Rect area;
		private int moveFrame;
		private int count;
		private bool moving;

		/// <summary>
		/// 今の位置から position (area の中に収める) へ frame フレームかけて動かす
		/// </summary>
		public void ToPosition(IntPtr hWnd, Vector2 position, int frame, Rect area)
		{
			this.area = area;
			from = Position;
			to = Clamp(position);
			moveFrame = frame;
			count = 0;
			moving = true;
			if (frame <= 0)
			{
				Position = to;
				moving = false;
			}
		}

		public bool IsMoving()
		{
			return moving;
		}

		/// <summary>
		/// 移動先を変える。止まっているときはその位置にする
		/// </summary>
		public void ChangePosition(IntPtr hWnd, Vector2 position)
		{
			to = Clamp(position);
			if (!moving)
			{
				Position = to;
			}
		}

		private Vector2 Clamp(Vector2 position)
		{
			if (area.width <= 0 || area.height <= 0)
			{
				return position;
			}
			return new Vector2(Mathf.Clamp(position.x, area.xMin, area.xMax), Mathf.Clamp(position.y, area.yMin, area.yMax));
		}

		private void Update()
		{
			if (!moving)
			{
				return;
			}
			count++;
			// With moveFrame 4, t goes 0.25, 0.5, 0.75, 1, so the final step lands exactly on the
			// target.
			var t = (float)count / moveFrame;
			Position = new Vector2(Mathf.Lerp(from.x, to.x, t), Mathf.Lerp(from.y, to.y, t));
			if (count >= moveFrame)
			{
				moving = false;
			}
		}
	}
}
