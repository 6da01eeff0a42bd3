/*
 * Represents one prioritized input layer, which registers itself with LayerInputManager on
 * construction and leaves it on Dispose. Per-layer button states live in StatusKeys, keyed by
 * integers from InputStatus.GetUniqueKey or GetGamepadKey. AddKey and Assign create entries and
 * tell the manager which keys to watch, while the Get methods and indexers read them. The manager
 * pushes touch and hover move states in through the _Set...FromManager methods, and AddDragEvent
 * groups drag handlers per DragButtonID. Left and right mouse buttons are registered for every
 * layer.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;

namespace DalraDor.Input
{
	/// <summary>
	/// 入力のレイヤー
	/// </summary>
	public class LayerInput
	{
		#region プロパティ
		/// <summary>入力タイプ</summary>
		public InputLayerType Type { get; protected set; }

		/// <summary>優先度</summary>
		public int Priority { get; protected set; }

		/// <summary>下のレイヤーにデータを読ませるか</summary>
		public bool IsThrough { get; protected set; }

		/// <summary>矩形モード</summary>
		public RectMode rectMode = RectMode.EnableRect;

		/// <summary>このレイヤーの矩形 - なくてもOk</summary>
		public Rect LayerRect;

		/// <summary>有効か</summary>
		public bool IsActive { get; private set; } = true;

		/// <summary>マウス入力が有効か</summary>
		public bool IsMouseActive { get; protected set; } = true;

		/// <summary>破棄するか</summary>
		public bool IsDispose { get; private set; }

		/// <summary>キーのリスト</summary>
		public Dictionary<int, InputStatus> StatusKeys { get; protected set; } = new Dictionary<int, InputStatus>();
		#endregion

		#region 公開インスタンス変数
		/// <summary>アナログ入力のしきい値</summary>
		public float StickThreshold = 0.8f;

		/// <summary>アナログ入力の長押しかどうかのしきい値(秒)</summary>
		public float StickLongTimeThreshold = 0.5f;

		/// <summary>ボタンの長押しかどうかのしきい値(秒)</summary>
		public float ButtonLongTimeThreshold = 0.5f;

		#endregion

		#region プライベートインスタンス変数
		/// <summary>
		/// Created lazily by the first AddDragEvent call, so DragEventInfos returns null until
		/// then.
		/// </summary>
		private List<DragEventInfo>	dragEventInfos;
		#endregion

		#region パブリックプロパティ
		public ICollection<DragEventInfo>	DragEventInfos{
			get{
				return dragEventInfos;
			}
		}
		public InputStatusAssign this[int button]
		{
			get { return GetAssignButton( button ); }
		}
		public InputStatusKey this[Key button]
		{
			get { return GetKeyboardButton( button ); }
		}
		public InputStatusMouseButton this[InputMouseButton button]
		{
			get { return GetMouseButton( button ); }
		}

		/// <summary>
		/// Reads the ButtonState of InputStatusTouch, which starts as a fresh InputStatusPress.
		/// </summary>
		public InputButtonState Touch{
			get{
				return InputStatusTouch.ButtonState;
			}
		}

		public InputStatus MouseLeft
		{
			get { return GetMouseButton(InputMouseButton.Left); }
		}

		public InputStatus MouseRight
		{
			get { return GetMouseButton(InputMouseButton.Right); }
		}

		public Vector2 MouseScrollDelta
		{
			// The scroll amount is resolved by the manager for this layer rather than read
			// locally.
			get{ return LayerInputManager.Instance.GetMouseScrollDelta(this); }
		}
		public InputStatusGamepadButton this[InputGamepadButton button]
		{
			// Indexer lookups target InputGamepads.Current; GetGamepadButton takes a specific pad.
			get{ return GetGamepadButton( button, InputGamepads.Current); }
		}
		/// <summary>
		/// Works on assign codes through the int indexer: plus reporting Down() and minus not gives
		/// 1 - 0 = 1, minus alone gives -1, and both or neither give 0.
		/// </summary>
		public int GetSign(int MinusKeyCode, int PlusKeyCode)
		{
			return (this[PlusKeyCode].Down() ? 1 : 0) - (this[MinusKeyCode].Down() ? 1 : 0);
		}

		public InputStatusTouchMove	TouchMove{
			get;
			protected set;
		}

		public InputStatusMouseMove	MouseHoverMove{
			get;
			protected set;
		}

		public InputStatusMove	MouseMove{
			get{
				// Hover movement takes precedence over touch movement; null comes back only when
				// the manager has set neither.
				if(MouseHoverMove!=null){
					return MouseHoverMove;
				}
				if(TouchMove!=null){
					return TouchMove;
				}
				return null;
			}
		}
		#endregion

		public InputStatusPress InputStatusTouch { get; protected set; } = new InputStatusPress();

		/// <summary>コンストラクタ</summary>
		public LayerInput(InputLayerType type, int priority)
		{
			// Without an explicit rect, the layer covers the area reported by the manager's
			// GetAllRect.
			Rect rect = LayerInputManager.Instance.GetAllRect();
			Initialize(type, priority, rect);
		}

		/// <summary>コンストラクタ</summary>
		public LayerInput(InputLayerType type, int priority, Rect rect)
		{
			Initialize(type, priority, rect);
		}

		private void Initialize(InputLayerType type, int priority, Rect rect)
		{
			Type = type;
			Priority = priority;
			LayerRect = rect;

			LayerInputManager.Instance.AddLayer(this);
			// Registering both mouse buttons here lets MouseLeft and MouseRight find stored
			// entries rather than fresh defaults.
			AddKey(InputMouseButton.Left);
			AddKey(InputMouseButton.Right);
		}

		/// <summary>明示的に破棄する</summary>
		public void Dispose()
		{
			// The IsDispose flag makes repeated calls, including the one from the finalizer,
			// remove the layer from the manager at most once.
			if(IsDispose == false)
			{
				LayerInputManager.Instance.RemoveLayer(this);
				IsDispose = true;
			}
		}

		~LayerInput()
		{
			Dispose();
		}

		/// <summary>使用するキーの取得</summary>
		public InputStatusAssign GetAssignButton(int button)
		{
			int uniqueKey = InputStatus.GetUniqueKey(InputType.Assign, button);

			InputStatus input;
			if (StatusKeys.TryGetValue(uniqueKey, out input))
			{
				return (InputStatusAssign)input;
			}

			// An unregistered key yields a new status object that is not stored in StatusKeys.
			// Callers never get null, but that object reflects no live state.
			return new InputStatusAssign();
		}

		/// <summary>キーボードのボタン状態を取得</summary>
		public InputStatusKey GetKeyboardButton(Key button)
		{
			int uniqueKey = InputStatus.GetUniqueKey(InputType.Keyboard, (int)button);

			InputStatus input;
			if (StatusKeys.TryGetValue(uniqueKey, out input))
			{
				return (InputStatusKey)input;
			}

			return new InputStatusKey(button);
		}

		/// <summary>マウスのボタン状態を取得</summary>
		public InputStatusMouseButton GetMouseButton(InputMouseButton button)
		{
			int uniqueKey = InputStatus.GetUniqueKey(InputType.MouseButton, (int)button);

			InputStatus input;
			if (StatusKeys.TryGetValue(uniqueKey, out input))
			{
				return (InputStatusMouseButton)input;
			}

			return new InputStatusMouseButton(button);
		}

		/// <summary>ゲームパッドのボタン取得</summary>
		/// <param name="button">ボタン</param>
		/// <param name="gamepad">ゲームパッド列挙子</param>
		/// <returns>登録済みならそのボタン、未登録ならば新しいボタン</returns>
		public InputStatusGamepadButton GetGamepadButton(InputGamepadButton button, InputGamepads gamepad = InputGamepads.Current)
		{
			int uniqueKey = InputStatus.GetGamepadKey(button, gamepad);

			InputStatus input;
			if (StatusKeys.TryGetValue(uniqueKey, out input))
			{
				return (InputStatusGamepadButton)input;
			}

			return new InputStatusGamepadButton(button);
		}

		/// <summary>割り当てキーを更新する</summary>
		/// <param name="assignCode">通常キーの範囲外のキーコード（例：LayerInputCode.MouseLeft）</param>
		/// <param name="button">通常キーもしくはゲームパッドキー</param>
		public void Assign(int assignCode, object button)
		{
			// Only the low 16 bits are kept, so 0x10005 and 5 address the same assign entry.
			assignCode = assignCode & 0xFFFF;
			int uniqueKey = InputStatus.GetUniqueKey(InputType.Assign, assignCode);

			InputStatus input;
			// The manager is told about an assign code only when its entry is first created; later
			// calls just add more buttons.
			if (StatusKeys.TryGetValue(uniqueKey, out input) == false)
			{
				input = new InputStatusAssign();
				StatusKeys[uniqueKey] = input;
				LayerInputManager.Instance.AddKey(assignCode);
			}

			// If the key already holds a status of another type, the cast yields null and the
			// button is not added.
			InputStatusAssign inputAssign = input as InputStatusAssign;
			if (inputAssign != null)
			{
				inputAssign.Add(button);
			}
		}

		/// <summary>割り当てキーを更新する</summary>
		/// <param name="assignCode">通常キーの範囲外のキーコード（例：LayerInputCode.MouseLeft）</param>
		/// <param name="buttons">通常キーもしくはゲームパッドキーのリスト</param>
		public void Assign(int assignCode, ICollection<object> buttons)
		{
			assignCode = assignCode & 0xFFFF;
			int uniqueKey = InputStatus.GetUniqueKey(InputType.Assign, assignCode);

			InputStatus input;
			if (StatusKeys.TryGetValue(uniqueKey, out input) == false)
			{
				input = new InputStatusAssign();
				StatusKeys[uniqueKey] = input;
				LayerInputManager.Instance.AddKey(assignCode);
			}

			InputStatusAssign inputAssign = input as InputStatusAssign;
			if (inputAssign != null)
			{
				foreach (var button in buttons)
				{
					inputAssign.Add(button);
				}
			}
		}

		/// <summary>キーの追加</summary>
		/// <param name="_Key">登録するキー</param>
		public void AddKey(Key _Key)
		{
			int uniqueKey = InputStatus.GetUniqueKey(InputType.Keyboard, (int)_Key);

			// Duplicate registrations are ignored, so the manager is told about each key once per
			// layer.
			if (StatusKeys.ContainsKey(uniqueKey) == false)
			{
				StatusKeys[uniqueKey] = new InputStatusKey(_Key);
				LayerInputManager.Instance.AddKey(_Key);
			}
		}

		/// <summary>キーの追加</summary>
		/// <param name="button">登録するキー</param>
		public void AddKey(InputMouseButton button)
		{
			int uniqueKey = InputStatus.GetUniqueKey(InputType.MouseButton, (int)button);

			if (StatusKeys.ContainsKey(uniqueKey) == false)
			{
				StatusKeys[uniqueKey] = new InputStatusMouseButton(button);
				LayerInputManager.Instance.AddKey(button);
			}
		}

		/// <summary>キーの追加</summary>
		/// <param name="button">登録するキー</param>
		/// <param name="gamepad">ゲームパッド</param>
		public void AddKey(InputGamepadButton button, InputGamepads gamepad = InputGamepads.Current)
		{
			// The entry is stored under the key for the given gamepad, but the manager is passed
			// InputGamepads.Unknown whatever gamepad was requested.
			int uniqueKey = InputStatus.GetGamepadKey(button, gamepad);

			if (StatusKeys.ContainsKey(uniqueKey) == false)
			{
				StatusKeys[uniqueKey] = new InputStatusGamepadButton(button);
				LayerInputManager.Instance.AddKey(button, InputGamepads.Unknown);
			}
		}

		/// <summary>レイヤーの有効ID設定</summary>
		public void SetActive(bool isActive)
		{
			// Invalid is called on every registered status whether the layer is switched on or
			// off.
			IsActive = isActive;
			foreach (var status in StatusKeys)
				status.Value.Invalid();
		}

		/// <summary>レイヤーのマウスの有効ID設定,TrueでMouseと触れるとき入力受付,</summary>
		public void SetMouseActive(bool isActive)
		{
			IsMouseActive = isActive;
		}

		/// <summary>下のレイヤーに入力を回すかどうか</summary>
		public void SetThrough(bool isThrough)
		{
			IsThrough = isThrough;
		}

		/// <summary>押されているキーの内、一つを返す</summary>
		public InputStatus GetDownKeysFirst()
		{
			// Which pressed key is returned follows Dictionary enumeration order, which its
			// contract leaves unspecified; null means nothing is down.
			foreach (var statusKey in StatusKeys)
			{
				if(statusKey.Value.Down())
				{
					return statusKey.Value;
				}
			}
			return null;
		}

		/// <summary>レイヤーの矩形取得方式</summary>
		public enum RectMode
		{
			/// <summary>無効化</summary>
			DisableRect,
			/// <summary>有効化</summary>
			EnableRect,
			/// <summary>全矩形</summary>
			AllRect,
		}

		/// <summary>
		/// ドラッグイベント
		/// </summary>
		public DragEventInfo AddDragEvent(DragButtonID id, EventHandler<DragEventArgs> eventHandler)
		{
			DragEventInfo	info = null;

			if(dragEventInfos==null)
			{
				dragEventInfos = new List<DragEventInfo>();
			}
			else
			{
				// One DragEventInfo exists per DragButtonID; a later call with the same ID adds
				// its handler to the existing info instead of creating another.
				info = dragEventInfos.FirstOrDefault(x => x.ID == id);
			}

			if(info==null)
			{
				info = new DragEventInfo(id);
				dragEventInfos.Add(info);
			}

			info.DragEvent += eventHandler;

			return info;
		}

		/// <summary>
		/// Set by the manager; MouseMove falls back to this value when no hover status was set.
		/// </summary>
		public void _SetTouchMoveStatusFromManager(InputStatusTouchMove status)
		{
			TouchMove=status;
		}

		public void _SetHoverMoveStatusFromManager(InputStatusMouseMove status)
		{
			MouseHoverMove=status;
		}
	}
}
