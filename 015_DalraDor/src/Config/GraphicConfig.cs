/*
 * Holds window and display settings. The integer width and height are what JsonUtility saves,
 * while WindowSize is a non-serialized copy rebuilt after each load by OnAfterDeserialize. Reset
 * restores the linked default's size, sets the window flags to fixed values and rebuilds
 * WindowSize.
 */
using System;
using UnityEngine;

namespace DalraDor.Config
{
	/// <summary>
	/// グラフィック設定クラス
	/// </summary>
	public class GraphicConfig : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ウィンドウ幅
		/// </summary>
		[SerializeField]
		public int WindowWidth = 1280;

		/// <summary>
		/// ウィンドウ高さ
		/// </summary>
		public int WindowHeight = 720;

		/// <summary>
		/// フルスクリーンフラグ
		/// </summary>
		public bool FullScreen;

		/// <summary>
		/// ウィンドウを常に上に表示フラグ
		/// </summary>
		public bool WindowTopmost;

		/// <summary>
		/// 非アクティブでも操作可能
		/// </summary>
		public bool OperateInactive = true;

		/// <summary>
		/// スリープ防止
		/// </summary>
		public bool PreventScreensaver;

		/// <summary>
		/// ウィンドウサイズ
		/// </summary>
		[NonSerialized]
		public Vector2 WindowSize = new Vector2(1280, 720);

		/// <summary>
		/// Private and without SerializeField, so JsonUtility leaves it out of the JSON; it is
		/// filled only by SetDefault.
		/// </summary>
		private GraphicConfig DefaultConfing;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			this.WindowSize.x = WindowWidth;
			this.WindowSize.y = WindowHeight;
		}

		public void SetDefault(GraphicConfig defaultValue)
		{
			this.DefaultConfing = defaultValue;
		}

		public void Reset()
		{
			if (this.DefaultConfing != null)
			{
				this.WindowWidth = DefaultConfing.WindowWidth;
				this.WindowHeight = DefaultConfing.WindowHeight;
			}
			this.WindowTopmost = false;

			this.OperateInactive = true;
			this.PreventScreensaver = false;

			// Reused here to rebuild WindowSize from the width and height just set.
			OnAfterDeserialize();
		}
	}
}
