/*
 * Shows a scrollable list of the label names found in the currently loaded script. When one is
 * chosen, it passes that label's info to the develop object's scene-select event. Input comes
 * through a LayerInput that Initialize builds lazily, on the first Update or the first Display
 * call, with each logical key mapped to the keyboard keys and gamepad buttons in KeyAssigns.
 * UpdatingSceneList and UpdateSceneList only raise flags, and the next Update acts on them, so the
 * list is always rebuilt during the view's own frame. LabelList is shared by list building and
 * click handling, with button text as the lookup key back to a label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using DalraDor.UnityUI;
using DalraDor.Develop;
using DalraDor.Script;
using DalraDor.Input;

namespace DalraDor
{
    public class SceneSelectView : CsScrollView
    {
        /// <summary>
        /// Each member's int value is the id registered in Initialize and read back in Update, so
        /// assignments and lookups go through the same cast.
        /// </summary>
        private enum KeyCode
        {
            Decide,
            Cancel,
            Reload,
            Toggle,
            Up,
            Down
        }
        
        /// <summary>
        /// Keyboard keys and gamepad buttons are mixed in one object list per action; Cancel has no
        /// keyboard key and Toggle has no gamepad button.
        /// </summary>
        private Dictionary<KeyCode, List<object>> KeyAssigns = new Dictionary<KeyCode, List<object>>
        {
            { KeyCode.Decide,   new List<object>{ Key.Enter, InputGamepadButton.South } },
            { KeyCode.Cancel,   new List<object>{ InputGamepadButton.East } },
            { KeyCode.Reload,   new List<object>{ Key.R, InputGamepadButton.West } },
            { KeyCode.Toggle,   new List<object>{ Key.S } },
            { KeyCode.Up,       new List<object>{ Key.UpArrow, InputGamepadButton.Up } },
            { KeyCode.Down,     new List<object>{ Key.DownArrow, InputGamepadButton.Down } },
        };
        
        private DevelopBase develop;

        /// <summary>
        /// Keyed by label name, so a later label with the same name replaces an earlier one and
        /// each name appears once in the list.
        /// </summary>
        private Dictionary<string, LabelInfo> LabelList = new Dictionary<string, LabelInfo>();
        
        public LayerInput LayerInput { get; private set; }
        public bool IsActive => LayerInput?.IsActive ?? false;
        /// <summary>
        /// This flag and the next are raised by UpdateSceneList and UpdatingSceneList, and cleared
        /// by Update when it acts on them.
        /// </summary>
        private bool isUpdatedLabel;
        private bool isUpdatingLabel;
        private bool isInitialized;
        /// <summary>
        /// Frames left before the first automatic list build: counting down from 2 reaches 0 on the
        /// second Update, which triggers one CreateSceneList, and it never fires again.
        /// </summary>
        private int updateTime = 2;

        public void Initialize()
        {
            // Set first so that Display and Update never run initialization twice.
            isInitialized = true;
            var rect = GetLayerInputRect();
            LayerInput = new LayerInput(InputLayerType.System, 20, rect);
            
            foreach (var assign in KeyAssigns)
            {
                LayerInput.Assign((int)assign.Key, assign.Value);
            }
            
            // The left stick is registered apart from KeyAssigns because Update reads its Y axis
            // for smooth scrolling rather than a press.
            LayerInput.AddKey(InputGamepadButton.LeftStick, InputGamepads.Current);
            
            // Keeps the input rect and on-screen placement in step with resolution changes.
            SingletonClass<DalraDorEvent>.Instance.AddResolutionEvent(OnChangeResolution);
        }

        protected override void Start()
        {
            base.Start();

            SetPosition();
            develop = SingletonMonoBehaviour<DalraDor>.Instance.Develop;
        }

        protected override void Update()
        {
            var checkList = false;
            if (updateTime > 0)
            {
                updateTime--;
                if (updateTime==0)
                {
                    checkList = true;
                }
            }
            
            // LayerInput stays null until the first Update or Display; CheckToggleDisplay guards
            // against that.
            if (!isInitialized)
            {
                Initialize();
            }
            
            //コンテンツof強制更新
            base.Update();

            
            //リスト更新中表示
            if (isUpdatingLabel)
            {
                // Cleared before drawing so the placeholder is shown once per request.
                isUpdatingLabel = false;
                DisplayUpdating();
            }
            
            
            //リスト更新
            if (isUpdatedLabel || checkList || LayerInput[(int)KeyCode.Reload].Down())
            {
                // The list is rebuilt on an explicit request, on the delayed first check, or when
                // Reload is pressed.
                isUpdatedLabel = false;
                CreateSceneList();
            }
            
            //キー入力
            var sign = LayerInput.GetSign((int)KeyCode.Up, (int)KeyCode.Down);
            if (sign != 0)
            {
                // sign is the combined Up/Down result and moves the cursor one entry from the
                // current selection.
                SetCursor(SelectedIndex + sign);
            }
            
            if (LayerInput[(int)KeyCode.Decide].Down())
            {
                // Nothing is chosen when the list is empty; the view still closes.
                if (Contents.Count > 0)
                {
                    OnButtonClick(Contents[SelectedIndex]);
                }
                Display(false);
            }
            
            if (LayerInput[(int)KeyCode.Cancel].Down())
            {
                Display(false);
            }
            
            //左スティック操作
            var deltaAxis = LayerInput[InputGamepadButton.LeftStick].Y;
            // Stick Y is scaled by -16, so pushing up gives a negative offset; for example, Y 0.5
            // moves the position by -8.
            AddCursorPosition(deltaAxis * -16);
        }

        public void OnChangeResolution(object sender, ResolutionEventArgs e)
        {
            var rect = GetLayerInputRect();
            LayerInput.LayerRect = rect;
            SetPosition();
        }

        //ウィンドウからゲーム解像度のRectを作成する
        private Rect GetLayerInputRect()
        {
            // A base 160 by 400 size is scaled from window pixels to game units, with the window
            // size taken from Screen.width and Screen.height; a 1280x720 game in a 1920x1080
            // window gives about 106.7 by 266.7.
            var rect = new Rect(0,0,160,400);
            var gameResolution = SingletonClass<SystemData>.Instance.ScreenResolution;
            var windowResolution = SingletonClass<SystemData>.Instance.WindowResolution;
            windowResolution.x = Screen.width;
            windowResolution.y = Screen.height;
            rect.width = rect.width * gameResolution.x / windowResolution.x;
            rect.height = rect.height * gameResolution.y / windowResolution.y;
            return rect;
        }
        

        private void SetPosition()
        {
            var rec = gameObject.GetComponent<RectTransform>();
            if (rec == null)
            {
                return;
            }

            // Each offset is half the difference between the view's own rect and the stored window
            // resolution, with y negated; a 200x500 view in a 1280x720 window gets localPosition
            // (-540, 110).
            var gameResolution = SingletonClass<SystemData>.Instance.WindowResolution;
            
            var x = gameResolution.x;
            var y = gameResolution.y;
            
            var width = (rec.rect.width - x) / 2;
            var height = (rec.rect.height - y) / 2;
            rec.localPosition = new Vector3(width, -height, 0);
        }
        
        public void UpdatingSceneList()
        {
            isUpdatingLabel = true;
        }
        
        public void UpdateSceneList()
        {
            isUpdatedLabel = true;
        }

        private void DisplayUpdating()
        {
            //初期化
            ClearContents();
            
            // Replaces the list with a single placeholder entry; OnButtonClick finds no label for
            // its text unless a label has that exact name.
            var content = CreateContent();
            content.Size = new Vector2(140, 20);
            content.Text = "Updating ...";

            Contents.Add(content);
            
            Layout();
        }
        
        //選択肢を作る
        private void CreateSceneList()
        {
            //初期化
            ClearContents();
            
            //ラベルの取得
            GetSceneList();
            
            //コンテンツ追加
            foreach (var label in LabelList)
            {
                // Each label becomes one 140x20 entry whose text is the label name, the key
                // OnButtonClick uses to find it again.
                var content = CreateContent();
                content.Size  = new Vector2(140, 20);
                content.Text = label.Key;
                Contents.Add(content);
            }
            
            Layout();
            
            // The selection resets to the first entry after every rebuild.
            SetCursor(0);
        }

        //再生中のスクリプト情報からラベルの情報を取得
        private void GetSceneList()
        {
            var scriptModel = develop.CurrentScriptModel;
            if (scriptModel == null)
            {
                // Returning here leaves LabelList untouched, so the labels from the previous build
                // appear again in the rebuilt list while no script is loaded.
                return;
            }
            var labelManager = scriptModel.LoaderModel.LabelManager;
            
            LabelList.Clear();
            
            //ラベルマネージャーから
            if (labelManager != null)
            {
                foreach (var info in labelManager.GetLabels())
                {
                    LabelList[info.Key] = info.Value;
                }
            }
        }

        public override void OnButtonClick(CsContent sender)
        {
            //選択されたシーンまでジャンプ
            var name = sender.Text;
            // Text that is not in LabelList, such as the placeholder's, is ignored.
            if (LabelList.TryGetValue(name, out var info))
            {
                develop.CallEventSelectScene(info);
            }
        }

        public void Display(bool isActive)
        {
            // 非表示で始まったビューはまだUpdateを受けていない
            if (!isInitialized) Initialize();
            // The GameObject and both input modes of the layer are switched together, so a hidden
            // view takes no key or mouse input.
            if (isActive)
            {
                gameObject.SetActive(true);
                LayerInput.SetActive(true);
                LayerInput.SetMouseActive(true);
            }
            else
            {
                gameObject.SetActive(false);
                LayerInput.SetActive(false);
                LayerInput.SetMouseActive(false);
            }
        }

        public void DisplayToggle()
        {
            // activeInHierarchy is also false when a parent is inactive, in which case the toggle
            // shows the view.
            Display(!gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Reads the Toggle key without going through Update, which Unity does not call while the
        /// GameObject is inactive, so this key can show the view again.
        /// </summary>
        public void CheckToggleDisplay()
        {
            if (LayerInput == null)
            {
                return;
            }
            
            if (LayerInput[(int)KeyCode.Toggle].Down())
            {
                DisplayToggle();
            }
        }
    }
}
