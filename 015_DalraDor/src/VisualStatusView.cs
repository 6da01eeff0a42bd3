/*
 * A debug panel that shows and edits the visual status (anchor, position, scale, rotation) of one
 * layer chosen by a target type and a bank number, taken from the graphic, plane, relative-status,
 * camera and emote managers. Edits come from the InputVector fields through OnValueChanged, from
 * drags and arrow keys on a full-screen input layer, and from the mouse wheel. Each of these
 * writes statusSet.Now and then echoes the value back into its field. A second input layer the
 * size of the panel lets the panel itself be dragged across the game screen. ToggleView pushes
 * every manager's status when the panel opens and pops it when it closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using DalraDor.UnityUI;
using DalraDor.Input;
using DalraDor.Status;
using DalraDor.Module;

namespace DalraDor
{
    public class VisualStatusView : MonoBehaviour, IParentInputVector
    {
        /// <summary>
        /// Each entry is given this view as its parent in Awake, and the Display methods write to
        /// the slot at the matching VisualStatusType index.
        /// </summary>
        public InputVector[] children = default;
        public UnityEngine.UI.Text ViewText = default;
        public UnityEngine.UI.Text ViewFile = default;
        public UnityEngine.UI.Text ViewColor = default;
        public UnityEngine.UI.Text ViewTone = default;
        public UnityEngine.UI.Text ViewDisplay = default;
        public UnityEngine.UI.Text ViewTarget = default;

        /// <summary>
        /// Last bank used for each target index, so switching back to a target restores its bank.
        /// </summary>
        private Dictionary<int, int> selectedBanks = new();
        /// <summary>
        /// Header labels indexed by selectedTarget; the switch in SetVisualStatus uses the same
        /// indices 0 to 6.
        /// </summary>
        private string[] TargetNames = new []{ "BG", "CG", "EG", "FG", "PL", "Cam", "MPL" };
        private int selectedTarget;
        private int selectedBank;
        /// <summary>
        /// Maps targets 0 to 3 to graphic types; targets 4 and above don't use it.
        /// </summary>
        private GraphicType[] graphicTypes = new[] {
            GraphicType.Bg, GraphicType.Cg, GraphicType.Eg, GraphicType.Fg
        };

        private RectTransform rectTransform;
        private LayerInput layerInputUI = null;
        private LayerInput layerInputScreen = null;
        /// <summary>
        /// Top-left of the panel in game coordinates; it is committed only at drag end, while drag
        /// moves only reposition the transform.
        /// </summary>
        private Vector2 Position;
        /// <summary>
        /// Panel size read once from sizeDelta in Awake; GetLayerInputRect converts it into
        /// LayerInputSize in game units.
        /// </summary>
        private Vector2 Size;
        private Vector2 LayerInputSize;

        private DragEventInfo dragEventLeft = null;
        private DragEventInfo dragEventRight = null;
        
        private GraphicManager graphicManager = null;
        private PlaneManager planeManager = null;
        private RelativeStatusManager relativeStatusManager = null;
        private CameraManager cameraManager = null;
        private EmotePlaneManager emoteManager = null;

        /// <summary>
        /// True while any child field has input focus, so arrow keys and wheel scrolls meant for
        /// typing don't also move or scale the target.
        /// </summary>
        private bool IsInputFocused
        {
            get
            {
                foreach (var child in children)
                {
                    if (child?.isFocused ?? false)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        

        /// <summary>
        /// Starts true in Awake, so the first ToggleView call hides the panel and pops status.
        /// </summary>
        private bool IsActive;
        

        private void Awake()
        {
            // The scale field is switched to percent display.
            children[(int)VisualStatusType.Scale]?.SetPercent(true);
            
            //子オブジェクトにView情報を事前で取得していく
            foreach (var item in children)
            {
                item.SetParent(this);
            }

            //マネージャ取得
            graphicManager = KeyManager<GraphicManager, CsGraphic>.Instance;
            // Managers are cached once here, while ToggleView fetches them again through
            // KeyManager for push and pop.
            planeManager = KeyManager<PlaneManager, CsPlaneBase>.Instance;
            relativeStatusManager = KeyManager<RelativeStatusManager, RelativeStatus>.Instance;
            cameraManager = KeyManager<CameraManager, CsCamera>.Instance;
            emoteManager = KeyManager<EmotePlaneManager, CsEmotePlane>.Instance;
            
            rectTransform = gameObject.GetComponent<RectTransform>();
            Size = rectTransform.sizeDelta;
            Position = new Vector2(0,0);

            var rect = GetLayerInputRect();
            //レイヤ作成
            layerInputUI = new LayerInput(InputLayerType.System, 10, rect);
            // SetRect combines Position with the LayerInputSize that GetLayerInputRect has just
            // stored, so this call must come after it.
            SetRect();
            rect = layerInputUI.LayerRect;
            
            // Touch drags on the panel's own layer move the panel; see OnDragEvent.
            layerInputUI.AddDragEvent(DragButtonID.Touch, OnDragEvent);
            layerInputUI.SetActive(false);
            
            //操作用レイヤ作成
            layerInputScreen = new LayerInput(InputLayerType.System, 11);
            // This layer has no rect, and touch and right-button drags share one handler that
            // tells them apart by e.ID; the right-button info is kept so MoveWithCursorKeys can
            // check whether a right drag is in progress.
            dragEventLeft = layerInputScreen.AddDragEvent(DragButtonID.Touch, OnDragEventScreen);
            dragEventRight = layerInputScreen.AddDragEvent(DragButtonID.RightButton, OnDragEventScreen);
            layerInputScreen.SetActive(false);
            
            //移動用キー
            layerInputScreen.AddKey(Key.LeftArrow);
            layerInputScreen.AddKey(Key.RightArrow);
            layerInputScreen.AddKey(Key.UpArrow);
            layerInputScreen.AddKey(Key.DownArrow);

            //表示切り替え
            IsActive = true;
            
            // Rescales the panel position and input rect when the resolution changes.
            SingletonClass<DalraDorEvent>.Instance.AddResolutionEvent(OnChangeResolution);
        }

        private void Start()
        {
            // Resolves the initial target (BG, bank 0), then places the panel at Position (0,0).
            SetVisualStatus();
            OnChangePosition(Position);
        }

        private void Update()
        {
            MoveWithCursorKeys();
        }

        private void MoveWithCursorKeys()
        {
            // No target has been resolved yet, so there is nothing to move.
            if (statusSet == null)
            {
                return;
            }
            
            //入力に集中してるなら、スキップ
            if (IsInputFocused)
            {
                return;
            }
            
            {//ドラッグ中に動かそうとしたとき中止されるのを防ぎたい
                // The wheel is ignored during a right-button drag, because that drag recomputes
                // scale from dragStartScale and would undo a wheel change.
                if (!dragEventRight.IsDragging)
                {
                    Vector2 scrollDelta = Mouse.current.scroll.ReadValue();
                    if (!Mathf.Approximately(scrollDelta.y, 0))
                    {
                        // Only Scale.x is read, and the result is applied to both x and y with z
                        // fixed at 1; a wheel delta of 120 adds 1.2.
                        float scale = statusSet.Now.Scale.x;
                        //スクロールで跳ね上がるので大きく減らす
                        scale += scrollDelta.y * 0.01f;
                        statusSet.Now.Scale = new Vector3(scale,scale,1);
                        DisplayScale();
                    }
                }
            }
            

            // Each arrow press is one step: right +1 and left -1 on x, down +1 and up -1 on y;
            // pressing both keys of a pair cancels out.
            int x, y;
            x = layerInputScreen[Key.RightArrow].Down() ? 1 : 0;
            x -= layerInputScreen[Key.LeftArrow].Down() ? 1 : 0;
            y = layerInputScreen[Key.DownArrow].Down() ? 1 : 0;
            y -= layerInputScreen[Key.UpArrow].Down() ? 1 : 0;
            
            if (x == 0 && y == 0)
            {
                return;
            }

            // Holding either Shift key makes each step 10 units.
            if (Keyboard.current[Key.LeftShift].isPressed || Keyboard.current[Key.RightShift].isPressed)
            {
                x *= 10;
                y *= 10;
            }

            statusSet.Now.Position += new Vector3(x, y, 0);
            DisplayPosition();
        }

        public void ToggleView()
        {
            // Status is pushed on every manager when the panel opens and popped when it closes, so
            // the two calls stay paired only as long as this method alone flips IsActive.
            IsActive = !IsActive;
            gameObject.SetActive(IsActive);
            layerInputUI.SetActive(IsActive);
            layerInputScreen.SetActive(IsActive);
            
            if (IsActive)
            {
                KeyManager<GraphicManager, CsGraphic>.Instance.PushStatus();
                KeyManager<PlaneManager, CsPlaneBase>.Instance.PushStatus();
                KeyManager<RelativeStatusManager, RelativeStatus>.Instance.PushStatus();
                KeyManager<CameraManager, CsCamera>.Instance.PushStatus();
                KeyManager<EmotePlaneManager, CsEmotePlane>.Instance.PushStatus();
                // Reloads the selected target after the push so the fields show current values.
                SetVisualStatus();
            }
            else
            {
                KeyManager<GraphicManager, CsGraphic>.Instance.PopStatus();
                KeyManager<PlaneManager, CsPlaneBase>.Instance.PopStatus();
                KeyManager<RelativeStatusManager, RelativeStatus>.Instance.PopStatus();
                KeyManager<CameraManager, CsCamera>.Instance.PopStatus();
                KeyManager<EmotePlaneManager, CsEmotePlane>.Instance.PopStatus();
            }
            
            //デバッグ画面連動
            SingletonClass<ModuleManager>.Instance.ToggleDevelopView(IsActive);
        }

        /// <summary>
        /// Rescales Position by old over new screen size on each axis; x 100 going from 1920 to
        /// 1280 wide becomes 150. GetLayerInputRect is called to refresh LayerInputSize, which
        /// SetRect then uses; the panel's transform is not moved here.
        /// </summary>
        public void OnChangeResolution(object sender, ResolutionEventArgs e)
        {
            //座標比率調整
            Position.x = Position.x * e.oldScreenSize.x / e.newScreenSize.x;
            Position.y = Position.y * e.oldScreenSize.y / e.newScreenSize.y;
            
            //ウィンドウ更新後の情報でLayerを更新
            GetLayerInputRect();
            SetRect();
        }

        //ウィンドウからゲーム解像度のRectを作成する
        private Rect GetLayerInputRect()
        {
            // Converts Size to game units by the game-to-window ratio, taking the window size from
            // Screen.width and Screen.height; the result is stored in LayerInputSize and returned
            // as a rect at the origin.
            var gameResolution = SingletonClass<SystemData>.Instance.ScreenResolution;
            
            var windowResolution = SingletonClass<SystemData>.Instance.WindowResolution;
            windowResolution.x = Screen.width;
            windowResolution.y = Screen.height;

            var x = Size.x * gameResolution.x / windowResolution.x;
            var y = Size.y * gameResolution.y / windowResolution.y;
            LayerInputSize = new Vector2(x, y);
            return new Rect(0,0,LayerInputSize.x,LayerInputSize.y);
        }

        private void SetFilePath(string path)
        {
            ViewFile.text = path;
        }
        

        private CommonVisualStatusSet statusSet = null;
        private CsLayerBase currentLayer = null;
        
        private void SetVisualStatus()
        {
            // The header shows the target name and bank, for example "CG 3".
            var text = TargetNames[selectedTarget] + " " + selectedBank;
            ViewText.text = text;
            SetFilePath("");
            // The file path and currentLayer are cleared first. If the target is missing, the
            // method returns before DisplayStatus, which leaves statusSet on the previously
            // resolved set and the fields unchanged.
            currentLayer = null;
            
            switch (selectedTarget)
            {
                
                //Graph
                case 0://bg
                case 1://cg
                case 2://eg
                case 3://fg
                    // Targets 0 to 3 share one path: the graphic type from graphicTypes and the
                    // bank together form the manager key.
                    var graphicType = graphicTypes[selectedTarget];
                    var key = graphicManager.GetKeyString(graphicType, selectedBank);
                    var layerGraphic = graphicManager[key];
                    if (layerGraphic == null)
                    {
                        return;
                    }
                    statusSet = layerGraphic.VisualStatusSet;
                    currentLayer = layerGraphic;
                    
                    SetFilePath(layerGraphic.FileName);
                    break;
                
                // Planes show no file path.
                case 4://sp
                    key = planeManager.GetKeyString(selectedBank);
                    var layerPlane = planeManager[key];
                    if (layerPlane == null)
                    {
                        return;
                    }
                    statusSet = layerPlane.VisualStatusSet;
                    currentLayer = layerPlane;
                    break;
                
                case 5://camera
                    // Bank 0 of the camera target is the relative-status entry and other banks are
                    // cameras; neither sets currentLayer, so the target line stays blank.
                    if (selectedBank == 0)
                    {
                        key = relativeStatusManager.GetKeyString(selectedBank);
                        var status = relativeStatusManager[key];
                        if (status == null)
                        {
                            return;
                        }
                        statusSet = status.VisualStatusSet;
                    }
                    else
                    {
                        key = cameraManager.GetKeyString(selectedBank);
                        var cam = cameraManager[key];
                        if (cam == null)
                        {
                            return;
                        }
                        statusSet = cam.VisualStatusSet;
                    }
                    break;
                
                case 6://mpl
                    // Emote planes show the emote name in the file field.
                    key = emoteManager.GetKeyString(selectedBank, false);
                    var emotePlane = emoteManager[key];
                    if (emotePlane == null)
                    {
                        return;
                    }
                    statusSet = emotePlane.VisualStatusSet;
                    currentLayer = emotePlane;
                    
                    SetFilePath(emotePlane.emoteName);
                    break;

                default:
                    return;
            }

            DisplayStatus();
        }

        /// <summary>
        /// Saves the current bank under the old target, then restores the new target's saved bank,
        /// or 0 if there is none. BG at bank 2 switched to an unvisited CG gives bank 0, and
        /// switching back to BG gives bank 2 again.
        /// </summary>
        public void SetTarget(int id)
        {
            if (selectedTarget == id)
            {
                return;
            }

            selectedBanks[selectedTarget] = selectedBank;
            selectedTarget = id;

            if (!selectedBanks.TryGetValue(id, out var bank))
            {
                bank = 0;
            }

            selectedBank = bank;
            
            SetVisualStatus();
        }

        /// <summary>
        /// Reloads only when the bank actually changes.
        /// </summary>
        public void SetBank(int bank)
        {
            if (selectedBank == bank)
            {
                return;
            }
            
            selectedBank = bank;
            
            SetVisualStatus();
        }

        /// <summary>
        /// Writes the edited vector into statusSet.Now and pushes it back to the same field; ids
        /// other than the four vector types are logged and otherwise ignored.
        /// </summary>
        public void OnValueChanged(InputVector obj, Vector3 value)
        {
            var id = obj.InputID;
            Debug.Log($"ChangeValue [{id}] : {value}");
            switch (id)
            {
                case (int) VisualStatusType.Anchor:
                    statusSet.Now.Anchor = value;
                    DisplayBase();
                    break;
                case (int) VisualStatusType.Position:
                    statusSet.Now.Position = value;
                    DisplayPosition();
                    break;
                case (int) VisualStatusType.Scale:
                    statusSet.Now.Scale = value;
                    DisplayScale();
                    break;
                case (int) VisualStatusType.Rotate:
                    statusSet.Now.Rotate = value;
                    DisplayRotate();
                    break;
            }
        }

        private void DisplayStatus()
        {
            DisplayBase();
            DisplayPosition();
            DisplayScale();
            DisplayRotate();

            // Color is printed as stored, while tone goes through ColorToString with two decimals
            // per channel.
            var c32 = statusSet.Now.Color;
            ViewColor.text = $"RGBA({c32.r}   {c32.g}   {c32.b}   {c32.a})";
            
            var tone = statusSet.Now.Tone;
            ViewTone.text = ColorToString(tone);

            var display = statusSet.Now.IsDisplay ? "ON" : "OFF";
            ViewDisplay.text = "表示：" + display;
            // currentLayer is null for camera targets, which leaves the target text blank.
            var target = currentLayer?.TargetModeToSaveKey() ?? "";
            ViewTarget.text = "表示先：" + target;
        }

        private string ColorToString(Color color)
        {
            var result = new StringBuilder();
            result.Append("RGBA(");
            result.Append($"{color.r:f2}  ");
            result.Append($"{color.g:f2}  ");
            result.Append($"{color.b:f2}  ");
            result.Append($"{color.a:f2})");
            return result.ToString();
        }

        private void DisplayBase()
        {
            var vec = statusSet.Now.Anchor;
            DisplayVector((int)VisualStatusType.Anchor, vec);
        }

        private void DisplayPosition()
        {
            var vec = statusSet.Now.Position;
            DisplayVector((int)VisualStatusType.Position, vec);
        }
        
        private void DisplayScale()
        {
            var vec = statusSet.Now.Scale;
            DisplayVector((int)VisualStatusType.Scale, vec);
        }

        private void DisplayRotate()
        {
            var vec = statusSet.Now.Rotate;
            DisplayVector((int)VisualStatusType.Rotate, vec);
        }

        /// <summary>
        /// index is a VisualStatusType value used directly as an index into children.
        /// </summary>
        private void DisplayVector(int index, Vector3 value)
        {
            children[index].SetValue(value);
        }

        /// <summary>
        /// Converts the game position to window coordinates, then subtracts half the screen size to
        /// get a localPosition measured from the centre; a window point of (0,0) in a 1280x720
        /// window becomes (-640,-360).
        /// </summary>
        private void OnChangePosition(Vector2 position)
        {
            //左上原点
            var pos = SystemData.GetPositionWindowFromGame(position);
            //修正
            var x = pos.x - Screen.width / 2;
            var y = pos.y - Screen.height / 2;
            pos = new Vector2(x, y);
            
            //反映
            rectTransform.localPosition = pos;
        }

        private void SetRect()
        {
            // The UI layer's hit rect is Position plus the converted panel size, so this must run
            // again whenever either of them changes.
            var rect = new Rect(Position.x, Position.y, LayerInputSize.x, LayerInputSize.y);
            layerInputUI.LayerRect = rect;
        }
        
        /// <summary>
        /// Builds the panel's rect at the proposed position, passes it with the full game-screen
        /// rect to RectExtension.Inner, and returns the resulting corner as the new position.
        /// </summary>
        private Vector2 NormalizeDelta(Vector2 position)
        {
            //左上原点
            var resolution = SingletonClass<SystemData>.Instance.ScreenResolution;

            //どこまで移動できるか
            var newRect = new Rect(position.x, position.y, LayerInputSize.x, LayerInputSize.y);
            var rect = new Rect(0, 0, resolution.x, resolution.y);
            newRect = RectExtension.Inner(newRect, rect);
            return new Vector2(newRect.x, newRect.y);
        }

        /// <summary>
        /// Values captured at drag start; each move is computed from these plus the drag's
        /// DeltaPosition rather than added up frame by frame.
        /// </summary>
        private Vector3 dragStartPosition;
        private float dragStartScale;
        private float dragStartRotate;

        /// <summary>
        /// Handles drags on the panel itself: Move only repositions the transform as feedback, and
        /// End commits the bounded result to Position and the input rect.
        /// </summary>
        public void OnDragEvent(object sender, DragEventArgs e)
        {
            switch (e.Type)
            {
                case DragEventArgs.EventType.Start:
                    DragStart(e);
                    break;
                case DragEventArgs.EventType.Move:
                    DragMove(e);
                    break;
                case DragEventArgs.EventType.End:
                    DragEnd(e);
                    break;
            }
        }

        /// <summary>
        /// Nothing to capture here, because Move and End both read Position, which keeps its
        /// pre-drag value until End.
        /// </summary>
        private void DragStart(DragEventArgs e)
        {
        }

        private void DragEnd(DragEventArgs e)
        {
            //更新
            Position = NormalizeDelta(Position + e.DeltaPosition);
            SetRect();
        }

        /// <summary>
        /// Position isn't updated here, so each move adds the drag's DeltaPosition to the same
        /// starting point.
        /// </summary>
        private void DragMove(DragEventArgs e)
        {
            var pos = NormalizeDelta(Position + e.DeltaPosition);
            OnChangePosition(pos);
        }

        
        
        public void OnDragEventScreen(object sender, DragEventArgs e)
        {
            switch (e.Type)
            {
                case DragEventArgs.EventType.Start:
                    DragStartScreen(e);
                    break;
                case DragEventArgs.EventType.Move:
                    DragMoveScreen(e);
                    break;
                case DragEventArgs.EventType.End:
                    DragEndScreen(e);
                    break;
            }
        }
        
        /// <summary>
        /// Touch captures the position; the right button captures Scale.x and Rotate.z, the only
        /// components the right drag changes.
        /// </summary>
        private void DragStartScreen(DragEventArgs e)
        {
            if (statusSet == null)
            {
                return;
            }
            
            var status = statusSet.Now;
            var id = e.ID;
            switch (id)
            {
                case DragButtonID.Touch:
                    dragStartPosition = status.Position;
                    break;
                case DragButtonID.RightButton:
                    dragStartScale = status.Scale.x;
                    dragStartRotate = status.Rotate.z;
                    break;
            }
        }

        private void DragMoveScreen(DragEventArgs e)
        {
            if (statusSet == null)
            {
                return;
            }
            var status = statusSet.Now;
            var id = e.ID;
            switch (id)
            {
                case DragButtonID.Touch:
                    // A touch drag offsets the target from its starting position by the drag
                    // delta.
                    var pos = dragStartPosition + (Vector3)e.DeltaPosition;
                    status.Position = pos;
                    DisplayPosition();
                    break;
                case DragButtonID.RightButton:
                    //上下で拡大縮小、左右で回転
                    var sy = e.DeltaPosition.y;
                    var rz = e.DeltaPosition.x;
                    // Whichever axis moved further wins, and the other quantity is reset to its
                    // start value, so one right drag changes only scale or only rotation at a
                    // time; ties go to scale.
                    if (Mathf.Abs(sy) >= Mathf.Abs(rz))
                    {
                        //拡大縮小
                        var scale = dragStartScale - sy / 100f;
                        // A y delta of 50 from a start scale of 1 gives 0.5, and a negative y
                        // delta enlarges.
                        status.Scale = new Vector3(scale, scale, 1);
                        var rotate = status.Rotate;
                        rotate.z = dragStartRotate;//回転の初期化
                        status.Rotate = rotate;
                        DisplayScale();
                        DisplayRotate();
                    }
                    else
                    {
                        //回転
                        var rotate = status.Rotate;
                        // Rotation grows one-to-one with the x delta; a start of 0 and an x delta
                        // of 30 give 30.
                        rotate.z = dragStartRotate + rz;
                        status.Rotate = rotate;
                        
                        var scale = dragStartScale;//scaleの初期化
                        status.Scale = new Vector3(scale, scale, 1);
                        DisplayScale();
                        DisplayRotate();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Nothing to finish, because DragMoveScreen has already written the final values.
        /// </summary>
        private void DragEndScreen(DragEventArgs e)
        {
        }
    }
}
