/*
 * Holds the player's presentation settings, such as cursor behaviour and effect skips, in a form
 * JsonUtility serializes; the serialization callbacks do nothing. A live instance is linked
 * through SetDefault to a packaged default instance, and Reset copies selected fields from that
 * default.
 */
using System;
using UnityEngine;
using DalraDor.Save;

namespace DalraDor.Config
{
	/// <summary>
	/// 演出設定クラス
	/// </summary>
	public class EffectConfig : ISerializationCallbackReceiver
	{
		/// <summary>
		/// マウスの自動移動
		/// </summary>
		[SerializeField]
		public bool CursorAutoMove = true;

		/// <summary>
		/// マウスの自動非表示
		/// </summary>
		public bool CursorAutoHide = true;

		/// <summary>
		/// マウスを自動的に非表示にするまでの時間
		/// </summary>
		public float CursorAutoHideTime = 5.0f;

		/// <summary>
		/// マウスを自動的に移動する時間
		/// </summary>
		public int CursorAutoMoveTime = 10;

		/// <summary>
		/// 画面効果スキップフラグ
		/// </summary>
		public bool SkipScreenEffect;

		/// <summary>
		/// 描画効果スキップフラグ
		/// </summary>
		public bool SkipDrawEffect;

		/// <summary>
		/// ドラマチックモードフラグ
		/// </summary>
		public bool EnableDramaticMode;

        /// <summary>
        /// NonSerialized keeps the default reference out of the saved JSON, and it is set only at
        /// run time by SetDefault.
        /// </summary>
        [NonSerialized]
        private EffectConfig DefaultConfing;

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }

        public void SetDefault(EffectConfig defaultValue)
        {
			DefaultConfing = defaultValue;
		}

		public void Reset()
		{
			// Without a linked default, Reset changes nothing.
			if (DefaultConfing != null)
			{
				CursorAutoMove = DefaultConfing.CursorAutoMove;
				CursorAutoHide = DefaultConfing.CursorAutoHide;

				SkipScreenEffect = DefaultConfing.SkipScreenEffect;
				EnableDramaticMode = DefaultConfing.EnableDramaticMode;
			}
		}
	}
}
