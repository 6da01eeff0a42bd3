/*
 * Turns raw layered input into per-frame logical key states for the game. Start creates a single
 * LayerInputWrapper, shared by the manager and by one KeyState per InputTable.KEY value, and the
 * loaded key table fills each KeyState's keyboard, mouse, gamepad and gesture bindings. Each
 * Update clears the wrapper's done latch, runs the gesture checks for the keys, and runs the
 * ordinary press/release checks only if no gesture completed; it then handles cursor auto-hide and
 * the minimize and screen keys. Callers read the resulting flags through IsAction, IsPush and
 * IsDown, which all return false while Enable(false) is in effect. A screen-sized collider, the
 * scene button, lets touch presses be told apart by whether they land on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using DalraDor.Input;
using DalraDor.Utility;
using DalraDor.Script;
using DalraDor.Config;

namespace DalraDor
{
    //-----------------------------------------------------
    public class LayerInputWrapper : LayerInput
    {
        //-----------------------------------------------------
        public bool isDone { get; private set; }
        /// <summary>
        /// Set when IsTouchDown reports a press, so that IsTouchUp can report a single release
        /// afterwards. IsTouchUp stays false unless IsTouchDown was polled while the touch was
        /// held.
        /// </summary>
        private bool isDown = false;

        //-----------------------------------------------------
        public LayerInputWrapper(InputLayerType type, int priority) : base(type, priority)
        {
        }

        //-----------------------------------------------------
        public void SetDone() => isDone = true;
        /// <summary>
        /// Cs2InputManager.Update calls this at the start of every frame, so a SetDone latch lasts
        /// only until the next Update.
        /// </summary>
        public void Reset() => isDone = false;
        //-----------------------------------------------------
        public bool IsTouchDown()
        {
            // While the done latch is set, both touch queries report nothing.
            if (!isDone)
            {
                // Down or Press on the base layer's Touch, so this is true on the press frame and
                // on every later frame while the touch is held.
                if (Touch.Down() || Touch.Press())
                {
                    isDown = true;
                    return true;
                }
            }
            return false;
        }
        //-----------------------------------------------------
        public bool IsTouchUp()
        {
            // A release is reported only after IsTouchDown has seen the press.
            if (!isDone && isDown)
            {
                if (!Touch.Down() && !Touch.Press())
                {
                    // Clearing isDown makes the release report once, because a call on the next
                    // frame finds isDown false.
                    isDown = false;
                    return true;
                }
            }
            return false;
        }
    }

    //-----------------------------------------------------
    public class Cs2InputManager : SingletonMonoBehaviour<Cs2InputManager>
    {
        /// <summary>
        /// State for one logical key. isPush is the press latched across frames and decides which
        /// check branch runs next. isDown marks the frame the latch was set, plus held frames with
        /// a keyboard long press. isAction is the event callers read. modeHold makes isAction true
        /// on every held frame instead of only once.
        /// </summary>
        private class KeyState
        {
            //-----------------------------------------------------
            public bool isPush = false;
            public bool isDown = false;

            //-----------------------------------------------------
            private bool _isAction = false;
            public bool isAction
            {
                get { return _isAction; }
                set { _isAction = value; }
            }
            //-----------------------------------------------------
            public bool isGesture = false;
            public bool modeHold = false;

            // ボタン
            public LayerInputWrapper layerInput;

            /// <summary>
            /// Holds InputTable.KEY ids, because Start adds each assigned key's own id, or Key enum
            /// values. CheckInput reads each one through layerInput[int].
            /// </summary>
            public List<int> keyCords = new List<int>();
            public List<InputMouseButton> buttons = new List<InputMouseButton>();
            public List<InputGamepadButton> padCords = new List<InputGamepadButton>();
            /// <summary>
            /// A key with no gestures is skipped entirely by both gesture checks.
            /// </summary>
            public List<InputGesture> gestureCords = new List<InputGesture>();

            // ジェスチャー判定用
            private Vector2 gestureStartPosition = Vector2.zero;
            private Vector2 gestureEndPosition = Vector2.zero;
            /// <summary>
            /// Bounding box of every position seen while the gesture touch is held. CheckGesture
            /// measures the start and end points relative to its min corner.
            /// </summary>
            private Rect gestureArea = Rect.zero;

            public string keyName;
            /// <summary>
            /// Touch presses are read through the manager's IsTouchDown, which also records whether
            /// the press is on the scene button.
            /// </summary>
            private Cs2InputManager inputManager;

            //-----------------------------------------------------
            public KeyState(string keyname, LayerInputWrapper input, Cs2InputManager manager)
            {
                keyName = keyname;
                layerInput = input;
                Reset();
                modeHold = false;
                inputManager = manager;
            }
            //-----------------------------------------------------
            public void Reset()
            {
                // Clears the flags, the latch and the gesture geometry, but keeps the bindings and
                // modeHold. The next check therefore starts again from the not-pushed branch.
                isPush = false;
                isDown = false;
                isAction = false;
                isGesture = false;
                ReasetGesture();
            }
            //-----------------------------------------------------
            private void ReasetGesture()
            {
                gestureStartPosition = Vector2.zero;
                gestureEndPosition = Vector2.zero;
                gestureArea = Rect.zero;
            }
            //-----------------------------------------------------
            public void AddKeyCode(int keyCode)
            {
                // Only records the id. Unlike the Key overload it registers nothing with
                // layerInput, so the id must already be assigned there; Start does this with
                // Assign.
                keyCords.Add(keyCode);
            }
            //-----------------------------------------------------
            public void AddKeyCode(UnityEngine.InputSystem.Key keyCode)
            {
                // Also registers the key with the shared layer input, so that layerInput[(int)key]
                // has a status to read.
                keyCords.Add((int)keyCode);
                layerInput.AddKey(keyCode);
            }
            //-----------------------------------------------------
            public void AddKeyCode(InputMouseButton button)
            {
                // Nothing is registered here. Left and the scroll directions are read through the
                // manager and MouseScrollDelta, and other buttons through layerInput[button].
                buttons.Add(button);
            }
            //-----------------------------------------------------
            public void AddKeyCode(InputGamepadButton button)
            {
                padCords.Add(button);
                // Binds to whichever gamepad is InputGamepads.Current at the time of this call.
                // Start makes these calls once.
                layerInput.AddKey(button, InputGamepads.Current);
            }
            //-----------------------------------------------------
            public void AddKeyCode(InputGesture button)
            {
                gestureCords.Add(button);
            }
            //-----------------------------------------------------
            public void CheckGestureInput()
            {
                // Both flags are cleared first, so a gesture sets isAction and isGesture only on
                // the release frame where it is recognised.
                isAction = false;
                isGesture = false;
                if (!isPush)
                {
                    CheckGestureNotIsPush();
                }
                else
                {
                    CheckGestureIsPush();
                }
            }
            //-----------------------------------------------------
            public void CheckInput()
            {
                // Clears isAction again, dropping anything the gesture pass set this frame. Update
                // runs this only when no gesture completed.
                isAction = false;
                isGesture = false;
                if (!isPush)
                {
                    CheckInputNotIsPush();
                }
                else
                {
                    CheckInputIsPush();
                }

                // Hold mode keeps isAction true on every latched frame, including the press frame,
                // because the press branches leave isAction unset only in hold mode.
                if (modeHold && isPush)
                {
                    isAction = true;
                }
            }
            //-----------------------------------------------------
            public Vector2 GetTilt()
            {
                // Returns the first bound gamepad status with a non-zero X or Y, in binding order.
                // Null statuses are skipped, and zero is returned when nothing is tilted.
                Vector2 pos = Vector2.zero;
                foreach (InputGamepadButton key in padCords)
                {
                    InputStatusGamepadButton status = layerInput[key];
                    if (status != null)
                    {
                        if (status.X != 0 || status.Y != 0)
                        {
                            pos.x = status.X;
                            pos.y = status.Y;
                            break;
                        }
                    }
                }
                return pos;
            }
            //-----------------------------------------------------
            private void CheckGestureNotIsPush()
            {
                if (gestureCords.Count > 0)
                {
                    // IsTouchDown stays true while held, so tracking starts on the first held
                    // frame after the key was idle.
                    if (inputManager.IsTouchDown())
                    {
                        isPush = true;
                        // GetPosition returns the previous start value when neither hover movement
                        // nor touch movement is available.
                        Vector2 pos = GetPosition(gestureStartPosition);
                        gestureStartPosition = pos;
                        // The box collapses to the start point and grows from there on held
                        // frames.
                        gestureArea.xMin = pos.x;
                        gestureArea.xMax = pos.x;
                        gestureArea.yMin = pos.y;
                        gestureArea.yMax = pos.y;
                    }
                }
            }
            //-----------------------------------------------------
            private void CheckGestureIsPush()
            {
                // Gesture frames never leave isDown set.
                isDown = false;
                if (gestureCords.Count > 0)
                {
                    // Read before the release test, but it is not stored on the release frame. The
                    // end point used for classification is therefore the last held-frame position.
                    Vector2 pos = GetPosition(gestureEndPosition);
                    if (!inputManager.IsTouchDown())
                    {
                        isPush = false;
                        // A drag shorter than the minimum clears isPush and ends with no gesture
                        // and no action.
                        if (CheckGestureMoveMin())
                        {
                            if (CheckGesture())
                            {
                                isGesture = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        gestureEndPosition = pos;

                        // Each held frame widens the box to include the current position.
                        if (gestureArea.xMin > pos.x)
                        {
                            gestureArea.xMin = pos.x;
                        }
                        if (gestureArea.xMax < pos.x)
                        {
                            gestureArea.xMax = pos.x;
                        }
                        if (gestureArea.yMin > pos.y)
                        {
                            gestureArea.yMin = pos.y;
                        }
                        if (gestureArea.yMax < pos.y)
                        {
                            gestureArea.yMax = pos.y;
                        }
                    }
                }
            }
            //-----------------------------------------------------
            private Vector2 GetPosition(Vector2 def)
            {
                // Hover movement wins over touch movement, the reverse of GetMousePos's order. def
                // is returned unchanged when neither exists.
                Vector2 pos = def;
                if (inputManager.layerInput.MouseHoverMove != null)
                {
                    pos = inputManager.layerInput.MouseHoverMove.NowPosition;
                }
                else if (inputManager.layerInput.TouchMove != null)
                {
                    pos = inputManager.layerInput.TouchMove.NowPosition;
                }
                return pos;
            }
            //-----------------------------------------------------
            private void CheckInputNotIsPush()
            {
                // Checks mouse, then keyboard ids, then gamepad bindings for a new press. Left and
                // scroll return at once, skipping the later loops and the final isDown assignment,
                // so they set isDown themselves. isBreak leaves only the mouse loop.
                bool isBreak = false;
                foreach (InputMouseButton button in buttons)
                {
                    switch (button)
                    {
                        case InputMouseButton.Left:
                            // In non-hold mode a Left press sets no action; Left-bound keys fire
                            // on release in CheckInputIsPush.
                            if (inputManager.IsTouchDown())
                            {
                                isDown = true;
                                isPush = true;
                                return;
                            }
                            break;

                        case InputMouseButton.Forward:
                            // Scroll is a one-frame event. isAction fires even in hold mode, and
                            // on the next frame CheckInputIsPush clears isPush unconditionally.
                            if (layerInput.MouseScrollDelta.y > 0f)
                            {
                                isDown = true;
                                isPush = true;
                                isAction = true;
                                return;
                            }
                            break;

                        case InputMouseButton.Back:
                            if (layerInput.MouseScrollDelta.y < 0f)
                            {
                                isDown = true;
                                isPush = true;
                                isAction = true;
                                return;
                            }
                            break;

                        default:
                            // Other mouse buttons latch on Down and, outside hold mode, fire at
                            // once.
                            if (layerInput[button].Down())
                            {
                                isPush = true;
                                if (!modeHold)
                                {
                                    isAction = true;
                                }
                                isBreak = true;
                            }
                            break;
                    }
                    if (isBreak)
                    {
                        break;
                    }
                }
                foreach (int key in keyCords)
                {
                    // The first bound id that reports Down latches the key and stops the keyboard
                    // loop.
                    if (layerInput[key].Down())
                    {
                        isPush = true;
                        if (!modeHold)
                        {
                            isAction = true;
                        }
                        break;
                    }
                    else if (key == 8)
                    {
                        // Ids 8 and 9 are also matched against upward and downward scroll. These
                        // latch isPush but, unlike the Forward and Back mouse path, never set
                        // isAction.
                        if (layerInput.MouseScrollDelta.y > 0f)
                        {
                            isPush = true;
                            break;
                        }
                    }
                    else if (key == 9)
                    {
                        if (layerInput.MouseScrollDelta.y < 0f)
                        {
                            isPush = true;
                            break;
                        }
                    }
                }
                foreach (InputGamepadButton key in padCords)
                {
                    // Gamepad bindings follow the same rule as keyboard ids: the first Down
                    // latches the key.
                    if (layerInput[key].Down())
                    {
                        isPush = true;
                        if (!modeHold)
                        {
                            isAction = true;
                        }
                        break;
                    }
                }
                // isDown equals the new latch, so it is true only on the frame the press was
                // found.
                isDown = isPush;
            }
            //-------------------
            private void CheckInputIsPush()
            {
                // Starts false on each held frame and comes back true only while a bound id has a
                // positive LongPressTime.
                isDown = false;
                bool isBreak = false;
                foreach (InputMouseButton button in buttons)
                {
                    switch (button)
                    {
                        case InputMouseButton.Left:
                            // Left is released once IsTouchDown turns false. In non-hold mode this
                            // is where Left-bound keys get their action.
                            if (!inputManager.IsTouchDown())
                            {
                                isPush = false;
                                if (!modeHold)
                                {
                                    isAction = true;
                                }
                                isBreak = true;
                            }
                            break;

                        case InputMouseButton.Forward:
                            // Scroll bindings unlatch on the frame after the scroll, whatever the
                            // wheel does then.
                            isPush = false;
                            break;

                        case InputMouseButton.Back:
                            isPush = false;
                            break;

                        default:
                            // Other mouse buttons unlatch on Up without setting isAction.
                            if (layerInput[button].Up())
                            {
                                isPush = false;
                                isBreak = true;
                            }
                            break;
                    }
                    if (isBreak)
                    {
                        break;
                    }
                }
                foreach (int key in keyCords)
                {
                    // Any bound id that is being long-pressed keeps isDown true on held frames,
                    // even if a later id releases.
                    if (layerInput[key].LongPressTime > 0f)
                    {
                        isDown = true;
                    }
                    if (layerInput[key].Up())
                    {
                        isPush = false;
                        break;
                    }
                    else if (key == 8)
                    {
                        // Id 8 unlatches once upward scroll stops (y <= 0), and id 9 once downward
                        // scroll stops (y >= 0).
                        if (layerInput.MouseScrollDelta.y <= 0f)
                        {
                            isPush = false;
                            break;
                        }
                    }
                    else if (key == 9)
                    {
                        if (layerInput.MouseScrollDelta.y >= 0f)
                        {
                            isPush = false;
                            break;
                        }
                    }
                }
                foreach (InputGamepadButton key in padCords)
                {
                    // A gamepad Up releases the latch whatever the mouse and keyboard bindings
                    // report.
                    if (layerInput[key].Up())
                    {
                        isPush = false;
                        break;
                    }
                }
                // Makes isDown false on the release frame even if a long press set it above.
                if (!isPush)
                {
                    isDown = false;
                }
            }
            //-----------------------------------------------------
            private bool CheckGestureMoveMin()
            {
                // Compares the squared distance with 40000, which is a 200-unit minimum drag with
                // no square root. Example: start (0,0) and end (120,160) give 14400 + 25600 =
                // 40000, which passes, while end (100,100) gives 20000 and fails.
                double xx = gestureEndPosition.x - gestureStartPosition.x;
                double yy = gestureEndPosition.y - gestureStartPosition.y;
                double double_value = xx * xx + yy * yy;
                return (double_value >= 40000);
            }
            //------------------
            private bool CheckGesture()
            {
                // Splits the bounding box into thirds. An axis is tested when its extent exceeds a
                // third of the other axis, and a swipe matches when it starts in the first third
                // and ends in the last, or the reverse. Example: start (0,0), end (300,50), box
                // 300x50: 300 > 50/3, a third is 100, start third 0 and end third 2 give
                // MoveRight, and 50 > 100 fails, so there is no vertical test.
                float width = gestureArea.width;
                float height = gestureArea.height;
                float startX = gestureStartPosition.x - gestureArea.xMin;
                float startY = gestureStartPosition.y - gestureArea.yMin;
                float endX = gestureEndPosition.x - gestureArea.xMin;
                float endY = gestureEndPosition.y - gestureArea.yMin;

                // For a roughly square box both axis tests run, and either of them may set
                // isAction.
                if (width > (height / 3f))
                {
                    float x = width / 3f;
                    int startNum;
                    int endNum;

                    if (startX < x)
                    {
                        startNum = 0;
                    }
                    else if (startX < x * 2)
                    {
                        startNum = 1;
                    }
                    else
                    {
                        startNum = 2;
                    }
                    if (endX < x)
                    {
                        endNum = 0;
                    }
                    else if (endX < x * 2)
                    {
                        endNum = 1;
                    }
                    else
                    {
                        endNum = 2;
                    }
                    if (startNum == 0 && endNum == 2)
                    {
                        // 右移動
                        if (gestureCords.Contains(InputGesture.MoveRight))
                        {
                            isAction = true;
                        }
                    }
                    else if (startNum == 2 && endNum == 0)
                    {
                        // 左移動
                        if (gestureCords.Contains(InputGesture.MoveLeft))
                        {
                            isAction = true;
                        }
                    }
                }
                if (height > (width / 3f))
                {
                    float y = height / 3f;
                    int startNum;
                    int endNum;

                    if (startY < y)
                    {
                        startNum = 0;
                    }
                    else if (startY < y * 2)
                    {
                        startNum = 1;
                    }
                    else
                    {
                        startNum = 2;
                    }
                    if (endY < y)
                    {
                        endNum = 0;
                    }
                    else if (endY < y * 2)
                    {
                        endNum = 1;
                    }
                    else
                    {
                        endNum = 2;
                    }
                    if (startNum == 0 && endNum == 2)
                    {
                        // 下移動
                        if (gestureCords.Contains(InputGesture.MoveDown))
                        {
                            isAction = true;
                        }
                    }
                    else if (startNum == 2 && endNum == 0)
                    {
                        // 上移動
                        if (gestureCords.Contains(InputGesture.MoveUp))
                        {
                            isAction = true;
                        }
                    }
                }
                // isAction was cleared by CheckGestureInput before this pass, so it is true only
                // when a bound direction matched.
                return isAction;
            }
        }

        /// <summary>
        /// One entry per InputTable.KEY value, filled in Start. Before Start, every query falls
        /// back to its not-found result.
        /// </summary>
        private Dictionary<InputTable.KEY, KeyState> keyStates = new Dictionary<InputTable.KEY, KeyState>();

        private InputTable inputTable = null;

        private GameObject SceneButton = null;
        /// <summary>
        /// When false, the key queries, the touch checks, IsOnSceneButton and GetMousePos all
        /// report nothing.
        /// </summary>
        private bool isEnable = true;
        /// <summary>
        /// Kept even while SceneButton is null, so that CreateSceneButton activates the object to
        /// match.
        /// </summary>
        private bool isEnableSceneButton = false;
        private bool enableHideCursor = true;

        /// <summary>
        /// Last mouse position seen by the auto-hide logic. It is compared each frame to detect
        /// movement.
        /// </summary>
        private Vector2 cursorPos = Vector2.zero;
        /// <summary>
        /// Seconds the cursor has stayed still, compared with the configured auto-hide time.
        /// </summary>
        private float noMoveCursorTime = 0f;

        /// <summary>
        /// (-1,-1) means there is no position. It is returned when input is disabled or when no
        /// movement data exists.
        /// </summary>
        public Vector2 emptyMousePosition { get; private set; } = new Vector2(-1, -1);
        private Vector2 clickMousePosition = Vector2.zero;
        /// <summary>
        /// Whether the most recent IsTouchDown landed on the scene button. IsTouchUp uses it to
        /// ignore a release on the button when the press began elsewhere.
        /// </summary>
        private bool isPushScene = false; 
        public LayerInputWrapper layerInput { get; private set; }

        /// <summary>
        /// Virtual cursor stored by SetVirtualCursorPosition. It starts at emptyMousePosition,
        /// which lies outside any area with a non-negative origin.
        /// </summary>
        private Vector2 cursorPosiiton = Vector2.zero;

        /// <summary>
        /// While set, IsOnSceneButton always returns false.
        /// </summary>
        public ScriptTask ActiveTask { get; set; } = null;
        private bool clickMouse = false;
        /// <summary>
        /// Bounds for GetVirtualCursorPosision. It starts as the full screen resolution.
        /// </summary>
        private Rect enableCursorArea;

        bool showCursor = false;

        void Start() 
        {
            // Created first, because every KeyState built below keeps this same wrapper.
            layerInput = new LayerInputWrapper(InputLayerType.UserInterface, 5);
            cursorPosiiton = emptyMousePosition;
            ResetCursorArea();

            inputTable = new InputTable();
            inputTable.LoadTable();
            // Every enum value gets a state, so later keyStates[key] lookups for assigned keys
            // always succeed.
            foreach (InputTable.KEY key in Enum.GetValues(typeof(InputTable.KEY)))
            {
                KeyState state = new KeyState(Enum.GetName(typeof(InputTable.KEY), key), layerInput, this);
                keyStates.Add(key, state);
            }
            // Mouse, gamepad and gesture values go into the KeyState lists. Any other value is
            // assigned in layerInput under the key's own enum id, which the AddKeyCode call after
            // the inner loop lets CheckInput read.
            foreach (var pair in inputTable.KeyAssigns)
            {
                InputTable.KEY key = pair.Key;
                foreach (object val in pair.Value)
                {
                    if (val is InputMouseButton)
                    {
                        InputMouseButton button = (InputMouseButton)val;
                        keyStates[key].AddKeyCode(button);
                    }
                    else if (val is InputGamepadButton)
                    {
                        InputGamepadButton pad = (InputGamepadButton)val;
                        keyStates[key].AddKeyCode(pad);
                    }
                    else if (val is InputGesture)
                    {
                        InputGesture gesture = (InputGesture)val;
                        keyStates[key].AddKeyCode(gesture);
                    }
                    else
                    {
                        layerInput.Assign((int)key, val);
                    }
                }
                // Added once for each assigned key, even when none of its values went through
                // Assign.
                keyStates[key].AddKeyCode((int)key);
            }
            // スキップボタンだけホールドモード
            keyStates[InputTable.KEY.SkipForce].modeHold = true;

            // The collider is created before the stored enable flag is applied to it.
            CreateSceneButton();
            EnableSceneButton(isEnableSceneButton);

            // Seeds auto-hide with the current position so the cursor does not count as moved on
            // the first frame.
            cursorPos = GetMousePos();
        }
        //-----------------------------------------------------
        void Update()
        {
            // Clears the wrapper's done latch first, so touch queries made this frame are not
            // silenced by an earlier SetDone.
            layerInput.Reset();
            {
                bool gestureFlag = false;
                //-------------------
                foreach (var state in keyStates.Values)
                {
                    // Stops at the first key that completes a gesture, so later keys are not
                    // gesture-checked this frame.
                    state.CheckGestureInput();
                    if (state.isGesture)
                    {
                        gestureFlag = true;
                        break;
                    }
                }
                // A completed gesture wins the frame. Every other key is reset, which drops any
                // latched press, and CheckInput is skipped for all keys.
                if (gestureFlag)
                {
                    foreach (var state in keyStates.Values)
                    {
                        if (!state.isGesture)
                        {
                            state.Reset();
                        }
                    }
                }
                else
                {
                    foreach (var state in keyStates.Values)
                    {
                        state.CheckInput();
                    }
                }
            }
            //-------------------
            if (enableHideCursor)
            {
                if (SystemData.Instance.IsFocus)
                {
                    if (ConfigData.Instance.Effect.CursorAutoHide)
                    {
                        //-------------------
                        if (Cursor.visible)
                        {
                            // The timer runs only while the cursor stays still and there is no
                            // touch activity. Example: with CursorAutoHideTime at 3, a cursor left
                            // still for 3 seconds is hidden and the timer restarts from 0.
                            if (cursorPos == GetMousePos() && !layerInput.IsTouchDown() && !layerInput.IsTouchUp())
                            {
                                noMoveCursorTime += Time.deltaTime;
                                if (noMoveCursorTime >= ConfigData.Instance.Effect.CursorAutoHideTime)
                                {
                                    noMoveCursorTime = 0f;
                                    Cursor.visible = false;
                                }
                            }
                            else
                            {
                                cursorPos = GetMousePos();
                                noMoveCursorTime = 0f;
                            }
                        }
                        else
                        {
                            // While the cursor is hidden, any movement or touch shows it again and
                            // restarts the timer.
                            if (cursorPos != GetMousePos() || layerInput.IsTouchDown() || layerInput.IsTouchUp())
                            {
                                noMoveCursorTime = 0f;
                                cursorPos = GetMousePos();
                                Cursor.visible = true;
                            }
                        }
                        //-------------------
                    }
                }
                else
                {
                    // Without window focus the cursor is forced visible, and the timer is left as
                    // it is.
                    if (!Cursor.visible)
                    {
                        Cursor.visible = true;
                    }
                }
            }
            else
            {
                // With auto-hide turned off through EnableHideCursor, the cursor is always kept
                // visible.
                if (!Cursor.visible)
                {
                    Cursor.visible = true;
                }
            }
            //-------------------
            if (IsAction(InputTable.KEY.Minimize))
            {
                WinAPI.Instance.MinimizeWindow();
            }
            if (IsAction(InputTable.KEY.Screen))
            {
                // Toggles the screen mode. Full screen switches to a window at the stored
                // WindowResolution, and a window switches to full screen at the display's current
                // resolution.
                if (Screen.fullScreen)
                {
                    Vector2 size = DalraDor.Instance.SystemData.WindowResolution;
                    Screen.SetResolution((int)size.x, (int)size.y, false);
                }
                else
                {
                    Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
                }
            }
        }
        //-----------------------------------------------------
        public bool IsAction(InputTable.KEY key)
        {
            // All three flag queries return false while disabled or before Start has filled
            // keyStates.
            if (!isEnable)
            {
                return false;
            }
            if (!keyStates.ContainsKey(key))
            {
                return false;
            }
            return keyStates[key].isAction;
        }
        //-----------------------------------------------------
        public bool IsPush(InputTable.KEY key)
        {
            if (!isEnable)
            {
                return false;
            }
            if (!keyStates.ContainsKey(key))
            {
                return false;
            }
            return keyStates[key].isPush;
        }
        //-----------------------------------------------------
        public bool IsDown(InputTable.KEY key)
        {
            if (!isEnable)
            {
                return false;
            }
            if (!keyStates.ContainsKey(key))
            {
                return false;
            }
            return keyStates[key].isDown;
        }
        //-----------------------------------------------------
        public bool IsSkip()
        {
            if (!isEnable)
            {
                return false;
            }
            // SkipForce is in hold mode, so this is true on every frame the skip key stays
            // latched.
            return IsAction(InputTable.KEY.SkipForce);
        }
        //-----------------------------------------------------
        public Vector2 GetStickTilt(InputTable.KEY key)
        {
            // Unlike the flag queries, this ignores isEnable.
            if (!keyStates.ContainsKey(key))
            {
                return Vector2.zero;
            }
            return keyStates[key].GetTilt();
        }
        //-----------------------------------------------------
        public Vector2 GetArrowTilt()
        {
            // Up beats Down and Left beats Right, so with Up and Down both pushed y is 1. It uses
            // IsPush and is therefore zero while disabled.
            Vector2 tilt = Vector2.zero;

            if (IsPush(InputTable.KEY.Up)) { tilt.y = 1; }
            else if (IsPush(InputTable.KEY.Down)) { tilt.y = -1; }

            if (IsPush(InputTable.KEY.Left)) { tilt.x = -1; }
            else if (IsPush(InputTable.KEY.Right)) { tilt.x = 1; }

            return tilt;
        }
        //-----------------------------------------------------
        public void ResetKey(InputTable.KEY key)
        {
            // Unknown keys are ignored.
            if (keyStates.ContainsKey(key))
            {
                keyStates[key].Reset();
            }
        }
        //-----------------------------------------------------
        private void CreateSceneButton()
        {
            // Places the object at minus half the resolution and offsets the collider centre by
            // plus half, so the box covers the full resolution centred on the default 2D layer's
            // position. Example: 1920x1080 puts the object at (-960,-540) and the centre at
            // (960,540).
            GameObject newObject = new GameObject("SceneButton");
            BoxCollider collider = newObject.AddComponent<BoxCollider>();

            Visual2DLayerSet layer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet;
            Vector3 pos = SystemData.Instance.ScreenResolution;
            pos.x = -(pos.x / 2f);
            pos.y = -(pos.y / 2f);
            // z comes from CalcPriority and replaces any z the resolution value supplied. 4000
            // gives 6000 before the layer offset is added.
            pos.z = CalcPriority(4000f);
            pos += layer.transform.position;
            newObject.transform.position = pos;

            collider.size = SystemData.Instance.ScreenResolution;
            collider.center = SystemData.Instance.ScreenResolution / 2f;

            SceneButton = newObject;
            SceneButton.SetActive(isEnableSceneButton);
        }
        //-----------------------------------------------------
        private float CalcPriority(float pri)
        {
            // Inverts a priority into a z value, so a higher priority gives a smaller value: 4000
            // gives 6000 and 9000 gives 1000.
            return 10000 - pri;
        }
        //-----------------------------------------------------
        private bool IsTouchDown()
        {
            // Reports a held touch and records whether it is over the scene button. It fires on
            // every held frame, so isPushScene follows the latest frame.
            if (!isEnable)
            {
                return false;
            }
            if (layerInput.IsTouchDown())
            {
                if (IsOnSceneButton())
                {
                    isPushScene = true;
                    return true;
                }
                else
                {
                    isPushScene = false;
                    return true;
                }
            }
            return false;
        }
        //-----------------------------------------------------
        private bool IsTouchUp()
        {
            if (!isEnable)
            {
                return false;
            }
            // A release on the scene button counts only if the press was also on it, while
            // releases elsewhere always count. isPushScene is cleared in both cases.
            if (layerInput.IsTouchUp())
            {
                if (IsOnSceneButton())
                {
                    bool isFlag = isPushScene;
                    isPushScene = false;
                    return isFlag;
                }
                else
                {
                    isPushScene = false;
                    return true;
                }
            }
            return false;
        }
        //-----------------------------------------------------
        public bool IsOnSceneButton()
        {
            if (!isEnable)
            {
                return false;
            }
            if (ActiveTask != null)
            {
                return false;
            }
            // シーン変更ボタン
            {
                // Casts a ray from Camera.main through the mouse position converted to window
                // coordinates. Only the nearest hit is compared, so any collider in front of the
                // button hides it, and an inactive button is never hit.
                Vector2 pos = GetMouseScreenPos();
                RaycastHit rayHit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(pos), out rayHit))
                {
                    if (rayHit.collider.gameObject == SceneButton)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        //-----------------------------------------------------
        public Vector2 GetMousePos()
        {
            if (!isEnable)
            {
                return emptyMousePosition;
            }
            // Touch position takes priority over mouse movement.
            if (layerInput != null)
            {
                if (layerInput.TouchMove != null)
                {
                    return layerInput.TouchMove.NowPosition;
                }
                if (layerInput.MouseMove != null)
                {
                    return layerInput.MouseMove.NowPosition;
                }
            }
            return emptyMousePosition;
        }
        //-----------------------------------------------------
        public Vector2 GetMouseScreenPos()
        {
            // Converts the game-space position into window coordinates through SystemData. The
            // (-1,-1) fallback is converted as well.
            return SystemData.GetPositionWindowFromGame(GetMousePos());
        }
        //-----------------------------------------------------
        public void Enable(bool enable)
        {
            isEnable = enable;
        }
        //-----------------------------------------------------
        public void EnableHideCursor(bool enable)
        {
            enableHideCursor = enable;
        }
        //-----------------------------------------------------
        public bool IsEnableHideCursor()
        {
            return enableHideCursor;
        }
        //-----------------------------------------------------
        public void EnableSceneButton(bool enable)
        {
            // SceneButton is null until CreateSceneButton runs, so before that only the flag is
            // stored.
            if (SceneButton != null)
            {
                SceneButton.SetActive(enable);
            }
            isEnableSceneButton = enable;
        }
        //-----------------------------------------------------
        public void ChangeSceneButtonPriority(float pri)
        {
            // Requires Start to have created SceneButton. Only z changes, so the covered area
            // stays the same.
            Vector3 newPos = SceneButton.transform.position;
            newPos.z = CalcPriority(pri);
            SceneButton.transform.position = newPos;
        }
        //-----------------------------------------------------
        public void ResetState()
        {
            // Drops every latched press, flag and gesture track, and keeps the bindings.
            foreach (var state in keyStates.Values)
            {
                state.Reset();
            }
        }
        //-----------------------------------------------------
        public void SetVirtualCursorPosition(Vector2 pos)
        {
            cursorPosiiton = pos;
            UpdateCursorPosition();
        }
        //-----------------------------------------------------
        public Vector2 GetVirtualCursorPosision()
        {
            // Rect.Contains includes the min edges and excludes the max edges. For an area 1920
            // wide starting at 0, x = 1920 is outside and (-1,-1) is returned.
            if (enableCursorArea.Contains(cursorPosiiton))
            {
                return cursorPosiiton;
            }
            return emptyMousePosition;
        }
        //-----------------------------------------------------
        public Vector2 GetCursorPosision()
        {
            return clickMousePosition;
        }

        //-----------------------------------------------------
        private void UpdateCursorPosition()
        {
        }
        //-----------------------------------------------------
        public void ResetVirtualCursorPosition()
        {
            // Clearing ActiveTask lets IsOnSceneButton hit the scene button again.
            ActiveTask = null;
        }
        //-----------------------------------------------------
        public bool IsClickMouse(out Vector2 pos)
        {
            pos = clickMousePosition;
            return clickMouse;
        }
        //-----------------------------------------------------
        public void ResetCursorArea()
        {
            // The area's origin is (0,0) and its size is the screen resolution.
            enableCursorArea = new Rect(0, 0, SystemData.Instance.ScreenResolution.x, SystemData.Instance.ScreenResolution.y);
        }
        //-----------------------------------------------------
        public void SetCursorArea(Rect rect)
        {
            enableCursorArea = rect;
        }
        //-----------------------------------------------------
        public Rect GetCursorArea()
        {
            return enableCursorArea;
        }
        //-----------------------------------------------------
        public void ShowCursor(bool show)
        {
            showCursor = show;
        }
        //-----------------------------------------------------
        public void OnApplicationFocus()
        {
            // Reset clears the latched SkipForce press. In hold mode that latch would otherwise
            // keep IsSkip true every frame until an Up was seen.
            ResetKey(InputTable.KEY.SkipForce);
        }
    }
}
