/*
 * Gives a graphic-type layer an invisible hit region. The region is a bare GameObject carrying a
 * BoxCollider, whose size SetSize sets and whose transform UpdateStatus copies from the layer's
 * status. The constructor builds the object, OnChangeParent reparents it under the parent layer's
 * object, and Dispose or the finalizer destroys it. Unity objects must be destroyed on the main
 * thread, so the finalizer defers Dispose through the synchronization context captured at
 * construction.
 */
using System;
using UnityEngine;

namespace DalraDor
{
	using File;
	using MessagePack;

	public class CsButtonPlane : CsLayerBase
	{
		/// <summary>
		/// Last size passed to SetSize; it is only used to size the collider.
		/// </summary>
		private Vector2 plSize = new Vector2(0.0F, 0.0F);
		/// <summary>
		/// Captured on the thread that constructs the instance; if that thread has no context this
		/// is null and the finalizer does nothing.
		/// </summary>
		private readonly System.Threading.SynchronizationContext mainContext = System.Threading.SynchronizationContext.Current;

		//============================================================
		// 初期化
		//============================================================
		public CsButtonPlane()
		{
			LayerType = LayerType.Graphic;
			LayerId = new CsLayerId(this, -1);
			Initialize();
		}
		private void Initialize()
		{
			VisualStatusSet.Clear();

			BaseGameObject = new GameObject();
			// The collider starts centred on the object's origin and keeps the component's default
			// size until SetSize runs.
			BaseGameObject.AddComponent<BoxCollider>().center = Vector3.zero;

		}
		public override void Dispose()
		{
			if (isDispose == false)
			{
				DestroyObject();
			}
			base.Dispose();
		}
		~CsButtonPlane()
		{
			// Unity objects may only be destroyed on the main thread.
			if (isDispose == false && mainContext != null)
			{
				mainContext.Post(_ => Dispose(), null);
			}
		}
		private void DestroyObject()
		{
			UnityEngine.Object.Destroy(BaseGameObject);
			BaseGameObject = null;
		}
		protected override void OnChangeParent(CsLayerBase parentLayer)
		{
			base.OnChangeParent(parentLayer);
			if (BaseGameObject != null && parentLayer.BaseGameObject != null)
			{
				// Passing false keeps the local position, rotation and scale, so values already
				// written by UpdateStatus still read as offsets from the new parent.
				BaseGameObject.transform.SetParent(parentLayer.BaseGameObject.transform, false);
			}
		}

		//============================================================
		// 新モーション
		//============================================================
		public override bool SetMotion(string[] param)
		{
			return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
		}

		//============================================================
		// 状態更新
		//============================================================
		public override void UpdateStatus()
		{
			// GameObject状態更新
			var go = BaseGameObject.transform;
			// Shift is added straight to Position with no axis flip, unlike the capture and color
			// planes.
			go.localPosition = Status.Position + Status.Shift;
			go.rotation = Status.Quaternion;
			go.localScale = Status.Scale;
			base.UpdateStatus();
		}
		/// <summary>
		/// リージョン設定
		/// </summary>
		/// <param name="size"></param>
		public void SetSize(Vector2 size)
		{
			plSize = size;
			// Regionを変更する
			var cl = BaseGameObject.GetComponent<BoxCollider>();
			if (cl != null)
			{
				// The Vector2 widens to a Vector3 with z = 0, so a size of (200, 80) gives a
				// collider 200 by 80 and flat in depth.
				cl.size = plSize;
			}
		}
		/// <summary>
		/// コライダ取得
		/// </summary>
		/// <returns></returns>
		public BoxCollider GetCollider()
		{
			if (BaseGameObject != null)
			{
				return BaseGameObject.GetComponent<BoxCollider>();
			}
			// Returns null once DestroyObject has cleared the GameObject.
			return null;
		}
		/// <summary>
		/// 名前設定
		/// </summary>
		public override void SetName(string name)
		{
			if (BaseGameObject != null)
			{
				BaseGameObject.name = name;
			}
		}
	}
}
