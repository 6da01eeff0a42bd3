/*
 * Each frame, Update converts the mouse position from window pixels into game-resolution
 * coordinates with a top-left origin, and picks the layers that receive the pointer. It then
 * refreshes the raw state of the registered keys and walks the layers from top to bottom. Each
 * layer's statuses read their input, and a layer that does not pass input through marks its keys
 * as taken for the layers below it. AddLayer keeps the layer list sorted, and AddUniqueKey and
 * RemoveKey keep a reference count for each key. Drag events on each layer are driven from its
 * touch or right-button state in the same pass.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.InputSystem;

namespace DalraDor.Input
{
	/// <summary>
	/// 入力レイヤーの管理。毎フレーム上のレイヤーから順に入力を渡し、上のレイヤーが取った入力は
	/// (IsThrough でなければ) 下のレイヤーに届かない。上下は InputLayerType の順、同じ種類では Priority の小さい方が上。
	/// レイヤーの座標はゲーム解像度 (SystemData.ScreenResolution) に合わせたウインドウの位置で、FES と同じく左上原点 (y は下向き)。
	/// </summary>
	public class LayerInputManager : SingletonClass<LayerInputManager>
	{
		/// <summary>登録されたキーの、レイヤーに関係ない生の状態</summary>
		public class KeyState
		{
			public InputStatus InputStatus { get; internal set; }
			/// <summary>
			/// Number of AddUniqueKey calls for this key not yet matched by RemoveKey; the entry is
			/// dropped when this reaches zero.
			/// </summary>
			internal int Count;
		}

		// 生の状態を読むときのしきい値 (LayerInput の既定値と同じ)
		const float StickThreshold = 0.8f;
		const float LongTimeThreshold = 0.5f;

		/// <summary>
		/// Sorted by AddLayer, with the topmost layer at index 0; Update walks it in this order.
		/// </summary>
		readonly List<LayerInput> layers = new List<LayerInput>();
		readonly Dictionary<int, KeyState> keys = new Dictionary<int, KeyState>();
		/// <summary>
		/// Unique keys claimed by higher layers during the current Update pass; cleared at the
		/// start of the layer walk, passed to every status's Read and filled by Take.
		/// </summary>
		readonly HashSet<int> taken = new HashSet<int>();
		/// <summary>
		/// Layers that receive mouse input this frame; rebuilt only on frames where no button is
		/// being held, and RemoveLayer also drops a layer from it.
		/// </summary>
		readonly List<LayerInput> pointerLayers = new List<LayerInput>();
		/// <summary>
		/// Shared move statuses whose position Update sets each frame; they are handed to layers
		/// instead of each layer keeping its own.
		/// </summary>
		readonly InputStatusTouchMove touchMove = new InputStatusTouchMove();
		readonly InputStatusMouseMove hoverMove = new InputStatusMouseMove();

		/// <summary>タッチ (左ボタン) されているか</summary>
		public bool IsPress => Mouse.current.leftButton.isPressed;

		/// <summary>マウスのウインドウ上の位置</summary>
		public Vector2 GetMousePosition()
		{
			return Mouse.current.position.ReadValue();
		}

		/// <summary>ゲーム画面全体の矩形</summary>
		public Rect GetAllRect()
		{
			var size = SystemData.Instance.ScreenResolution;
			return new Rect(0, 0, size.x, size.y);
		}

		/// <summary>マウスを持つレイヤーだけがホイールを読む</summary>
		public Vector2 GetMouseScrollDelta(LayerInput layer)
		{
			// A layer gets the wheel only while it is active and in the pointer list; every other
			// layer reads zero.
			return layer.IsActive && pointerLayers.Contains(layer) ? Mouse.current.scroll.ReadValue() : Vector2.zero;
		}

		public void AddLayer(LayerInput layer)
		{
			// 同じ上下のレイヤーの中では、先に登録した方が上
			int index = layers.FindIndex(x => x.Type > layer.Type || (x.Type == layer.Type && x.Priority > layer.Priority));
			layers.Insert(index < 0 ? layers.Count : index, layer);
		}

		public void RemoveLayer(LayerInput layer)
		{
			layers.Remove(layer);
			pointerLayers.Remove(layer);
		}

		public void AddKey(int assignCode)
		{
			AddUniqueKey(InputStatus.GetUniqueKey(InputType.Assign, assignCode));
		}

		public void AddKey(Key key)
		{
			AddUniqueKey(InputStatus.GetUniqueKey(InputType.Keyboard, (int)key));
		}

		public void AddKey(InputMouseButton button)
		{
			AddUniqueKey(InputStatus.GetUniqueKey(InputType.MouseButton, (int)button));
		}

		public void AddKey(InputGamepadButton button, InputGamepads gamepad)
		{
			AddUniqueKey(InputStatus.GetGamepadKey(button, gamepad));
		}

		/// <summary>
		/// 一意なキーの生の状態を読むようにする。同じキーは数を数え、RemoveKey と同じ回数で外れる。
		/// 読めない種類なら false。
		/// </summary>
		public bool AddUniqueKey(int uniqueKey)
		{
			if (keys.TryGetValue(uniqueKey, out var state))
			{
				state.Count++;
				return true;
			}
			// The low 16 bits hold the code and the bits above hold the InputType; for gamepad
			// buttons only the low 8 bits of the code pick the button.
			int code = uniqueKey & 0xFFFF;
			InputStatus status;
			switch ((InputType)(uniqueKey >> 16))
			{
				case InputType.Assign: status = new InputStatusAssign(); break;
				case InputType.Keyboard: status = new InputStatusKey((Key)code); break;
				case InputType.MouseButton: status = new InputStatusMouseButton((InputMouseButton)code); break;
				case InputType.GamepadButton: status = new InputStatusGamepadButton((InputGamepadButton)(code & 0xFF)); break;
				// Input types other than these four are not stored and report false.
				default: return false;
			}
			keys.Add(uniqueKey, new KeyState { InputStatus = status, Count = 1 });
			return true;
		}

		public KeyState GetState(int uniqueKey)
		{
			return keys.TryGetValue(uniqueKey, out var state) ? state : null;
		}

		public void RemoveKey(int uniqueKey)
		{
			// An unknown key is ignored, and a key added twice needs two removals before it is
			// dropped.
			if (keys.TryGetValue(uniqueKey, out var state) && --state.Count <= 0)
			{
				keys.Remove(uniqueKey);
			}
		}

		/// <summary>フレームごとの更新</summary>
		public void Update()
		{
			float deltaTime = Time.deltaTime;
			var mouse = Mouse.current;
			var screen = SystemData.Instance.ScreenResolution;
			var window = mouse.position.ReadValue();
			// Scales into game resolution and flips y, because the Input System measures from the
			// bottom-left. With a 1920x1080 window, a 1280x720 game and the mouse at (960, 1080),
			// this gives (640, 0).
			var position = new Vector2(window.x * screen.x / Screen.width, (Screen.height - window.y) * screen.y / Screen.height);
			hoverMove.NowPosition = position;
			touchMove.NowPosition = position;

			// マウスを持つレイヤー。ボタンを押し続けている間は押した時のレイヤーが持ち続ける
			bool isHold = (mouse.leftButton.isPressed && !mouse.leftButton.wasPressedThisFrame)
				|| (mouse.rightButton.isPressed && !mouse.rightButton.wasPressedThisFrame);
			// isHold is false on the press frame itself, so the list is rebuilt then, and the
			// layer under the cursor at the press keeps the pointer until the button is released.
			if (!isHold)
			{
				pointerLayers.Clear();
				foreach (var layer in layers)
				{
					// Scans from the top; each hit layer that passes input through is added and
					// the scan continues, and the first hit that does not pass input through ends
					// it.
					if (layer.IsActive && layer.IsMouseActive && HitRect(layer, position))
					{
						pointerLayers.Add(layer);
						if (!layer.IsThrough)
						{
							break;
						}
					}
				}
			}

			// 生の状態。割り当ては、どれかのレイヤーでその割り当てが押されていれば押下
			var none = System.Array.Empty<int>();
			foreach (var pair in keys)
			{
				var status = pair.Value.InputStatus;
				// An Assign key counts as down when any active layer's status for the same unique
				// key reads true. The empty set makes the raw state ignore which layer took what.
				bool now = (pair.Key >> 16) == (int)InputType.Assign
					? layers.Any(x => x.IsActive && x.StatusKeys.TryGetValue(pair.Key, out var assign) && assign.Read(true, none, x.StickThreshold))
					: status.Read(true, none, StickThreshold);
				// Raw states use the fixed 0.5 second long-press threshold, not the per-layer
				// ones.
				status.Update(now, deltaTime, LongTimeThreshold);
			}

			// 上のレイヤーから。無効なレイヤーは何も読まず、何も取らない
			taken.Clear();
			// Iterates over a copy, so AddLayer or RemoveLayer called from drag callbacks during
			// this pass does not break the enumeration.
			foreach (var layer in layers.ToArray())
			{
				bool isActive = layer.IsActive;
				bool pointer = isActive && pointerLayers.Contains(layer);
				foreach (var status in layer.StatusKeys.Values)
				{
					// Inactive layers still update their statuses with false, so their held states
					// release. The long-press threshold depends on whether the status is a stick.
					status.Update(isActive && status.Read(pointer, taken, layer.StickThreshold), deltaTime,
						status.IsStick ? layer.StickLongTimeThreshold : layer.ButtonLongTimeThreshold);
				}
				var touch = layer.InputStatusTouch;
				touch.Update(touch.Read(pointer, taken, layer.StickThreshold), deltaTime, layer.ButtonLongTimeThreshold);
				// The shared touch-move status is handed over only while touch is down, and the
				// hover status only to pointer layers; other layers get null.
				layer._SetTouchMoveStatusFromManager(touch.Now() ? touchMove : null);
				layer._SetHoverMoveStatusFromManager(pointer ? hoverMove : null);

				// Taking happens after the layer has read all its own statuses, so a layer still
				// sees its keys in the frame it claims them, while the layers below see them as
				// taken.
				if (isActive && !layer.IsThrough)
				{
					foreach (var status in layer.StatusKeys.Values)
					{
						status.Take(taken);
					}
				}

				if (layer.DragEventInfos != null)
				{
					foreach (var info in layer.DragEventInfos.ToArray())
					{
						// Drags keyed to Touch follow the touch state, and all others follow the
						// right mouse button.
						var state = info.ID == DragButtonID.Touch ? layer.Touch : layer.MouseRight.ButtonState;
						if (state.Down())
						{
							info.StartEvent(position);
						}
						else if (info.IsDragging)
						{
							// A press starts a drag; while dragging, holding moves it and
							// releasing ends it. An info that is not dragging ignores frames
							// without a press.
							if (state.Now())
							{
								info.MoveEvent(position);
							}
							else
							{
								info.EndEvent();
							}
						}
					}
				}
			}
		}

		bool HitRect(LayerInput layer, Vector2 position)
		{
			switch (layer.rectMode)
			{
				case LayerInput.RectMode.EnableRect: return layer.LayerRect.Contains(position);
				case LayerInput.RectMode.AllRect: return GetAllRect().Contains(position);
				// Rect modes other than these two never receive the pointer.
				default: return false;
			}
		}
	}
}
