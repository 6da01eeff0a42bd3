/*
 * Implements script-driven scroll controls on top of the button object: a scroll bar with a
 * stretchable thumb, a single-knob slider, and two table objects whose setup only assigns a
 * stencil number. The scroll bar keeps an integer line offset from rangeMin and a pixel offset of
 * its thumb along the track, and converts one into the other with SetBarPosisionFromLine and
 * GetLineFromBar. Page clicks, drags, SetRange and SetBarPosition go through these conversions and
 * then reposition the part images. The slider moves its own Status.Position inside moveArea and
 * turns that position into an integer step between rangeMin and rangeMax. Both controls receive
 * input through ChangeButtonStatus and Update, and report to the script through handlers named
 * objectName plus .FOCUS, .UNFOCUS or .SCRL_P. Both need SetInitializeParam to supply the POS2
 * image size before Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace DalraDor.Module.FeScript
{
    /// <summary>
    /// スクロールバーのオブジェクトです。
    /// </summary>
    class FeScriptObjectScroll2 : FeScriptObjectButton
    {
        /// <summary>
        /// スクロールバーの画像の指標を表す
        /// </summary>
        private enum BarImageIndex
        {
            /// <summary>
            /// Column index x of csGraphicBar, and also the index into sizePattern and into
            /// GetImageSize for the same atlas. Top and Bottom are the end caps that SetBarPosision
            /// lays out before and after the stretched Center piece.
            /// </summary>
            Center = 0,
            Top,
            Bottom,
            CenterMark
        }

        /// <summary>
        /// スライダーの方向
        /// </summary>
        public enum Direction
        {
            Horizontal = 0,
            Virtical = 1
        }
        
        /// <summary>
        /// スクロールバーの状態
        /// </summary>
        private enum BarStatus
        {
            /// <summary>
            /// Row index y of csGraphicBar. ChangeStatus shows only the row whose index equals the
            /// chosen status and hides the other rows.
            /// </summary>
            Normal = 0,     // ラインにカーソルが乗っていない状態
            Disable,
            Active,         
            Push
        }

        /// <summary>
        /// コールバックのハンドラ呼び出し起因
        /// </summary>
        private enum CallType
        {
            /// <summary>
            /// Chooses the handler name suffix in CallHandler.
            /// </summary>
            Focus = 0,      // カーソルが乗った
            Unfocus,        // カーソルが離れた
            Scroll,         // スクロール操作しとる
        }

        /// <summary>
        /// マウスで操作したクリック位置
        /// </summary>
        private enum ClickPos
        {
            /// <summary>
            /// Result of CheckClickPlace along the bar's axis. BarUp means before the thumb;
            /// BarBottom covers every other point outside the thumb.
            /// </summary>
            BarUp = 0,      // スクロールバー上
            Bar,            // スクロールバー
            BarBottom       // スクロールバー下
        }


        /// <summary>
        /// Set in Initialize from the POS2 image size. Width greater than or equal to height gives
        /// Horizontal, so a square area counts as horizontal.
        /// </summary>
        public Direction direction { get; private set; } = Direction.Horizontal;       // バーの方向
        private bool IsDrag = false;                                                   // ドラッグしとる

        /// <summary>
        /// rangeMin, rangeMax and countPerPage are stored only by SetRange. The scrollable line
        /// count is |rangeMax - rangeMin| - countPerPage.
        /// </summary>
        private int rangeMin = default;               // 表示対象となる数値の始め
        private int rangeMax = default;               // 表示対象となる数値の終わり
        private int countPerPage = default;           // 何行ごとにページ送りするか

        /// <summary>
        /// Zero-based offset from rangeMin. SetBarPosisionFromLine keeps it within 0 and |rangeMax
        /// - rangeMin| - countPerPage, and GetBarPosition adds rangeMin back.
        /// </summary>
        private int currentPosition = default;        // 現在の表示位置

        /// <summary>
        /// Pixel offset of the Top cap from the track start along the bar's axis. It runs from 0 to
        /// barLengthMax - barLength - underLength.
        /// </summary>
        private float currentImagePosition = default; // scroll-barの現在位置
        /// <summary>
        /// Native length of the Center image along the axis. AdjustCenterBarScale divides by it to
        /// get the stretch factor.
        /// </summary>
        private float barLengthOriginal = default;    // scroll-barの元々の長さ
        /// <summary>
        /// Current length of the stretched Center piece, set by CalcBarLength.
        /// </summary>
        private float barLength = default;            // scroll-barの長さ
        /// <summary>
        /// Full track length along the axis, taken from the POS2 size in CalcMaxBarLength.
        /// </summary>
        private float barLengthMax = default;         // scroll-barの最大の長さ

        /// <summary>
        /// Clamp bounds for currentImagePosition while dragging. CalcBarLength sets both to 0 when
        /// the whole range fits in one page.
        /// </summary>
        private float enableMoveAreaMin = default;    // scroll-barを動かせる最小の範囲
        private float enableMoveAreaMax = default;    // scroll-barを動かせる最大の範囲
        /// <summary>
        /// Combined length of the Top and Bottom caps.
        /// </summary>
        private float underLength = default;          // スクロールバー下の長さ

        /// <summary>
        /// Rect starting at Status.Position with movementRange after CalcMaxBarLength has
        /// subtracted the cap lengths. SetSliderPosition(Vector2) subtracts its minimum from a
        /// cursor coordinate to get a track offset.
        /// </summary>
        private Rect moveArea = default;              // scroll-barを動かせる範囲エリア（スクロールバーの全体が動かす範囲）
        /// <summary>
        /// Union of the Top, Center and Bottom rectangles, rebuilt on every SetBarPosision. It is
        /// used for click hit tests and as the drag origin.
        /// </summary>
        private Rect barArea = default;               // スクロールバー部分のエリア

        /// <summary>
        /// posDragStartCursor and dragStartBarPosition together keep the grab point under the
        /// cursor during a drag (see Update).
        /// </summary>
        private Vector2 posDragStartCursor = default; // カーソルの位置
        private Vector2 posDragStartButton = default; // scroll-barの位置
        private Vector2 dragStartBarPosition = default; // バーの位置
        /// <summary>
        /// Holds the full POS2 image size until CalcMaxBarLength shortens its axis component by the
        /// caps.
        /// </summary>
        private Vector2 movementRange = Vector2.zero; // 動作範囲
        /// <summary>
        /// Copy of the full POS2 size, taken before movementRange is shortened. Vector2 is a
        /// struct, so the later change does not reach it. ChangeBoundingBox uses it as the hit area
        /// size.
        /// </summary>
        private Vector2 buttonSize = Vector2.zero;    // scroll-bar、ボタンのサイズ
        /// <summary>
        /// Native sizes of atlas images 0 to 3, in BarImageIndex order, read by
        /// GetOriginalPatternSize.
        /// </summary>
        private readonly Vector2[] sizePattern = new Vector2[4];        // 各バーのサイズのパターン (上下真ん中のバー)

        /// <summary>
        /// Half of SystemData.ScreenResolution, read once when the object is constructed.
        /// </summary>
        private Vector2 areaShift = SingletonClass<SystemData>.Instance.ScreenResolution * 0.5f; // 左上の(0,0)座標と原点位置の補正

        /// <summary>
        /// Indexed [status row, part column]: 4 display states by 4 bar parts, each loaded as a
        /// separate atlas graphic.
        /// </summary>
        private readonly CsGraphicAtrasTexture[,] csGraphicBar = new CsGraphicAtrasTexture[4, 4];  // scroll-bar

        /// <summary>
        /// Last status passed to ChangeStatus. ApplyStatus and ApplyMotionStatus reapply it.
        /// </summary>
        private BarStatus currentStatus = default; // scroll-barの現在の状態
        /// <summary>
        /// Latch set by the first PrePush action. Later PrePush calls do nothing until Normal or
        /// Release clears it, so one press gives at most one page step or one drag start.
        /// </summary>
        private bool moveDone = false;


        public FeScriptObjectScroll2(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.SCROLL2;
        }

        #region "FesObjectの関数"

        public override void Dispose()
        {
            if (csObject != null)
            {
                csObject.Dispose();
                csObject = null;
            }
            base.Dispose();

            // Removes the hit area registered through AddButton in Initialize.
            buttonManager.EraseButton(objectID);

            // 閉じる
            if (csGraphicBar != null)
            {
                // Disposes all 16 part graphics. Cells still null, as before LoadImage has run,
                // are skipped.
                for (int y = 0; y < 4; y++)
                {
                    for (var x = 0; x < 4; x++)
                    {
                        if (csGraphicBar[y, x] != null)
                        {
                            csGraphicBar[y, x].Dispose();
                        }
                    }
                }
            }
        }
        #endregion

        // 初期化時のパラメータを設定する
        // 受け取った初期化パラメータから"calc(画像)"で書かれた画像からサイズ取得してmovementRangeに指定する
        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            // The base class reads its parameters first. This loop only looks at the POS2 entries
            // and stops at the end of the shorter list.
            base.SetInitializeParam(head, param);

            // 画像サイズから動作範囲を設定する
            for (var i = 0; i < head.Count && i < param.Count; ++i)
            {
                string filename;
                int idx;

                // Only POS2 entries whose string resolves to a file name and an image index count.
                // That image's size becomes the track and hit area size, and if several match, the
                // last one wins.
                if (head[i] == InitializeHead.POS2 &&
                    objectManager.GetFilenameAndID(param[i].paramString, out filename, out idx))
                {
                    movementRange = scriptPlayer.GetImageSize(filename, idx);
                    buttonSize = movementRange;
                }
            }
        }

        // オブジェクト初期化
        public override void Initialize()
        {
            // ゲームオブジェクトの初期化
            CsLayer csLayer = new CsLayer();
            // Stored in csObject so that Dispose releases it.
            csObject = csLayer;
            csLayer.LayerGameObject.gameObject.name = finalObjectName ?? "";

            SetStencilNo();

            // 画像の読み込み
            LoadImage();

            //　動作方向を計算
            if (movementRange.x >= movementRange.y)
            {
                // Both GetOriginalPatternSize and CalcMaxBarLength switch on direction, so the
                // direction has to be decided before they run.
                direction = Direction.Horizontal;
            }
            else
            {
                direction = Direction.Virtical;
            }

            // スライドバーの移動を設定
            GetOriginalPatternSize();
            // Must run before SetSliderPosition, because CalcBarLength and SetBarPosisionFromLine
            // read barLengthMax, underLength and moveArea. If SetRange has not been called, the
            // range is 0 and the thumb fills the whole track minus the caps.
            CalcMaxBarLength();
            
            // ボタン情報追加
            buttonManager.AddButton(
                objectID,
                finalObjectName,
                Priority,
                this
            );
            // 表示非表示設定
            Enable(IsEnable);

            // Priority 設定
            SetPriority();

            // 描画面を有効化
            ChangePlane();
            
            // 表示状態の初期化
            ChangeStatus(BarStatus.Normal);

            // Computes the thumb length and center stretch, then places the thumb from
            // currentPosition.
            SetSliderPosition();
            
            // 見えないボタンではそもそもstatusの入力結果に反映する必要もないため、ここでstatusを適用する
            ApplyStatus();


            // ボタン位置更新
            UpdateBoundingBox = true;

        }

        /// <summary>
        /// Every cell reads image id y * 100 + x from the same atlas, so the status row and the
        /// part column pick the image. For example, Push (3) and Bottom (2) give id 302. All cells
        /// use stencil 10 and get a key name of the form name[y,x].
        /// </summary>
        private void LoadImage()
        {
            AtxImage atx = scriptPlayer.GetImage(File);

            for (int y = 0; y < 4; y++)
            {
                for (var x = 0; x < 4; x++)
                {
                    csGraphicBar[y, x] = new CsGraphicAtrasTexture();
                    csGraphicBar[y, x].SetStencil(10);
                    csGraphicBar[y, x].ReadFile(atx, File, y * 100 + x);
                    csGraphicBar[y, x].UpdateKeyName($"{finalObjectName}[{y},{x}]");

                    Vector2 ah = csGraphicBar[y, x].GetImageAnchor();
                    csGraphicBar[y, x].SetStatusAnchor(ah);
                }
            }

            // Column 0 (Center) of every status row gets this material; it is the piece that
            // AdjustCenterBarScale stretches.
            for (var y = 0; y < 4; ++y)
            {
                csGraphicBar[y, 0].SetCustomMaterial("AtxImageMaterialPoint");
            }
        }

        // 描画面を再設定
        protected override void ChangePlane()
        {
            // Without a plane, or when the plane is not a FeScriptObjectPlane, no links are
            // changed.
            if (Plane == null) return;

            FeScriptObjectPlane fp = Plane as FeScriptObjectPlane;

            if (fp != null)
            {
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        // The same plane is fetched for each cell; when it is not a CsPlane, that
                        // cell is left unlinked.
                        CsPlane csPlane = fp.GetPlane() as CsPlane;

                        if (csPlane != null)
                        {
                            csGraphicBar[y, x].SetLinkPlane(csPlane);
                        }
                    }
                }
            }
        }

        // 更新処理
        // ドラッグの可否判定処理とバーの位置計算処理
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // While IsMouseMove reports true, the thumb follows the cursor. The first frame it
            // reports false ends the drag and returns to the Normal look.
            if (IsDrag)
            {
                if (buttonManager.IsMouseMove())
                {
                    // Keeps the grab point under the cursor. For example, a thumb at x 100 grabbed
                    // at x 130 gives an offset of 30; with the mouse at 150, newpos is 120.
                    Vector2 offsetPos = posDragStartCursor - dragStartBarPosition;
                    Vector2 newpos = buttonManager.GetMousePos() - offsetPos;

                    SetSliderPosition(newpos);
                    // Turns the clamped pixel offset back into a line. SCRL_P is called only when
                    // the line actually changes, not on every mouse move.
                    var newLine = GetLineFromBar();
                    if (currentPosition != newLine)
                    {
                        currentPosition = newLine;
                        CallHandler(CallType.Scroll);
                    }
                }
                else
                {
                    IsDrag = false;
                    ChangeStatus(BarStatus.Normal);
                }
            }
        }

        // フェスボタンの状態を表示関数
        // 表示非表示やバーの再設定、hoverした際の FOCUS などの起動
        public override void ChangeButtonStatus(FeScriptObject.ButtonStatus status, InputTable.KEY key)
        {
            switch (status)
            {
                // Leaving the control clears the press latch, shows the Normal row and calls the
                // UNFOCUS handler.
                case FeScriptObject.ButtonStatus.Normal:
                    moveDone = false;
                    ChangeStatus(BarStatus.Normal);
                    CallHandler(CallType.Unfocus);
                    break;

                case FeScriptObject.ButtonStatus.Active:
                    ChangeStatus(BarStatus.Active);
                    CallHandler(CallType.Focus);
                    break;

                case FeScriptObject.ButtonStatus.PrePush:
                {
                    // oPos lets the code below call SCRL_P only when a page step really moved the
                    // position.
                    ClickPos pos = CheckClickPlace(buttonManager.GetMousePos());
                    var oPos = currentPosition;
                    
                    switch (pos)
                    {
                        // A press on the thumb starts a drag, locks the active button and records
                        // the cursor and the thumb's top-left corner for Update.
                        case ClickPos.Bar:
                            
                                if (!moveDone)
                                {
                                    buttonManager.IsLockActive = true;
                                    IsDrag = true;

                                    posDragStartCursor = buttonManager.GetMousePos();
                                    dragStartBarPosition.x = barArea.x;
                                    dragStartBarPosition.y = barArea.y;

                                    ChangeStatus(BarStatus.Push);
                                    moveDone = true;
                                }
                                break;
                        // A press before the thumb pages back by countPerPage and clamps at 0. For
                        // example, position 7 with a page of 5 goes to 2, then -3 is clamped to 0.
                        case ClickPos.BarUp:
                            if (!moveDone)
                            {
                                buttonManager.IsLockActive = true;
                                currentPosition -= countPerPage;
                                if (currentPosition < 0)
                                {
                                    currentPosition = 0;
                                }
                                SetBarPosisionFromLine();

                                moveDone = true;

                            }
                            break;
                        // Pages forward and clamps at the range span; SetBarPosisionFromLine then
                        // clamps further to span minus page. For range 0 to 20 and a page of 5,
                        // position 12 becomes 17 and then 15.
                        case ClickPos.BarBottom:
                            if (!moveDone)
                            {
                                buttonManager.IsLockActive = true;
                                
                                currentPosition += countPerPage;
                                var cmax = Math.Abs(rangeMax - rangeMin);
                                if (currentPosition > cmax)
                                {
                                    currentPosition = cmax;
                                }
                                SetBarPosisionFromLine();

                                moveDone = true;
                            }
                            break;
                    }

                    // A drag start leaves currentPosition unchanged, so only page steps can call
                    // the handler here.
                    if (currentPosition != oPos)
                    {
                        CallHandler(CallType.Scroll);
                    }
                    break;
                }
                // Unlocks the active button and ends any drag. It recomputes the thumb length and
                // stretch without moving the thumb, then returns to the Normal look.
                case FeScriptObject.ButtonStatus.Release:
                    buttonManager.IsLockActive = false;
                    IsDrag = false;
                    moveDone = false;
                    SetSliderPositionFromParam();
                    ChangeStatus(BarStatus.Normal);
                    break;
            }
        }

        /// <summary>
        /// Shows the row for the status with the object's own IsDisplay flag and hides every other
        /// row. For example, Push (3) shows row 3 and hides rows 0 to 2. It then pushes all cells
        /// before recording the status.
        /// </summary>
        private void ChangeStatus(BarStatus status)
        {
            for (int y = 0; y < 4; y++)
            {
                if (y == (int)status)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        csGraphicBar[y, x].SetStatusDisplay(Status.IsDisplay);
                    }
                }
                else
                {
                    for (int x = 0; x < 4; x++)
                    {
                        csGraphicBar[y, x].SetStatusDisplay(false);
                    }
                }
            }
            UpdateAllBarStatus();
            currentStatus = status;
        }

        // ボタンmode/motionステータス適用
        public override void ApplyStatus()
        {
            base.ApplyStatus();
            ChangeStatus(currentStatus); // 表示リセットを防ぐため現在の表示状態を上書き
        }

        // ボタンmotionステータスを適用
        public override bool ApplyMotionStatus()
        {
            bool result = base.ApplyMotionStatus();
            ChangeStatus(currentStatus); // 表示リセットを防ぐため現在の表示状態を上書き
            return result;
        }

        // 描画順を更新
        public override void SetPriority()
        {
            // Orders are Priority plus the column. Within a row, Center (0) draws below the Top
            // and Bottom caps (1, 2) and CenterMark (3) draws on top. Rows share the same orders,
            // since only one row is visible at a time.
            for (int y=0; y<4; ++y)
            {
                for (int x = 0; x < 4; x++)
                {
                    csGraphicBar[y, x].SetRenderingOrder((int)Priority + x);
                }
            }
        }

        #region "計算関数"

        /// <summary>
        /// スライダーの位置を補正する
        /// </summary>
        private void SetSliderPosition()
        {
            // The order matters: the thumb length must be known before stretching the center and
            // before converting the line into a pixel offset.
            CalcBarLength();
            AdjustCenterBarScale();
            SetBarPosisionFromLine();
        }

        /// <summary>
        /// スクロールバーの位置を更新する
        /// </summary>
        private void SetSliderPosition(Vector2 pos)
        {
            // 座標からバーの位置を求める
            switch (direction)
            {
                // Converts an absolute coordinate into an offset from the start of the track along
                // the bar's axis.
                case Direction.Horizontal:
                    currentImagePosition = pos.x - moveArea.xMin;
                    break;

                case Direction.Virtical:
                    currentImagePosition = pos.y - moveArea.yMin;
                    break;
            }

            // Clamps the offset to the range set by CalcBarLength. For example, with
            // enableMoveAreaMax at 160, an offset of 175 becomes 160.
            if (currentImagePosition < enableMoveAreaMin) currentImagePosition = enableMoveAreaMin;
            if (currentImagePosition > enableMoveAreaMax) currentImagePosition = enableMoveAreaMax;

            SetBarPosision();
        }

        /// <summary>
        /// スクロールバーの位置を更新する
        /// </summary>
        private void SetBarPosisionFromLine()
        {
            // Last valid line, equal to the span minus the page. For range 0 to 20 and a page of
            // 5, this is 15.
            var cmax = Math.Abs(rangeMax - rangeMin);
            
            cmax -= countPerPage;

            if (currentPosition <= 0)
            {
                currentPosition = 0;
                currentImagePosition = 0.0f;
            }
            else if (currentPosition >= cmax)
            {
                // The last line or beyond puts the thumb at the far end of its travel: the track
                // length minus the thumb and both caps.
                currentPosition = cmax;
                currentImagePosition = barLengthMax - barLength - underLength;
            }
            else
            {
                var divAccuracy = (barLengthMax - barLength - underLength) * 100;
                divAccuracy /= cmax;
                divAccuracy *= currentPosition;
                currentImagePosition = divAccuracy/ 100;
            }
            
            SetBarPosision();
        }

        /// <summary>
        /// スクロールバーの位置を更新する
        /// </summary>
        private void SetBarPosision()
        {
            // Lays the parts out end to end from Status.Position plus the offset, and gives the
            // same position to a part in all four status rows. Horizontal example: x 100, offset
            // 52, cap width 10 and barLength 50 put Top at 152, Center at 162 and Bottom at 212,
            // so barArea spans 152 to 222.
            Vector2 pos = (Vector2)Status.Position;

            switch (direction)
            {
                case Direction.Horizontal:

                    pos.x += currentImagePosition;
                    // 上
                    for (int i=0; i<4; ++i)
                        csGraphicBar[i,(int)BarImageIndex.Top].SetStatusPosition(pos);
                    barArea = new Rect(pos, sizePattern[(int)BarImageIndex.Top]);

                    pos.x += sizePattern[(int)BarImageIndex.Top].x;
                    // 真ん中
                    for (int i=0; i<4; ++i)
                        csGraphicBar[i,(int)BarImageIndex.Center].SetStatusPosition(pos);
                    // The Center rectangle uses the stretched barLength along the axis and the
                    // image's native size across it.
                    UnionRect(ref barArea, new Rect(pos, new Vector2(barLength, sizePattern[(int)BarImageIndex.Center].y)));

                    pos.x += barLength;
                    // 下
                    for (int i=0; i<4; ++i)
                        csGraphicBar[i,(int)BarImageIndex.Bottom].SetStatusPosition(pos);
                    UnionRect(ref barArea, new Rect(pos, sizePattern[(int)BarImageIndex.Bottom]));

                    pos.x += sizePattern[(int)BarImageIndex.Bottom].x;
                    break;

                case Direction.Virtical:

                    pos.y += currentImagePosition;

                    // 上
                    for (int i=0; i<4; ++i)
                        csGraphicBar[i, (int)BarImageIndex.Top].SetStatusPosition(pos);
                    barArea = new Rect(pos, sizePattern[(int)BarImageIndex.Top]);

                    pos.y += sizePattern[(int)BarImageIndex.Top].y;
                    // 真ん中
                    for (int i = 0; i < 4; ++i)
                        csGraphicBar[i, (int)BarImageIndex.Center].SetStatusPosition(pos);
                    // Same layout on the y axis for a vertical bar.
                    UnionRect(ref barArea, new Rect(pos, new Vector2(sizePattern[(int)BarImageIndex.Center].x, barLength)));

                    pos.y += barLength;
                    // 下
                    for (int i = 0; i < 4; ++i)
                        csGraphicBar[i, (int)BarImageIndex.Bottom].SetStatusPosition(pos);
                    UnionRect(ref barArea, new Rect(pos, sizePattern[(int)BarImageIndex.Bottom]));

                    pos.y += sizePattern[(int)BarImageIndex.Bottom].y;
                    break;
            }

            // Pushes the new positions to every cell.
            UpdateAllBarStatus();
        }

        /// <summary>
        /// 拡張四角形を計算する
        /// </summary>
        private void UnionRect(ref Rect dst, Rect src)
        {
            // Grows dst to cover src. Setting xMin or yMin on a Unity Rect keeps the opposite edge
            // in place, so only the edge that was exceeded moves.
            if (dst.xMin > src.xMin) dst.xMin = src.xMin;
            if (dst.yMin > src.yMin) dst.yMin = src.yMin;
            if (dst.xMax < src.xMax) dst.xMax = src.xMax;
            if (dst.yMax < src.yMax) dst.yMax = src.yMax;
        }

        /// <summary>
        /// ステータスをゲームオブジェクトに通知
        /// </summary>
        private void UpdateAllBarStatus()
        {
            // Each cell refreshes its status and is then invalidated with its own resulting
            // Status.
            for (int y = 0; y < 4; ++y)
            {
                for (var x = 0; x < 4; ++x)
                {
                    csGraphicBar[y, x].UpdateStatus();
                    csGraphicBar[y, x].Invalidate(csGraphicBar[y, x].Status);
                }
            }
        }
        #endregion

        #region "パブリック関数"

        /// <summary>
        /// バーの動きの最大値と最小値を指定する
        /// </summary>
        public void SetRange(int min, int max, int wndsize)
        {
            // currentPosition is not reset. SetSliderPosition recomputes the thumb length and
            // re-clamps and re-places the thumb for the new range. For example, a range of 0 to
            // 100 with a page of 10 on a 200 px track gives a 20 px thumb.
            rangeMin = min;
            rangeMax = max;
            countPerPage = wndsize;

            SetSliderPosition();
        }

        /// <summary>
        /// バーの位置を指定する
        /// </summary>
        public void SetBarPosition(int pos, bool call=false)
        {
            // Clamps the absolute value to rangeMin through rangeMax - countPerPage, then stores
            // it relative to rangeMin. For range 10 to 50 with a page of 8, 60 becomes 42 and is
            // stored as 32.
            if (pos < rangeMin) pos = rangeMin;
            if (pos >= rangeMax-countPerPage) pos = rangeMax - countPerPage;
            currentPosition = pos-rangeMin;

            SetBarPosisionFromLine();
            // With call set, SCRL_P fires even when the position did not change.
            if (call)
            {
                CallHandler(CallType.Scroll);
            }
        }

        /// <summary>
        /// バーの位置を取得する
        /// </summary>
        public int GetBarPosition()
        {
            return currentPosition + rangeMin;
        }
        #endregion

        #region "プロパティ"

        /// ボタンの位置を更新
        protected override void ChangeBoundingBox()
        {
            // The hit area is the whole POS2-sized rectangle at Status.Position, not just the
            // thumb, so clicks before and after the thumb reach CheckClickPlace.
            if (buttonManager == null) return;

            FeScriptObjectPlane fp = Plane as FeScriptObjectPlane;
            buttonManager.SetAttachPlane(objectID, fp);

            buttonManager.SetPosition(objectID, Status.Position);
            buttonManager.SetSize(objectID, buttonSize);
        }
        #endregion

        #region "その他"

        /// <summary>
        /// スライダーの位置からパラメータに変換する
        /// </summary>
        private int GetParamFromSliderPosition(float pos)
        {
            // Divides the track into |rangeMax - rangeMin| equal steps and rounds to the nearest
            // one using half-step thresholds. For a 100 px track and a span of 4, steps are 25 px
            // and the thresholds are 12.5, 37.5, 62.5 and 87.5, so 40 maps to 2. With a span of 0
            // the loop never runs and the result is 0.
            float max,min;
            if (direction == Direction.Horizontal)
            {
                min = moveArea.xMin;
                max = moveArea.xMax;
            }
            else
            {
                min = moveArea.yMin;
                max = moveArea.yMax;
            }           
            pos -= min;

            float moveLength = Math.Abs(max - min);
            float div;
            
            int len = Math.Abs(rangeMax - rangeMin);
            moveLength /= len;
            div = moveLength * 0.5f;

            int i = 0;
            for (; i < len; ++i)
            {
                if (pos < div) break;

                div += moveLength;
            }
            return i;
        }

        /// <summary>
        /// バーの位置をパラメータに合わせる
        /// </summary>
        private void SetSliderPositionFromParam()
        {
            float min, max;
            if (direction == Direction.Horizontal)
            {
                min = moveArea.xMin;
                max = moveArea.xMax;
            }
            else
            {
                min = moveArea.yMin;
                max = moveArea.yMax;
            }

            float moveLength = Math.Abs(max - min);
            int len = Math.Abs(rangeMax - rangeMin);

            // Only the thumb length and center stretch are recomputed here; currentPosition and
            // the thumb placement stay as they are.
            CalcBarLength();
            AdjustCenterBarScale();
        }


        /// <summary>
        /// スクロールバーの中央の画像の大きさを調整する
        /// </summary>
        private void AdjustCenterBarScale()
        {
            // Avoids a division by zero before CalcMaxBarLength and GetOriginalPatternSize have
            // produced lengths.
            if (barLengthMax == 0 || barLengthOriginal == 0)
            {
                return;
            }

            Vector3 scale = Vector3.one;
            // This reduces to barLength / barLengthOriginal. For example, a 20 px center image
            // drawn 50 px long gets a scale of 2.5 on the bar's axis only.
            float newScale = barLength / barLengthMax * (barLengthMax / barLengthOriginal);

            if (direction == Direction.Horizontal)
            {
                scale.x = newScale;
            }
            else
            {
                scale.y = newScale;
            }
            // The scale is written both to the status and directly to the transform of the Center
            // column in every status row.
            for (var i = 0; i < 4; ++i)
            {
                csGraphicBar[i,0].SetStatusScale(scale);
                csGraphicBar[i,0].GraphicBaseGameObject.transform.localScale = scale;
            }
        }

        /// <summary>
        /// スクロール時のハンドラを起動させる
        /// </summary>
        private void CallHandler(CallType type)
        {
            // Builds the handler name from objectName and passes this object and objectDim to the
            // script player.
            string handlerName = null;

            switch (type)
            {
                case CallType.Focus:
                    handlerName = objectName + ".FOCUS";
                    break;

                case CallType.Unfocus:
                    handlerName = objectName + ".UNFOCUS";
                    break;

                case CallType.Scroll:
                    // スクリプト側のコールバック
                    handlerName = objectName + ".SCRL_P";
                    break;
            }

            // スクロール起動
            if (handlerName != null)
            {
                objectManager.scriptPlayer.CallHandler(handlerName, this, objectDim, null);
            }
        }

        /// <summary>
        /// バーの移動幅を計算する
        /// </summary>
        private void CalcMaxBarLength()
        {
            // pattern1 and pattern2 are the Top and Bottom cap sizes.
            float length;
            Vector2 pattern1 = scriptPlayer.GetImageSize(File, (int)BarImageIndex.Top);
            Vector2 pattern2 = scriptPlayer.GetImageSize(File, (int)BarImageIndex.Bottom);
            Rect position = new Rect(Status.Position, movementRange);

            switch (direction)
            {
                case Direction.Horizontal:

                    // The track length is the POS2 size along the axis. For example, a size of
                    // (200, 16) with 10 px caps gives barLengthMax 200, underLength 20 and a
                    // movementRange.x of 180.
                    length = Math.Abs(position.xMax - position.xMin);
                    barLengthMax = length;

                    var scrollTopBottomLen = pattern1.x + pattern2.x;

                    // バーの移動量（差分）
                    length = length - scrollTopBottomLen;
                    underLength = scrollTopBottomLen;

                    movementRange.x = length;
                    break;

                case Direction.Virtical:

                    length = Math.Abs(position.yMax - position.yMin);
                    barLengthMax = length;

                    scrollTopBottomLen = pattern1.y + pattern2.y;

                    // バーの移動量（差分）
                    length = length - scrollTopBottomLen;
                    underLength = scrollTopBottomLen;

                    movementRange.y = length;
                    break;
            }

            // moveArea starts at the position the object has at initialization and has the
            // shortened length.
            moveArea = new Rect(Status.Position, movementRange);
        }

        /// <summary>
        /// もとのパターンサイズを記録しておく
        /// </summary>
        private void GetOriginalPatternSize()
        {
            // Reads images 0 to 3, which are the Normal row's ids in LoadImage, as the reference
            // sizes of all parts.
            for (int i = 0; i < 4; ++i)
            {
                sizePattern[i] = scriptPlayer.GetImageSize(File, i);
            }

            switch (direction)
            {
                case Direction.Horizontal:
                    barLengthOriginal = sizePattern[(int)BarImageIndex.Center].x;
                    break;

                case Direction.Virtical:
                    barLengthOriginal = sizePattern[(int)BarImageIndex.Center].y;
                    break;
            }
        }

        /// <summary>
        /// バーの移動幅を更新する
        /// </summary>
        private void CalcBarLength()
        {
            // Span of the range, used against the page size to size the thumb.
            var pl = Math.Abs(rangeMax - rangeMin);
            
            enableMoveAreaMin = 0;
            // When the whole range fits in one page, the thumb fills the track minus the caps and
            // cannot move.
            if (pl <= countPerPage)
            {
                enableMoveAreaMax = enableMoveAreaMin;
                barLength = Mathf.Floor(barLengthMax - underLength);

                return;
            }
            if (pl > 0) // ゼロ除算防止
            {
                // The thumb is proportional to the visible fraction, floored to whole pixels, and
                // is kept at least as long as both caps together. For example, a 200 px track, a
                // page of 10 and a span of 100 give 20; with 20 px of caps that stays 20, and the
                // travel is 200 - 20 - 20 = 160.
                barLength = Mathf.Floor(barLengthMax * (countPerPage) / (pl));
                if (barLength < underLength)
                {
                    barLength = underLength;
                }
                // The bar and its caps never exceed the track length.
                if (barLength > barLengthMax - underLength)
                {
                    barLength = Mathf.Floor(barLengthMax - underLength);
                }
                enableMoveAreaMax = barLengthMax - barLength - underLength;
            }
        }


        /// <summary>
        /// クリック座標を判定する
        /// </summary>
        private ClickPos CheckClickPlace(Vector2 pos)
        {
            // Inside the thumb counts as Bar, and before the thumb on the bar's axis counts as
            // BarUp. Anything else counts as BarBottom, including points past the thumb or beside
            // it on the other axis.
            if (barArea.Contains(pos)) return ClickPos.Bar;

            switch (direction)
            {
                case Direction.Horizontal:
                    if (pos.x < barArea.xMin) return ClickPos.BarUp;
                    break;

                case Direction.Virtical:
                    if (pos.y < barArea.yMin) return ClickPos.BarUp;
                    break;
            }
            return ClickPos.BarBottom;
        }

        /// <summary>
        /// Inverse of SetBarPosisionFromLine: splits the travel into cmax steps, scaled by 100, and
        /// rounds the offset to the nearest line with half-step thresholds. With a travel of 130
        /// and cmax 15, a step is 866.7, and offset 52 (5200) first falls below a threshold at i =
        /// 6, matching the forward example. The result stays within 0 to cmax.
        /// </summary>
        private int GetLineFromBar()
        {
            var divAccuracy = (barLengthMax - barLength - underLength) * 100;
            float div;
            var cmax = Math.Abs(rangeMax - rangeMin);
            
            cmax -= countPerPage;

            if (cmax == 0) return 0;

            
            divAccuracy /= cmax;
            div = divAccuracy / 2;

            int i;
            var accuPos = currentImagePosition * 100;
            for (i = 0; i < cmax; ++i)
            {
                if (accuPos < div) break;

                div += divAccuracy;
            }

            return i;
        }
        #endregion

        #region "FesObjectの関数"
        /// <summary>
        /// 表示リストから削除されたオブジェクトの処理
        /// </summary>
        public override void Sleep()
        {
            base.Sleep();
        }

        /// <summary>
        /// 表示リストから復帰したオブジェクトの処理
        /// </summary>
        public override void Resume()
        {
            base.Resume();
        }
        #endregion
    }

    /// <summary>
    /// Slider with a single movable knob: its Status.Position is the knob, clamped to moveArea, and
    /// its value is an integer step from rangeMin.
    /// </summary>
    class FeScriptObjectSlider : FeScriptObjectButton
    {
        /// <summary>
        /// スライダーの方向
        /// </summary>
        private enum Direction
        {
            Horizontal = 0,
            Virtical = 1
        }

        private bool IsDrag = false;                                    // ドラッグ状態
        private int rangeMin = default;               // スライダーの最小値
        private int rangeMax = default;               // スライダーの最大値
        private int currentPosition = default;        // 現在のセレクター位置
        /// <summary>
        /// Last value reported to the script. CallHandler fires SCRL_P only when currentPosition
        /// differs from it.
        /// </summary>
        private int beforePosition = default;         // スクロールハンドラ起動に使用する
        /// <summary>
        /// Allowed range for the knob's Status.Position: the POS2 size minus the knob size along
        /// the axis.
        /// </summary>
        private Rect moveArea = default;              // 動作可能エリア(ボタンの左上座標)
        /// <summary>
        /// Full POS2 rectangle at the initial position, used as the hit area by ChangeBoundingBox.
        /// </summary>
        private Rect sliderArea = default;            // バーの動作可能エリア
        private Direction direction = Direction.Horizontal;        // バーの方向
        /// <summary>
        /// posDragStartCursor is in plane coordinates (mouse minus plane position);
        /// posDragStartButton is the knob position right after centering at the press.
        /// </summary>
        private Vector2 posDragStartCursor = default; // ドラッグ開始時のカーソル座標
        private Vector2 posDragStartButton = default; // ドラッグ開始時のボタン座標
        private Vector2 movementRange = Vector2.zero; // 動作範囲
        private float inputKeyInterval = 0.1f;        // キー入力、リピート間隔
        private bool isActive = false;                // スライダーにカーソルが乗っているかどうか
        private float inputKeyRemainTime = 0.0f;      // 次の押下までの時間


        public FeScriptObjectSlider(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.SLIDER;
        }


        /// <summary>
        /// 初期化時のパラメータを設定する
        /// </summary>
        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            // Same POS2 scan as the scroll bar: the last matching entry sets movementRange.
            base.SetInitializeParam(head, param);

            for (var i = 0; i < head.Count && i < param.Count; ++i)
            {
                string filename;
                int idx;

                if(head[i] == InitializeHead.POS2 &&
                   objectManager.GetFilenameAndID(param[i].paramString, out filename, out idx))
                {
                    movementRange = scriptPlayer.GetImageSize(filename, idx);
                }
            }
        }

        /// <summary>
        /// オブジェクト初期化
        /// </summary>
        public override void Initialize()
        {
            setInitIds = true;       // セレクターは ID0〜3 まで使用する
            base.Initialize();
            if (idMap == null) idMap = new Dictionary<int, int>();

            idMap.Clear();
            // Image ids 0 to 3 map to themselves. ChangeButtonStatus uses 0 for the normal look, 2
            // while hovered and 3 while grabbed.
            idMap.Add(0, 0);
            idMap.Add(1, 1);
            idMap.Add(2, 2);
            idMap.Add(3, 3);

            SetCurrentID(0);
            ChangeID(false);

            // Taken before movementRange is shortened, so the hit area covers the whole track
            // including the knob's end position.
            sliderArea = new Rect(Status.Position, movementRange);

            // スライダーの方向を計算
            if (movementRange.x >= movementRange.y)
            {
                direction = Direction.Horizontal;

                // Subtracting the knob width keeps the knob's far edge inside the track. For
                // example, a 200 px track with a 20 px knob gives 180 px of travel for the knob's
                // left edge.
                movementRange.x -= Size.x;  // 終端がスライダーかかる
                EnableBlockMoveFlag = 1 | 2;  // 本来はX方向のみだが、移動範囲が決まっていない時の処理がないため
            }
            else
            {
                direction = Direction.Virtical;

                movementRange.y -= Size.y;  // 終端がスライダーかかる
                EnableBlockMoveFlag = 4 | 8;  // Y方向の移動制限を有効にする
            }


            // カーソルの移動範囲を記録しておく
            moveArea = new Rect(Status.Position, movementRange);
        }


        /// <summary>
        /// 毎フレーム更新処理
        /// </summary>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (IsDrag)
            {
                // Cursor movement since the press, in plane coordinates. Only the component on the
                // slider's axis is applied to the knob's starting position.
                Vector2 diff = (buttonManager.GetMousePos() - (Vector2)GetPlanePosition()) - posDragStartCursor;
                Vector2 pos = posDragStartButton;

                if (direction == Direction.Horizontal) pos.x += diff.x;
                else pos.y += diff.y;

                SetSliderPosition(pos);

                // Runs every frame of a drag, but the handler fires only when the step actually
                // changes.
                CallHandler();
            }
        }


        /// <summary>
        /// 左押下判定関数(OSから，もしくはボタンコンフィグから押下入力)
        /// </summary>
        private bool IsInputLeft()
        {
            // 物理キー入力を受け取る処理
            if (SingletonMonoBehaviour<Cs2InputManager>.Instance.IsPush(InputTable.KEY.Left))
            {
                // True when the physical Left key is pushed or when the button manager's virtual
                // input is Left.
                return true;
            }

            // ボタンコンフィグによる仮想入力を受け取る処理
            if (objectManager.scriptPlayer.FesButtonManager.virtualInputKey == InputTable.KEY.Left)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 右押下判定関数(OSから，もしくはボタンコンフィグから押下入力)
        /// </summary>
        private bool IsInputRight()
        {


            // 物理キー入力を受け取る処理
            if (SingletonMonoBehaviour<Cs2InputManager>.Instance.IsPush(InputTable.KEY.Right))
            {
                // Same test as IsInputLeft for the Right key.
                return true;
            }

            // ボタンコンフィグによる仮想入力を受け取る処理
            if (objectManager.scriptPlayer.FesButtonManager.virtualInputKey == InputTable.KEY.Right)
            {
                return true;
            }


            return false;

        }



        /// <summary>
        /// フェスボタンの状態を変更する
        /// </summary>
        public override void ChangeButtonStatus(FeScriptObject.ButtonStatus status, InputTable.KEY key)
        {
            switch (status)
            {
                // Leaving the control shows image 0 and calls the UNFOCUS handler.
                case FeScriptObject.ButtonStatus.Normal:
                    // カーソルが離れたので通常状態にする
                    SetCurrentID(0, false);
                    ChangeID(false);
                    CallFocusHandler(false);
                    isActive = false;

                    break;

                // Hovering shows image 2, calls the FOCUS handler and resets inputKeyRemainTime to
                // 1.
                case FeScriptObject.ButtonStatus.Active:
                    // カーソルが乗っている
                    SetCurrentID(2, false);
                    ChangeID(false);
                    CallFocusHandler(true);
                    isActive = true;
                    inputKeyRemainTime = 1.0f;
                    break;


                case FeScriptObject.ButtonStatus.PrePush:
                    // スライダーのカーソルを押下した
                    if (key == InputTable.KEY.DecideMouse)
                    {
                        // Only a mouse decide key starts a drag; other keys that arrive as PrePush
                        // are ignored here.
                        buttonManager.IsLockActive = true;
                        IsDrag = true;

                        SetCurrentID(3, false);
                        ChangeID(false);        // カーソルを掴む

                        // カーソル位置を中央にやる
                        posDragStartCursor = buttonManager.GetMousePos() - (Vector2)GetPlanePosition();

                        Vector2 pos = Status.Position;
                        if (direction == Direction.Horizontal)
                        {
                            // Centers the knob on the cursor, so a press anywhere on the track
                            // jumps the knob there. For example, a cursor at x 130 with a 20 px
                            // knob gives x 120 before clamping.
                            pos.x = posDragStartCursor.x - Size.x * 0.5f;            // 中身の描画の位置が左下まである場合ないと想定して（ここすこおかしいかもしれない）
                        }
                        else
                        {
                            pos.y = posDragStartCursor.y - Size.y * 0.5f;            // 中身の描画の位置が左下まである場合ないと想定して（ここすこおかしいかもしれない）
                        }
                        SetSliderPosition(pos);

                        // Read after clamping, so later drag deltas start from where the knob
                        // really is.
                        posDragStartButton = Status.Position;

                        CallHandler();
                    }
                    break;

                case FeScriptObject.ButtonStatus.Release:
                    // Release does nothing unless a drag is running.
                    if (IsDrag)
                    {
                        buttonManager.IsLockActive = false;
                        IsDrag = false;
                        SetCurrentID(0, false);
                        ChangeID(false);

                        // Snaps the knob to the exact pixel position of its current step and syncs
                        // beforePosition.
                        SetBarPosition(GetBarPosition());
                    }
                    break;
            }
        }


        /// <summary>
        /// スライダーの位置を更新する
        /// </summary>
        private void SetSliderPosition(Vector2 pos)
        {
            // Clamps the knob to moveArea, applies it, recomputes the step from the clamped
            // coordinate and puts cursorPosition at the knob center.
            float parampos;

            // マウス位置が範囲外なら補正する
            if (direction == Direction.Horizontal)
            {
                if (pos.x > moveArea.xMax) pos.x = moveArea.xMax;
                else if (pos.x < moveArea.xMin) pos.x = moveArea.xMin;

                parampos = pos.x;
            }
            else
            {
                if (pos.y > moveArea.yMax) pos.y = moveArea.yMax;
                else if (pos.y < moveArea.yMin) pos.y = moveArea.yMin;
                parampos = pos.y;
            }

            Status.Position = pos;
            ApplyStatus();

            // PositionからParamを求める
            currentPosition = GetParamFromSliderPosition(parampos);
            cursorPosition.x = pos.x + Size.x / 2;
            cursorPosition.y = pos.y + Size.y / 2;
        }


        /// <summary>
        /// スライダーの可動範囲を指定する
        /// </summary>
        public void SetRange(int min, int max)
        {
            // Only stores the bounds; the knob is not moved until SetBarPosition is called.
            rangeMin = min;
            rangeMax = max;
        }

        public void SetBarPosition(int pos)
        {
            // The value is stored unclamped, and only the knob's pixel position is clamped.
            // Setting beforePosition means a value set from the script does not fire SCRL_P.
            currentPosition = pos - rangeMin;
            beforePosition = currentPosition;
            SetSliderPositionFromParam();
        }

        public int GetBarPosition()
        {
            return currentPosition + rangeMin;
        }

        /// <summary>
        /// ボタンの位置を更新する
        /// </summary>
        protected override void ChangeBoundingBox()
        {
            // The hit area is the whole track from sliderArea, not the knob, and is stored in
            // btnPosition and btnSize as well.
            if (buttonManager == null) return;

            FeScriptObjectPlane fp = Plane as FeScriptObjectPlane;
            buttonManager.SetAttachPlane(objectID, fp);

            btnPosition = (Vector3)new Vector2(sliderArea.x, sliderArea.y);
            btnSize = new Vector2(sliderArea.width, sliderArea.height);
            buttonManager.SetPosition(objectID, btnPosition);
            buttonManager.SetSize(objectID, btnSize);
        }

        /// <summary>
        /// スライダーの位置からパラメータに変換する
        /// </summary>
        private int GetParamFromSliderPosition(float pos)
        {
            float max, min;
            if (direction == Direction.Horizontal)
            {
                min = moveArea.xMin;
                max = moveArea.xMax;
            }
            else
            {
                min = moveArea.yMin;
                max = moveArea.yMax;
            }

            pos -= min; // 0値から始める。これをやらないと下の*0.5f と比較できない
            float moveLength = Math.Abs(max - min);
            float div;

            // Span of values. With a span of 0 the loop below never runs and step 0 is returned.
            var len = Math.Abs(rangeMax - rangeMin);
            moveLength /= len;
            div = moveLength * 0.5f;

            int i = 0;
            for (; i < len; ++i)
            {
                if (pos < div) break;

                div += moveLength;
            }

            return i;
        }

        /// <summary>
        /// ボタンの位置をパラメータから決定する
        /// </summary>
        private void SetSliderPositionFromParam()
        {
            // Maps the step linearly onto the knob's travel and clamps at both ends. For example,
            // 180 px of travel, a span of 4 and step 2 give 90, which GetParamFromSliderPosition
            // maps back to 2 because 90 lies between the thresholds 67.5 and 112.5.
            float max, min;
            if (direction == Direction.Horizontal)        // 横ですか？
            {
                min = moveArea.xMin;
                max = moveArea.xMax;
            }
            else
            {
                min = moveArea.yMin;
                max = moveArea.yMax;
            }
            var moveLength = Math.Abs(max - min);
            var len = Math.Abs(rangeMax - rangeMin); // 値の範囲
            float position;

            if (currentPosition <= 0)
            {
                position = 0;
            }
            else if (currentPosition >= len)
            {
                position = moveLength;
            }
            else
            {
                position = moveLength * currentPosition / len;
            }

            Vector2 pos = Status.Position;


            if (direction == Direction.Horizontal)
            {
                pos.x = position + moveArea.xMin;
            }
            else
            {
                pos.y = position + moveArea.yMin;
            }

            Status.Position = pos;
            ApplyStatus();
            cursorPosition.x = pos.x + Size.x / 2;
            cursorPosition.y = pos.y + Size.y / 2;
        }

        /// <summary>
        /// スクロール時のハンドラを起動させる
        /// </summary>
        private void CallHandler()
        {
            // Fires SCRL_P only on a change and then records the reported value, so repeated
            // frames at the same step stay silent.
            if (beforePosition != currentPosition)
            {
                // スクリプト側のコールバック
                string handlerName = objectName + ".SCRL_P";

                // スクロール起動
                if (handlerName != null)
                {
                    objectManager.scriptPlayer.CallHandler(handlerName, this, objectDim, null);
                }

                beforePosition = currentPosition;
            }
        }

        /// <summary>
        /// フォーカス時のハンドラを起動させる
        /// </summary>
        private void CallFocusHandler(bool focus)
        {
            // Chooses FOCUS or UNFOCUS from the flag and calls that script handler.
            string handlerName;
            if (focus)
            {
                handlerName = objectName + ".FOCUS";
            }
            else
            {
                handlerName = objectName + ".UNFOCUS";
            }

            // フォーカスイン/アウト起動
            if (handlerName != null)
            {
                objectManager.scriptPlayer.CallHandler(handlerName, this, objectDim, null);
            }
        }

        #region "FesObjectの関数"
        /// <summary>
        /// 表示リストから削除されたオブジェクトの処理
        /// </summary>
        public override void Sleep()
        {
            base.Sleep();
        }

        /// <summary>
        /// 表示リストから復帰したオブジェクトの処理
        /// </summary>
        public override void Resume()
        {
            base.Resume();
        }
        #endregion
    }

    /// <summary>
    /// Image object whose own setup only sets a stencil number.
    /// </summary>
    class FeScriptObjectChTable : FeScriptObjectImage
    {

        public FeScriptObjectChTable(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.CHTABLE;
        }

        /// <summary>
        /// 初期化時のパラメータを設定する
        /// このメソッドがオーバーライドされたら基底クラスの同メソッドを呼ぶ必要がある
        /// </summary>
        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);
        }

        /// <summary>
        /// オブジェクト初期化
        /// </summary>
        public override void Initialize()
        {
            // Only the stencil number is set here; base.Initialize is not called from this
            // override.
            SetStencilNo();

        }
 
 



        #region "FesObjectの関数"

        /// <summary>
        /// 表示リストから削除されたオブジェクトの処理
        /// </summary>
        public override void Sleep()
        {
            base.Sleep();
        }

        /// <summary>
        /// 表示リストから復帰したオブジェクトの処理
        /// </summary>
        public override void Resume()
        {
            base.Resume();
        }
        #endregion
    }

    /// <summary>
    /// Image object set up the same way as FeScriptObjectChTable.
    /// </summary>
    class FeScriptObjectChTable2 : FeScriptObjectImage
    {

        public FeScriptObjectChTable2(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.CHTABLE2;
        }

        /// <summary>
        /// 初期化時のパラメータを設定する
        /// このメソッドがオーバーライドされたら基底クラスの同メソッドを呼ぶ必要がある
        /// </summary>
        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);
        }

        /// <summary>
        /// オブジェクト初期化
        /// </summary>
        public override void Initialize()
        {
            // Only the stencil number is set here; base.Initialize is not called from this
            // override.
            SetStencilNo();
        }



        #region "FesObjectの関数"

        /// <summary>
        /// 表示リストから削除されたオブジェクトの処理
        /// </summary>
        public override void Sleep()
        {
            base.Sleep();
        }

        /// <summary>
        /// 表示リストから復帰したオブジェクトの処理
        /// </summary>
        public override void Resume()
        {
            base.Resume();
        }
        #endregion
    }
}
