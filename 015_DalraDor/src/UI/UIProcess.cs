using UnityEngine;
using DalraDor.Script;
using DalraDor.Input;

namespace DalraDor.UI
{
	/// <summary>
	/// UIに関する共通処理を行うクラス
	/// </summary>
	public class UIProcess
	{
		public IObjectUI FocusUI { get; private set; }	// カーソル下のUI
		public IObjectUI TouchUI { get; private set; }	// タッチされている状態のUI

		/// <summary>
		/// Starting off-screen makes the first real position count as a move, so hit testing runs
		/// on the first frame.
		/// </summary>
		private Vector2 cursorPosition = new Vector2(-1, -1);
		private Vector2 oldCursorPosition = new Vector2(-1, -1);

		private bool isUpdatePosition;

		private bool isOldTouch = false;
		private bool isNewTouch = false;
		private InputButtonState touchState;

		private readonly LuaEventManager eventManager;

		public UIProcess()
		{
			eventManager = SingletonClass<LuaEventManager>.Instance;
		}


		/// <summary>
		/// 各UIの更新処理前に行う処理
		/// </summary>
		public void PrepareUpdate()
		{
			//フレーム開始時にストックしていたイベントをクリア
			eventManager.ClearStock();

		    UpdateInput();
			CheckCollision();
			CheckTouch();
		}

		/// <summary>
		/// 各UIマネージャーを更新する処理
		/// </summary>
		public void Update()
		{
			float deltaTime = Time.deltaTime;

			foreach (var manager in UIManager.Managers.Values)
			{
				manager.Update(deltaTime);
			}

			eventManager.StockCall();
		}

		/// <summary>
		/// 入力状況を確認する
		/// </summary>
		private void UpdateInput()
		{
			var inputMgr = SingletonClass<LayerInputManager>.Instance;

			// マウスカーソルの位置を確認
			var nowPosition = inputMgr.GetMousePosition();
			// Hit testing and drag deltas run only on frames where the cursor moved.
			isUpdatePosition = nowPosition != cursorPosition;
			if (isUpdatePosition)
			{
				oldCursorPosition = cursorPosition;
				cursorPosition = nowPosition;
			}

			// タッチの状態を確認
			isOldTouch = isNewTouch;
			isNewTouch = inputMgr.IsPress;
			// Now is this frame's press and Old is the previous frame's. Down, Up and Press are
			// read from these two bits.
			touchState = (isNewTouch ? InputButtonState.Now : 0) | (isOldTouch ? InputButtonState.Old : 0);
		}

		/// <summary>
		/// 当たり判定を確認する
		/// </summary>
		private void CheckCollision()
		{
			// マウスカーソルの位置更新がないなら処理飛ばす
			if (isUpdatePosition)
			{
				var position = cursorPosition;

				//当たり判定
				IObjectUI hit = null;
				var ray = SingletonMonoBehaviour<DalraDor>.Instance.Cameras["2D"].ScreenPointToRay(position);
				var rayHits = Physics.RaycastAll(ray);
				foreach (var rayHit in rayHits)
				{
					if (rayHit.transform.gameObject.GetComponent<CollisionComponentUI>() is CollisionComponentUI collisionComp)
					{
						hit = collisionComp.ParentObject;
						break;
					}
				}

				// カーソル下のUIを更新
				if (FocusUI != hit)
				{
					UpdateUI(hit);
				}
			}
		}

		/// <summary>
		/// カーソル下のUIを更新
		/// </summary>
		/// <param name="ui"></param>
		private void UpdateUI(IObjectUI ui)
		{
			FocusUI?.OnFocusLeave();
			FocusUI = ui;
			FocusUI?.OnFocusEnter();
		}


		/// <summary>
		/// Forgets a closing container's objects, so the next move or click goes to what is under the cursor.
		/// </summary>
		internal void Release(UIContainer container)
		{
			if (FocusUI?.ParentContainer == container) FocusUI = null;
			if (TouchUI?.ParentContainer == container) TouchUI = null;
		}

		/// <summary>
		/// タッチ状態の更新
		/// </summary>
		private void CheckTouch()
		{
			// A press with nothing under the cursor stocks "onCancel" with button -1.
			if (touchState.Down())
			{
				if(FocusUI != null)
				{
					FocusUI.OnTouchDown();
					TouchUI = FocusUI;
				}
				else
				{
					var e = eventManager.CreateButtonEvent(-1);
					eventManager.StockEvent("onCancel", e);
				}
			}
			// Releasing always clears TouchUI, even when nothing is under the cursor.
			if (touchState.Up())
			{
				FocusUI?.OnTouchUp();
				TouchUI = null;
			}

			if (isUpdatePosition)
			{
				// The move since the last recorded position goes to the UI pressed at touch-down,
				// not the one now under the cursor.
				var delta = cursorPosition - oldCursorPosition;
				if (touchState.Press())
				{
					TouchUI?.OnTouchMove(delta);
				}
			}
		}
	}
}
