/*
 * Turns each frame's mouse, decide, cancel, scroll and arrow-key input into button status changes
 * on one script player's objects. Buttons sit in a per-player id map and also in a list shared by
 * every manager built with the same layer set. Hit testing in Update therefore sees every player's
 * buttons, and a button becomes active only when this manager owns the winner. Update clears its
 * per-frame properties first, so scripts must read them after it runs in the same frame. Arrow
 * keys either pass through as virtualInputKey or move focus across key blocks through the player's
 * object manager.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// FeScript のボタン（当たり領域）管理。
	/// 領域はアタッチしたプレーンからの位置で持つ（プレーンの位置を足すとスクリプト座標＝左上原点）。アタッチしていなければ画面中央からの位置。
	/// マウスは同じ FES レイヤーセットの全プレイヤーのボタンの中でプライオリティが一番高いもの（同じなら後から登録したもの）
	/// だけが受けるので、子プロのBGボタン（親＋100）が親のボタンを覆う。
	/// キーブロックは KEYBLOCK 行の「番号 lo,hi x,y,w,h」: w×h のマス目で、上端から上へ出ると lo、下端から下へ出ると hi の
	/// ブロックの (x,y) のマスへ移る。
	/// </summary>
	public class FeScriptButtonManager
	{
		/// <summary>
		/// One registered area. Enable starts false because AddButton never sets it, so a new
		/// button gets no input until Enable(id) is called.
		/// </summary>
		class Button
		{
			/// <summary>
			/// Lets hit testing over the shared list tell whether the winning button belongs to
			/// this manager.
			/// </summary>
			public FeScriptButtonManager Owner;
			public float Priority;
			public FeScriptObject Object;
			/// <summary>
			/// When set, Area adds this object's position to Position; otherwise it adds half the
			/// screen resolution. For example, at 1280x720 with no plane, Position (-40,-20) and
			/// Size (80,40) cover x 600..680 and y 340..380.
			/// </summary>
			public FeScriptObject Plane;
			public Vector2 Position;
			public Vector2 Size;
			public bool Enable;

			// プレーンにアタッチしていない領域（BGボタン）は画面中央が原点
			public Rect Area => new Rect(Position + (Plane != null ? (Vector2)Plane.Status.Position : SystemData.Instance.ScreenResolution / 2f), Size);
		}

		/// <summary>
		/// A key-navigation grid: Area's x,y is the cell focused when the block is entered, and its
		/// width and height bound the walk in MoveKeyBlock.
		/// </summary>
		class KeyBlock
		{
			/// <summary>
			/// Block ids reached by leaving the grid upward (Low) or downward (High); a negative
			/// value means no move.
			/// </summary>
			public int Low, High;
			public RectInt Area;
		}

		// FES レイヤーセットごとの、全プレイヤーのボタン（登録順）
		static readonly ConditionalWeakTable<FesLayerSet, List<Button>> layerSetButtons = new ConditionalWeakTable<FesLayerSet, List<Button>>();

		// 矢印キーと移動方向
		static readonly (InputTable.KEY key, FeScriptObject.Dir dir, int dx, int dy)[] arrowKeys =
		{
			(InputTable.KEY.Up, FeScriptObject.Dir.Up, 0, -1),
			(InputTable.KEY.Down, FeScriptObject.Dir.Down, 0, 1),
			(InputTable.KEY.Left, FeScriptObject.Dir.Left, -1, 0),
			(InputTable.KEY.Right, FeScriptObject.Dir.Right, 1, 0),
		};

		readonly FeScriptPlayer player;
		/// <summary>
		/// The shared list for the layer set, in registration order; it is a private list when no
		/// layer set was given.
		/// </summary>
		readonly List<Button> allButtons;
		/// <summary>
		/// Script id to button; AddButton replaces an existing id.
		/// </summary>
		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
		readonly Dictionary<int, KeyBlock> keyBlocks = new Dictionary<int, KeyBlock>();
		Button activeButton;
		/// <summary>
		/// The button pressed with the mouse, held until the button is released so that a Push can
		/// be checked on release.
		/// </summary>
		Button pushButton;
		Vector2 mousePos;
		/// <summary>
		/// Compared with mousePos so that a mouse that has not moved does not override a button
		/// chosen by keys.
		/// </summary>
		Vector2 beforeMousePos;
		bool scrollUp;
		bool scrollDown;

		/// <summary>移動を止めているオブジェクトに渡す矢印キー（そのフレームだけ）</summary>
		public InputTable.KEY virtualInputKey { get; private set; } = InputTable.KEY.Unknown;
		/// <summary>ドラッグ中などアクティブなボタンを固定する</summary>
		public bool IsLockActive { get; set; }
		/// <summary>このフレームで左クリック（決定）されたオブジェクト</summary>
		public FeScriptObject currentPushLObject { get; private set; }
		/// <summary>このフレームでキャンセルされた時にアクティブだったオブジェクト</summary>
		public FeScriptObject currentPushRObject { get; private set; }
		/// <summary>このフレームでキャンセル（右クリック）が押された</summary>
		public bool pushCancel { get; private set; }

		public FeScriptButtonManager(FeScriptPlayer player, FesLayerSet layerSet)
		{
			this.player = player;
			// ConditionalWeakTable keeps the list alive only while the layer set itself is
			// reachable, and every manager given the same layer set gets the same list.
			allButtons = layerSet != null ? layerSetButtons.GetOrCreateValue(layerSet) : new List<Button>();
		}

		public void AddButton(int id, string name, float priority, FeScriptObject obj)
		{
			// Erasing first removes an old entry with the same id from both collections; without
			// it Dictionary.Add would throw on a repeated id.
			EraseButton(id);
			// Position, Size and Plane stay at their defaults until the Set calls, so the area is
			// empty at first.
			var button = new Button { Owner = this, Priority = priority, Object = obj };
			buttons.Add(id, button);
			allButtons.Add(button);
		}

		public void EraseButton(int id)
		{
			// Unknown ids are ignored. Clearing active and push here does not go through
			// ChangeActive, so the erased object gets no Normal status.
			if (buttons.TryGetValue(id, out var button))
			{
				buttons.Remove(id);
				allButtons.Remove(button);
				if (activeButton == button) activeButton = null;
				if (pushButton == button) pushButton = null;
			}
		}

		/// <summary>
		/// The Set methods and ChangePriority silently ignore ids that were never added or were
		/// erased.
		/// </summary>
		public void SetPosition(int id, Vector2 pos)
		{
			if (buttons.TryGetValue(id, out var button)) button.Position = pos;
		}

		public void SetSize(int id, Vector2 size)
		{
			if (buttons.TryGetValue(id, out var button)) button.Size = size;
		}

		public void SetAttachPlane(int id, FeScriptObject plane)
		{
			if (buttons.TryGetValue(id, out var button)) button.Plane = plane;
		}

		public void ChangePriority(int id, float priority)
		{
			if (buttons.TryGetValue(id, out var button)) button.Priority = priority;
		}

		public void Enable(int id)
		{
			if (buttons.TryGetValue(id, out var button)) button.Enable = true;
		}

		public void Disable(int id)
		{
			if (buttons.TryGetValue(id, out var button))
			{
				button.Enable = false;
				// Unlike EraseButton, this goes through ChangeActive, so the object receives
				// Normal when it loses focus.
				if (activeButton == button) ChangeActive(null);
			}
		}

		public void SetKeyBlock(int index, int low, int high, int x, int y, int w, int h)
		{
			// A repeated index overwrites the earlier block.
			keyBlocks[index] = new KeyBlock { Low = low, High = high, Area = new RectInt(x, y, w, h) };
		}

		public Vector2 GetMousePos()
		{
			return mousePos;
		}

		/// <summary>タッチ（左ボタン）したまま動かしている間 true</summary>
		public bool IsMouseMove()
		{
			// A null input layer counts as no movement.
			return SingletonMonoBehaviour<Cs2InputManager>.Instance.layerInput?.TouchMove != null;
		}

		public bool IsScrollUp()
		{
			return scrollUp;
		}

		public bool IsScrollDown()
		{
			return scrollDown;
		}

		/// <summary>入力を受けているタスクがないか、このプレイヤーのタスクか</summary>
		public bool IsActivateTaskOrEmpty()
		{
			var task = SingletonMonoBehaviour<Cs2InputManager>.Instance.ActiveTask;
			// A player whose task is not the active one receives no input at all; Update returns
			// early after clearing its flags.
			return task == null || task == player.MyScriptTask;
		}

		/// <summary>仮想カーソルをアクティブなボタンのカーソル位置に戻す</summary>
		public void RestoreCursor()
		{
			// Only CImage objects provide a cursor position; for any other active object the
			// virtual cursor stays where it is.
			if (activeButton?.Object is FeScriptObjectCImage image)
			{
				SingletonMonoBehaviour<Cs2InputManager>.Instance.SetVirtualCursorPosition(image.GetCursorPosition());
			}
		}

		/// <summary>
		/// 毎フレームの入力処理。ボタンの状態変化はオブジェクトの ChangeButtonStatus（ハンドラ呼び出し）に渡す。
		/// 左ボタンは押した時に PrePush、同じボタンの上で離した時に Push、離した時に Release。
		/// </summary>
		public void Update()
		{
			var input = SingletonMonoBehaviour<Cs2InputManager>.Instance;
			// Reset before the task check so that an inactive player never sees the previous
			// frame's click, cancel, scroll or arrow key.
			virtualInputKey = InputTable.KEY.Unknown;
			currentPushLObject = null;
			currentPushRObject = null;
			pushCancel = false;
			scrollUp = false;
			scrollDown = false;
			if (!IsActivateTaskOrEmpty())
			{
				// activeButton and pushButton are left as they were while another task holds
				// input.
				return;
			}
			scrollUp = input.IsAction(InputTable.KEY.ScrollUp);
			scrollDown = input.IsAction(InputTable.KEY.ScrollDown);

			mousePos = input.GetMousePos();
			// IsDown is the press edge of this frame; holding is tested with IsPush below.
			bool press = input.IsDown(InputTable.KEY.DecideMouse);
			// キー操作で選んだボタンは、マウスが動くか押されるまでそのまま
			if (!IsLockActive && (mousePos != beforeMousePos || press))
			{
				Button hit = null;
				// When the input reports no mouse position, hit stays null and the active button
				// is cleared.
				if (mousePos != input.emptyMousePosition)
				{
					foreach (var button in allButtons)
					{
						// With >=, a later button in the shared list beats an earlier one of equal
						// priority; a child's BG button at parent priority 100 plus 100, that is
						// 200, beats a parent button at 100.
						if (button.Enable && (hit == null || button.Priority >= hit.Priority) && button.Area.Contains(mousePos))
						{
							hit = button;
						}
					}
				}
				// If the top hit belongs to another player, this manager clears its own active
				// button instead of falling back to a lower button of its own, so the overlap
				// blocks it.
				ChangeActive(hit != null && hit.Owner == this ? hit : null);
			}
			beforeMousePos = mousePos;

			if (press && activeButton != null)
			{
				pushButton = activeButton;
				// PrePush is sent on the press frame; the button is remembered until release.
				pushButton.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.PrePush, InputTable.KEY.DecideMouse);
			}
			// Release is detected by the button no longer being held.
			if (pushButton != null && !input.IsPush(InputTable.KEY.DecideMouse))
			{
				var button = pushButton;
				pushButton = null;
				// Push fires only when the release frame reports the action and the pointer still
				// rests on the same button; Release is sent in either case.
				if (input.IsAction(InputTable.KEY.DecideMouse) && button == activeButton)
				{
					Push(button, FeScriptObject.ButtonStatus.Push, InputTable.KEY.DecideMouse);
				}
				button.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.Release, InputTable.KEY.DecideMouse);
			}

			if (input.IsAction(InputTable.KEY.Decide) && activeButton != null)
			{
				// The keyboard decide sends PrePush, Push and Release in one frame, because there
				// is no separate release to wait for.
				var button = activeButton;
				button.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.PrePush, InputTable.KEY.Decide);
				Push(button, FeScriptObject.ButtonStatus.Push, InputTable.KEY.Decide);
				button.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.Release, InputTable.KEY.Decide);
			}

			if (input.IsAction(InputTable.KEY.Cancel))
			{
				pushCancel = true;
				// It is null when nothing is active, yet pushCancel is still set.
				currentPushRObject = activeButton?.Object;
				if (activeButton != null)
				{
					var button = activeButton;
					button.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.PushR, InputTable.KEY.Cancel);
					button.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.ReleaseR, InputTable.KEY.Cancel);
				}
			}

			// Every arrow acted on this frame is handled in turn; if several pass through,
			// virtualInputKey keeps the last one.
			foreach (var arrow in arrowKeys)
			{
				if (input.IsAction(arrow.key))
				{
					// その方向へのブロック移動を止めているオブジェクトにはキーを渡す
					if (activeButton != null && (activeButton.Object.EnableBlockMoveFlag & (int)arrow.dir) == 0)
					{
						virtualInputKey = arrow.key;
					}
					else
					{
						// This also runs when no button is active, which lets the first arrow
						// press enter block 0.
						MoveKeyBlock(arrow.dx, arrow.dy);
					}
				}
			}
		}

		/// <summary>
		/// 押されたオブジェクトはハンドラの後に記録する。ハンドラ呼び出しでシステム変数が更新されても、
		/// スクリプト本体の _CLICK_L_ にこのフレームのクリックが残る
		/// </summary>
		private void Push(Button button, FeScriptObject.ButtonStatus status, InputTable.KEY key)
		{
			button.Object.ChangeButtonStatus(status, key);
			// Per the method summary, the object is recorded after the handler call.
			currentPushLObject = button.Object;
		}

		private void ChangeActive(Button button)
		{
			// A hit on the same button each frame does not resend Active.
			if (button == activeButton)
			{
				return;
			}
			var before = activeButton;
			activeButton = button;
			// Normal goes to the old button before Active goes to the new one.
			before?.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.Normal);
			button?.Object.ChangeButtonStatus(FeScriptObject.ButtonStatus.Active);
		}

		private void MoveKeyBlock(int dx, int dy)
		{
			// block stays -1 when nothing is active or the active object is not a
			// FeScriptObjectButton, because the null-conditional call is skipped.
			int block = -1, x = 0, y = 0;
			(activeButton?.Object as FeScriptObjectButton)?.GetKeyBlock(out block, out x, out y);
			if (block < 0 || !keyBlocks.TryGetValue(block, out var keyBlock))
			{
				// まだどのブロックにもいなければブロック 0 の開始マスへ
				if (keyBlocks.TryGetValue(0, out var first))
				{
					FocusKeyBlock(0, first.Area.x, first.Area.y);
				}
				return;
			}
			// Steps from the current cell in the direction, skipping cells with no enabled button.
			// For example, with a 3x1 grid at x=0 and dx=1, it tries x=1, then x=2, then stops at
			// the width.
			for (x += dx, y += dy; x >= 0 && y >= 0 && x < keyBlock.Area.width && y < keyBlock.Area.height; x += dx, y += dy)
			{
				if (FocusKeyBlock(block, x, y))
				{
					return;
				}
			}
			// Horizontal moves never leave the block. Up goes to Low and down goes to High.
			int next = dy < 0 ? keyBlock.Low : (dy > 0 ? keyBlock.High : -1);
			// Skipping the same id stops a block whose Low or High names itself from re-entering
			// at its start cell.
			if (next >= 0 && next != block && keyBlocks.TryGetValue(next, out var nextBlock))
			{
				// The result is not checked, so if the start cell of the next block has no enabled
				// button, the active button stays unchanged.
				FocusKeyBlock(next, nextBlock.Area.x, nextBlock.Area.y);
			}
		}

		private bool FocusKeyBlock(int block, int x, int y)
		{
			// The object manager's key block is updated even when no enabled button of this player
			// matches the cell.
			player.ObjectManager.ChangeKeyBlock(block, x, y);
			var obj = player.ObjectManager.SearchKeyBlockObject(block, x, y);
			// Only this player's buttons are searched, so an object of another player cannot be
			// focused.
			foreach (var button in buttons.Values)
			{
				if (button.Object == obj && button.Enable)
				{
					ChangeActive(button);
					RestoreCursor();
					return true;
				}
			}
			return false;
		}
	}
}
