/*
 * Gives scripts the Camera on the same GameObject and the current window size in pixels, read from
 * Screen.
 */
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// メインカメラに付けるコンポーネント
	/// </summary>
	public class AspectCamera : MonoBehaviour
	{
		public Camera GetCamera()
		{
			return GetComponent<Camera>();
		}

		/// <summary>
		/// 今のウインドウの大きさ
		/// </summary>
		public Vector2Int GetWindowSize()
		{
			return new Vector2Int(Screen.width, Screen.height);
		}
	}
}
