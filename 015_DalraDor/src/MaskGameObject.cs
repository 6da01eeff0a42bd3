/*
 * A CsMeshRenderer child of CsMask that holds vertex, UV and material lists. SetDraw and SetWipe
 * only reactivate its GameObject, and Awake and Update pass through to CsMeshRenderer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using DalraDor.Status;

namespace DalraDor
{
	public class MaskGameObject : CsMeshRenderer
	{
		//============================================================
		// メンバー
		//============================================================
		public CsMask Owner { get; private set; }
		private List<Vector3> Vertices = new List<Vector3>();
		private List<Vector2> UVs = new List<Vector2>();
		public List<Material> Materials = new List<Material>();

		//============================================================
		// 通常処理
		//============================================================
		protected override void Awake()
		{
			base.Awake();
		}

		//============================================================
		// プロパティ
		//============================================================
		public void Initialize(CsMask owner)
		{
			// Set by CsMask right after the component is added.
			Owner = owner;
		}

		//============================================================
		// 表示
		//============================================================
		public void SetDraw(float time)
		{
			// Reactivates the object so that it renders again.
			gameObject.SetActive(true);
		}

		public void SetWipe(float time)
		{
			gameObject.SetActive(true);
		}

		//============================================================
		// 毎フレーム動作
		//============================================================
		protected override void Update()
		{
			base.Update();
		}
	}
}
