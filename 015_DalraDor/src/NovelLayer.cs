/*
 * Provides a novel-text layer whose work is mostly handed to a single NovelLayoutText instance,
 * together with the per-character animation state for typed-out text. The NovelLayer constructor
 * builds the layout text, a GameObject carrying a NovelLayerGameObject, and a default text area.
 * Most public setters forward straight to the layout text, and any change to the text area
 * reapplies the rectangle and clears the text. Update advances the layout text by the engine's
 * delta time each frame, while UpdateStatus turns Status and any linked relative status into the
 * GameObject's transform. NovelLayoutChar keeps one character's colours and drives a
 * hold-then-fade-in sequence on the IFontText it is given; Update steps this sequence and Flush
 * jumps it ahead.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Text;

namespace DalraDor
{
    /// <summary>
    /// ノベル専用レイヤー
    /// </summary>
    public class NovelLayer : CsLayerBase
    {
        /// <summary>
        /// レイヤーオブジェクトを制御
        /// </summary>
        public NovelLayerGameObject LayerGameObject { get; private set; }

        /// <summary>
        /// ユニークなテキストレイアウト
        /// </summary>
        private NovelLayoutText NovelLayoutText;

        /// <summary>
        /// テストを有効に表示するか
        /// </summary>
        private const bool IsDisplayTextArea = false;

        /// <summary>
        /// テクスト出力エリア
        /// </summary>
        private Rect textArea;
        /// <summary>
        /// 初期化時にTMPをしたい補正をするかのフラグ
        /// </summary>
        public bool enableCorrectPosition = true;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NovelLayer() : base()
        {
            //タイプの初期化
            LayerType = LayerType.NovelLayer;
            //IDの付与
            LayerId = new CsLayerId(this, -1);
            //初期化
            Initialize();
        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        public override void Dispose()
        {
            // isDispose comes from the base class. When it is already true the owned objects are
            // skipped and only base.Dispose runs. NovelLayoutText is created in the constructor,
            // so it is used here without a null check.
            if (isDispose == false)
            {
                NovelLayoutText.Dispose();
                NovelLayoutText = null;

                LayerGameObject?.Dispose();
                LayerGameObject = null;
            }

            //基底クラスの破棄処理
            base.Dispose();
        }

        /// <summary>
        /// リセット処理
        /// </summary>
        public override void Reset()
        {
            // Reset only clears the text; colours, fonts, the text area and the transform settings
            // are left as they are.
            ClearText();
        }

        /// <summary>
        /// 毎フレーム処理
        /// </summary>
        public override void Update()
        {
            //基底メソッドの呼び出し
            base.Update();

            // Text animation is timed by DalraDor.Instance.DeltaTime and runs after the base
            // update.
            NovelLayoutText.Update(DalraDor.Instance.DeltaTime);
        }
        /// <summary>
        /// 設定に沿ってUpdate処理
        /// </summary>
        public override void UpdateStatus()
        {
            // The local position starts as Status.Position plus Status.Shift, both passed through
            // FlipY. The screen-centre correction and the anchor are subtracted from it before the
            // linked status is applied.
            var transform = BaseGameObject.transform;
            var position = Status.Position.FlipY() + Status.Shift.FlipY();
            if (enableCorrectPosition)
            {
                // This reads SystemData's resolution, not the one held by LayerSetManager.
                // Example: for 1920x1080, base_pos is (960, 540, 0), and its FlipY form is
                // subtracted, moving the origin by half the screen.
                var base_pos = (Vector3)(SystemData.Instance.ScreenResolution / 2);
                position -= base_pos.FlipY();
            }
            
            position -= Status.Anchor.FlipY();
            var rotate = Status.Rotate;
            var scale = Status.Scale;

            // A linked relative status adds its own offsets into position, rotation and scale
            // through the ref parameters before anything is written to the transform.
            if (LinkedRelativeStatus != null)
            {
                LinkedRelativeStatus.AddStatus(ref position, ref rotate, ref scale);
            }

            //回転値
            var rottaion = Quaternion.AngleAxis(rotate.x, Vector3.right); // x軸（横軸）を中心にrotation.x度回転
            // The angles are composed as X, then Y, then Z about Vector3.back, so a positive z
            // turns the opposite way to a rotation about forward. Multiplying in a different order
            // gives a different orientation.
            rottaion *= Quaternion.AngleAxis(rotate.y, Vector3.up);       // y軸（縦軸）を中心にrotation.y度回転
            rottaion *= Quaternion.AngleAxis(rotate.z, Vector3.back);     // z軸（奥行）を中心にrotation.z度回転

            //座標を更新
            transform.localPosition = position;
            // Rotation is assigned in world space while position and scale are local, so a
            // parent's rotation does not combine with this one.
            transform.rotation = rottaion;
            transform.localScale = scale;

            //基底処理
            base.UpdateStatus();
        }

        /// <summary>
        /// NovelLayer固有の初期化処理
        /// </summary>
        private void Initialize()
        {
            //LayoutText作成
            NovelLayoutText = new NovelLayoutText(this);

            //ゲームオブジェクトを作成
            BaseGameObject = new GameObject();
            // LayerId must already exist here, which is why the constructor sets it before calling
            // Initialize.
            BaseGameObject.name = $"NovelLayer {LayerId.IdNumber}";
            //ゲームオブジェクト固有のコンポーネントを追加
            LayerGameObject = BaseGameObject.AddComponent<NovelLayerGameObject>();
            //初期化
            LayerGameObject.Initialize(this);

            //まずは文字のエリアを初期化
            float width = FontSize * 34;
            // The default area is sized from the layout text's current font size, so the layout
            // text must be created first: 34 characters wide and 20 lines of 1.5 times the font
            // size high. Example: font size 32 gives width 1088 and height 960.
            float height = FontSize * 1.5f * 20;
            // The left edge at -width/2 centres the area on x = 0, with its top at y = 200.
            // SetTextArea also clears the text and passes the area to the game object.
            SetTextArea(new Vector2(-width / 2f, 200), new Vector2(width, height));
        }

        /// <summary>
        /// 親レイヤーの変更を通知
        /// </summary>
        protected override void OnChangeParent(CsLayerBase parentLayer)
        {
            //基底メソッドの呼び出し
            base.OnChangeParent(parentLayer);

            //キャスト
            var csLayer = parentLayer as CsLayer;
            // The base class records the new parent first. A parent that is not a CsLayer leaves
            // the GameObject hierarchy unchanged.
            if (csLayer == null) return;

            //ゲームオブジェクトの親を設定
            LayerGameObject?.SetParent(csLayer.LayerGameObject);
        }
        

        /// <summary>
        /// フォントを設定
        /// </summary>
        public void SetFont(string fontKeyName)
        {
            NovelLayoutText.SetFont(fontKeyName);
        }

        /// <summary>
        /// 文字出力位置を設定
        /// </summary>
        public void SetTextArea(Vector2 position, Vector2 size)
        {
            // Assigning TextArea already runs SetLayoutRect through the setter, and the call below
            // runs it again with the same rectangle.
            TextArea = new Rect(position, size);
            SetLayoutRect();
        }

        /// <summary>
        /// 文字出力位置を登録
        /// </summary>
        private void SetLayoutRect()
        {
            // Every area change clears the laid-out text, so text has to be added again after the
            // area is moved or resized.
            NovelLayoutText.Rect = TextArea;
            NovelLayoutText.Clear();

            //表示エリアなら
            LayerGameObject?.ChangeArea(TextArea);
        }

        /// <summary>
        /// テキストを初期化
        /// </summary>
        public void ClearText()
        {
            NovelLayoutText.Clear();
        }

        /// <summary>
        /// テキストを表示
        /// </summary>
        public void FlushText()
        {
            NovelLayoutText.Flush();
        }

        /// <summary>
        /// 改行
        /// </summary>
        public void LineFeed()
        {
            NovelLayoutText.LineFeed();
        }
        /// <summary>
        /// 自動改行を設定
        /// </summary>
        public void SetAutoLineFeed(bool isAuto)
        {
            NovelLayoutText.IsAutoLineFeed = isAuto;
        }
        /// <summary>
        /// 自動インデントを設定
        /// </summary>
        public void SetAutoIndent(bool isEnableIndent)
        {
            NovelLayoutText.IsEnableIndent = isEnableIndent;
        }
        /// <summary>
        /// テキストアニメーションで利用
        /// </summary>
        public virtual void SetText(string text)
        {
            // This is virtual so that a subclass can rewrite text before it reaches the layout;
            // NovelNameLayer uses it to strip a name prefix.
            NovelLayoutText.Add(text);
        }
        /// <summary>
        /// テキストアニメーションで利用
        /// </summary>
        public void SetText(string[] texts)
        {
            NovelLayoutText.Add(texts);
        }
        /// <summary>
        /// フォントサイズを設定
        /// </summary>
        public void SetFontSize(int fontSize)
        {
            // Only the main size is given here; the two-argument overload also passes rubiFontSize
            // into LayoutFontSize.
            var layoutFontSize = new LayoutFontSize(fontSize);
            NovelLayoutText.SetFontSize(layoutFontSize);
        }
        /// <summary>
        /// フォントサイズを設定
        /// </summary>
        public void SetFontSize(int fontSize, int rubiFontSize)
        {
            var layoutFontSize = new LayoutFontSize(fontSize, rubiFontSize);
            NovelLayoutText.SetFontSize(layoutFontSize);
        }
        /// <summary>
        /// フォントサイズを設定
        /// </summary>
        public void SetFontSize(LayoutFontSize layoutFontSize)
        {
            NovelLayoutText.SetFontSize(layoutFontSize);
        }
        /// <summary>
        /// フォントサイズを取得
        /// </summary>
        public LayoutFontSize GetLayoutFontSize()
        {
            return NovelLayoutText.LayoutFontSize;
        }


        /// <summary>
        /// 禁則文字のマージンを指定
        /// </summary>
        public void SetKinsokuMargin(int marginSize)
        {
            NovelLayoutText.SetKinsokuMargin(marginSize);
        }

        /// <summary>
        /// ルビのマージンを指定
        /// </summary>
        public void SetRubiMargin(float margin)
        {
            NovelLayoutText.SetRubiMargin(margin);
        }

        /// <summary>
        /// 左上が原点の座標をSetTextAreaで設定している情報を元に座標を返す
        /// </summary>
        public Vector3 ConvertPosition(float x, float y)
        {
            //現状は何もしない
            return new Vector3(x, y, 0);
        }

        /// <summary>
        /// テキストスピードを設定
        /// </summary>
        public void SetTextSpeed(float speed)
        {
            NovelLayoutText.SetTextSpeed(speed);
        }

        /// <summary>
        /// 基準時間を更新する
        /// </summary>
        public void ResetBaseTime()
        {
            NovelLayoutText.ResetBaseTime();
        }

        /// <summary>
        /// デバック用の情報を出力
        /// </summary>
        public void LogOutput(string path)
        {
            NovelLayoutText.LogOutput(path);
        }

        /// <summary>
        /// 行送りサイズを設定
        /// </summary>
        public void SetLineFeedSize(int size)
        {
            NovelLayoutText.SetLineFeedSpaceSize(size);
        }
        /// <summary>
        /// 文字送りを設定
        /// </summary>
        public void SetLetterSpacing(int size)
        {
            NovelLayoutText.SetAdjustLetterSpacing(size);
        }

        /// <summary>
        /// ルビを表示するか
        /// </summary>
        public void SetEnableRubi(bool isEnable)
        {
            NovelLayoutText.IsEnableRubi = isEnable;
        }
        /// <summary>
        /// 文字の色を変更
        /// </summary>
        public void SetColor(Color32 color)
        {
            NovelLayoutText.ChangeColor(color);
        }
        /// <summary>
        /// インデント対象の文字を指定
        /// </summary>
        public void AddIndentTarget(char ch)
        {
            // The character is added to both the control-indent list and the indent-target list,
            // and DeleteIndentTarget removes it from both, so the two lists stay paired.
            NovelLayoutText.AddControllIndent(ch);
            NovelLayoutText.AddIndentTarget(ch);
        }
        /// <summary>
        /// インデント対象の文字を解除
        /// </summary>
        public void DeleteIndentTarget(char ch)
        {
            NovelLayoutText.DeleteControllIndent(ch);
            NovelLayoutText.DeleteIndentTarget(ch);
        }

        /// <summary>
        /// NovelLayoutから座標情報移行用メソッド
        /// </summary>
        public int GetTextRows()
        {
            return NovelLayoutText.GetTextRows(false);
        }
        /// <summary>
        /// NovelLayoutから座標情報移行用メソッド
        /// </summary>
        public int GetTextColmns(int row, bool isWithoutRubi = false)
        {
            return NovelLayoutText.GetTextColmns(row, false);
        }
        /// <summary>
        /// NovelLayoutから座標情報移行用メソッド
        /// </summary>
        public List<LayoutTextChar> GetTextLine(int row, bool isWithoutRubi = false)
        {
            return NovelLayoutText.GetTextLine(row, false);
        }
        /// <summary>
        /// NovelLayoutから座標情報移行用メソッド
        /// </summary>
        public LayoutTextChar GetTextChar(int row, int colmn, bool isWithoutRubi = false)
        {
            return NovelLayoutText.GetTextChar(row, colmn, false);
        }
        /// <summary>
        /// NovelLayoutから座標情報移行用メソッド
        /// </summary>
        public LayoutTextChar GetLastChar()
        {
            return NovelLayoutText.GetLastChar();
        }
        /// <summary>
        /// NovelLayoutから座標情報移行用メソッド
        /// </summary>
        public Vector2 CurrentPosition
        {
            get
            {
                // The returned Vector2 takes x from CurrentColmnPosition and y from
                // CurrentRowPosition.
                var row = NovelLayoutText.CurrentColmnPosition;
                var colmn = NovelLayoutText.CurrentRowPosition;
                return new Vector2(row, colmn);
            }
        }
        /// <summary>
        /// テキストのオフセット座標を設定
        /// </summary>
        public void SetTextOffsetPosition(Vector3 position = default)
        {
            NovelLayoutText.SetTextOffsetPosition(position);
        }
        /// <summary>
        /// 指定した位置のオフセット座標を設定
        /// </summary>
        public void SetTextOffsetLine(int col, int line)
        {
            NovelLayoutText.SetTextOffsetLine(col, line);
        }

        /// <summary>
        /// テキスト出力位置を補正
        /// </summary>
        public void SetTextBounds(Bounds bounds = default)
        {
            NovelLayoutText.SetTextBounds(bounds);
        }

        /// <summary>
        /// テキストアニメーションが動作しているか
        /// </summary>
        public bool IsAnimate
        {
            get
            {
                return NovelLayoutText.IsAnimate;
            }
        }

        /// <summary>
        /// 文字のアウトラインの色を変更
        /// </summary>
        public void SetOutlineColor(Color32 color)
        {
            NovelLayoutText.ChangeOutlineColor(color);
        }

        /// <summary>
        /// 基本領域
        /// </summary>
        public Rect TextArea
        {
            get
            {
                return textArea;
            }

            // Writing the whole rectangle, or its min or max below, immediately reapplies it to
            // the layout text, which also clears the text.
            set
            {
                textArea = value;
                SetLayoutRect();
            }
        }
        /// <summary>
        /// 文字の左上情報を取得
        /// </summary>
        public Vector2 MinTextPosition
        {
            get
            {
                return textArea.min;
            }
            set
            {
                // Setting Rect.min moves the top-left edge and keeps max fixed, so the size
                // changes. Example: area (0,0)-(100,50) with min set to (10,10) becomes size
                // (90,40).
                textArea.min = value;
                SetLayoutRect();
            }
        }
        /// <summary>
        /// 文字の右下の基準座標
        /// </summary>
        public Vector2 MaxTextPosition
        {
            get
            {
                return textArea.max;
            }
            set
            {
                // Setting max keeps min in place and changes only the size.
                textArea.max = value;
                SetLayoutRect();
            }
        }
        /// <summary>
        /// 文字のエリアを返す
        /// </summary>
        public Vector2 TextAreaSize
        {
            get
            {
                return textArea.size;
            }
        }
        /// <summary>
        /// フォントのサイズ情報を返す
        /// </summary>
        public int FontSize
        {
            get
            {
                // The layout text's font size is truncated to int, so 24.9 becomes 24. Initialize
                // sizes the default area from this value.
                return (int)NovelLayoutText.TextFontSize;
            }
        }

        /// <summary>
        /// 指定したインデックスのテキスト情報を取得
        /// </summary>
        public IFontText GetTextObject(int index)
        {
            return NovelLayoutText[index];
        }
    }

    /// <summary>
    /// ノベル用の文字情報
    /// </summary>
    public class NovelLayoutChar : LayoutTextChar
    {
        /// <summary>
        /// 制御している子テキスト情報
        /// </summary>
        public IFontText FontText { get; private set; }

        /// <summary>
        /// フェードが有効
        /// </summary>
        private bool isFade = false;

        /// <summary>
        /// フェード開始割合情報
        /// </summary>
        private float fadeStartLevel;

        /// <summary>
        /// フェード終了割合情報
        /// </summary>
        private float fadeEndLevel;

        /// <summary>
        /// フェード時間
        /// </summary>
        private float fadeTime;

        /// <summary>
        /// フェードカウント情報
        /// </summary>
        private float fadeCount;

        /// <summary>
        /// DOTweenのようにアニメーション動作をするか
        /// </summary>
        public bool IsAnimate { get; protected set; } = true;

        /// <summary>
        /// 開始済み
        /// </summary>
        private bool IsStarted = false;

        /// <summary>
        /// フェード開始したか
        /// </summary>
        private bool IsStartedFade = false;

        /// <summary>
        /// 表示しているか
        /// </summary>
        private bool IsDisplay = false;

        /// <summary>
        /// 色
        /// </summary>
        public Color32 Color { get; set; } = new Color32(255, 255, 255, 255);
        /// <summary>
        /// 縁どりの色
        /// </summary>
        public Color32 OutlineColor { get; set; } = new Color32(0, 0, 0, 255);
        //コンストラクタ
        public NovelLayoutChar(string text) : base(text)
        {
            // Without a font asset, a single character from space to '}' gets a fixed step of 0.67
            // of the font width and height.
            AdjustmentFontSize();
        }
        //コンストラクタ
        public NovelLayoutChar(string text, float size) : base(text, size)
        {
            AdjustmentFontSize();
        }
        //コンストラクタ
        public NovelLayoutChar(string text, float size, TMPro.TMP_FontAsset fontAsset) : base(text, size)
        {
            // With a font asset only StepPositionX is replaced, using the glyph's advance scaled
            // to the requested size; StepPositionY keeps the base value.
            AdjustmentFontSize(fontAsset, size);

        }

        //破棄処理
        public override void Dispose()
        {

            var fontData = FontText;
            FontText = null;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        //文字サイズ調整機能

        /// <summary>
        /// 文字サイズを調整（記号類の文字幅は普通の文字幅と重複するので、小さくする。
        /// </summary>
        private void AdjustmentFontSize()
        {
            //記号類のみ
            if (Text.Length != 1)
                return;

            var ch = Text[0];
            // The range covers the ASCII characters from space through '}', so letters, digits and
            // most punctuation get the narrower step, while '~' and all non-ASCII characters keep
            // full size. Example: FontWidth 30 gives StepPositionX 20.1.
            if ((ch >= ' ' && ch <= '}'))
            {
                //とりあえず2/3ぐらいの幅にする
                StepPositionX = FontWidth * 0.67f;
                StepPositionY = FontHeight * 0.67f;
            }
        }

        /// <summary>
        /// 文字サイズを調整（記号類の文字幅は普通の文字幅と重複するので、小さくする。
        /// </summary>
        private void AdjustmentFontSize(TMPro.TMP_FontAsset fontAsset, float fontSize)
        {
            //記号類のみ
            if (Text.Length != 1)
                return;

            var ch = Text[0];

            TMPro.TMP_Character character;
            // A character missing from the font's lookup table leaves the step unchanged.
            if (fontAsset.characterLookupTable.TryGetValue((uint)ch, out character) == true)
            {
                var glyph = character.glyph;
                // The scale is the requested size over the face's design point size. Example: size
                // 24 on a 48-point face gives 0.5, so an advance of 40 gives a step of 20.
                var pointSize = fontSize / fontAsset.faceInfo.pointSize;
                var width = glyph.metrics.width;
                var height = glyph.metrics.height;
                var offsetX = glyph.metrics.horizontalBearingX;
                var offsetY = glyph.metrics.horizontalBearingY;

                var stepX = glyph.metrics.horizontalAdvance * pointSize;
                StepPositionX = stepX;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        //共通メソッド

        /// <summary>
        /// 有効化を切り替え
        /// </summary>
        public void SetActive(bool isActive)
        {
            // The null check covers a character that has not yet received a display object through
            // SetFontText.
            FontText?.SetActive(isActive);
        }

        /// <summary>
        /// 表示用テキストを登録
        /// </summary>
        public void SetFontText(IFontText fontText)
        {
            // Attaching a display text immediately pushes the stored colour and outline colour to
            // it, so colours set earlier still apply.
            FontText = fontText;
            UpdateAttribute();
        }

        /// <summary>
        /// 表示する条件の時間設定
        /// </summary>
        public void SetTime(float baseTime, float offsetRatio)
        {
            //絶対値に変換（オフセットは基準から+数値が加算されると合ってるかな？ということで
            holdTime = (OffsetTime - baseTime) * offsetRatio;

            //アルファ値の更新だけすればOK
            var color = (Color32)(Color);//代入するだけなので、値コピーされるはず
            // Alpha is forced to 0 so the character stays invisible during the hold, and the fade
            // later raises it to the stored colour's alpha. SetFontText must have been called
            // before this.
            FontText.Color = new Color32(color.r, color.g, color.b, 0);
            FontText.IsHold = true;
        }
        //ホールド中か
        public bool IsHold
        {
            get
            {
                // A hold of zero or less counts as not held. Example: OffsetTime 2, baseTime 1.5
                // and ratio 0.5 give holdTime 0.25, which counts down in UpdateAnimate.
                return (holdTime > 0);
            }
        }

        /// <summary>
        /// 表示用テキストがランタイム生成の場合は、表示を待ってからステータスを反映するためにFlushが入る
        /// </summary>
        public void Flush()
        {
            // A hold of -1 means no wait. Update(0) then advances the state machine one step with
            // no elapsed time, and FadeUpdate(fadeTime) finishes a running fade at its end level;
            // if no fade is running it does nothing.
            holdTime = -1; //フラッシュ化は、待機情報設定無視
            Update(0);
            FadeUpdate(fadeTime);

            // Only the RGB of the stored Color is reapplied; the alpha reached by the fade, or set
            // to 0 by SetTime, is kept.
            var baseColor = Color;
            var ownColor = FontText.Color;
            baseColor.a = ownColor.a;
            FontText.Color = baseColor;
        }
        /// <summary>
        /// 主にFade用計算を行う
        /// </summary>
        public void Update(float deltaTime)
        {
            //アニメーションを制御
            UpdateAnimate(deltaTime);
            //表示を制御（Fade計算のあとにしないといけない）
            UpdateVisible();
        }

        //表示の設定を更新
        private bool _IsVisible = false;

        //表示の切り替え
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                // The change takes effect at once. The text shows only when IsVisible and
                // IsDisplay are both true, and IsDisplay is set when the fade starts.
                _IsVisible = value;
                UpdateVisible();
            }
        }

        //アニメーションを判定する際の待機情報
        private float holdTime = 0;

        //表示する必要がない時は、whileしない
        private void UpdateVisible()
        {
            if (FontText == null)
                return;

            var visible = (IsVisible == true && IsDisplay == true);

            // SetStatusDisplay is called only when the state actually differs, so repeated frames
            // do not call it again.
            if (FontText.IsDisplay != visible)
                FontText.SetStatusDisplay(visible);
        }

        //アニメーションを判定するが、アニメーションする必要がなければ、一回しか処理しない
        private void UpdateAnimate(float deltaTime)
        {
            //低FPSMaxの設定
            deltaTime = Mathf.Min(deltaTime, 0.06666667f);

            //アニメーションしない場合はリターン
            if (IsAnimate == false)
                return;

            //開始してない（初回のような状態）はスルー
            if (IsStarted == false)
            {
                // The first animated call only marks the start and discards its deltaTime; the
                // hold countdown begins on the next call.
                IsStarted = true;
                return;
            }

            //待機状態なら更新
            if (holdTime > 0)
            {
                //経過時間を更新して、フェード化開始待機入り
                holdTime -= deltaTime;
                // Time left over past the end of the hold is not carried forward. Example:
                // holdTime 0.05 and delta 0.06 end the hold on this call, and the fade starts in
                // the same call.
                if (holdTime > 0)
                    return;
            }

            //開始してない場合はフェードインの開始
            if (IsStartedFade == false)
            {
                IsStartedFade = true;

                //true初期値のため、テキストが上限到達する幻影が見える現象を回避するために
                var color = (Color)Color;
                // The fade runs from alpha 0 to the stored colour's alpha over 0.25 seconds.
                // Casting Color32 to Color puts alpha in the 0..1 range SetFade expects, so alpha
                // 255 gives an end level of 1.
                SetFade(0.25f, 0f, color.a);

                //表示開始
                FontText.SetStatusDisplay(true);
                // IsDisplay becomes true only here, so UpdateVisible keeps the text hidden until
                // the fade starts.
                IsDisplay = true;
                return;
            }

            //Fade処理がまだならリターン
            if (FadeUpdate(deltaTime) == true)
                return;

            //ホールドフラグをオフにする
            if (FontText.IsHold == true)
            {
                // The display object's hold flag, set in SetTime, is cleared only after the fade
                // ends, and from then on display follows IsVisible.
                FontText.IsHold = false;
                FontText.SetStatusDisplay(IsVisible);
            }

            //静的化を切り替え
            EndAnimate();
        }

        //アニメーション終了
        private void EndAnimate()
        {
            //色情報を登録
            FontText.Color = Color;
            //アニメーションを停止
            IsAnimate = false;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// フェードを設定
        /// </summary>
        private void SetFade(float time, float start, float end)
        {
            // Both levels are clamped to 0..1 before they are stored, so out-of-range inputs
            // saturate.
            start = Mathf.Clamp(start, 0, 1);
            end = Mathf.Clamp(end, 0, 1);

            fadeCount = 0;
            fadeTime = time;
            fadeStartLevel = start;
            fadeEndLevel = end;
            // Applying level 0 right away shows the start alpha within this same call.
            isFade = true;

            //フェードレベルを直接適用
            SetFadeLevel(fadeCount);
        }

        /// <summary>
        /// フェード計算
        /// </summary>
        private bool FadeUpdate(float deltaTime)
        {
            //フェード無効は何もしない
            if (isFade == false)
                return false;

            //フェード更新し、必要なら、フェードモードを終了
            fadeCount += deltaTime;
            // Once the accumulated time reaches fadeTime the end level is applied exactly and
            // false reports the fade done; true means it is still running. Example: fadeTime 0.25
            // with deltas of 0.0667 finishes on the fourth update, at 0.2668.
            if (fadeCount >= fadeTime)
            {
                //フェードはOK
                SetFadeLevel(fadeTime);
                isFade = false;
                return false;
            }

            //画像設定
            SetFadeLevel(fadeCount);
            return true;
        }

        /// <summary>
        /// 指定した割合のフェード値で描画
        /// </summary>
        private void SetFadeLevel(float level)
        {

            //開始割合xと終了割合yからLevelで割合を生成
            //割合と終了-開始の値を乗算で計算できる
            //開始値とてその数値を終了値に到達されるための加算という流れ
            var a = (byte)(((fadeStartLevel + (fadeEndLevel - fadeStartLevel) * level / fadeTime)) * 255.5f);

            //アルファ値の更新だけすればOK
            var color = FontText.Color;
            // The alpha is a linear interpolation, start + (end - start) * level / fadeTime,
            // scaled by 255.5 and truncated to a byte. Example: start 0, end 1, level 0.125 and
            // fadeTime 0.25 give 127.75, stored as 127; a level equal to fadeTime gives 255.
            color.a = a;
            FontText.Color = color;
        }
        ////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// NovelLayoutTextに入っているスタティックな値を設定
        /// </summary>
        public void SetColor(Color32 color)
        {
            Color = color;
            // The property always changes, but the display object is updated only if one is
            // attached; SetFontText pushes the stored value later.
            FontText?.SetColor(color);
        }

        /// <summary>
        /// NovelLayoutTextに入っているスタティックな値を設定
        /// </summary>
        public void SetOutlineColor(Color32 color)
        {
            OutlineColor = color;
            FontText?.SetOutlineColor(color);
        }

        /// <summary>
        /// フォント情報を一括反映
        /// </summary>
        private void UpdateAttribute()
        {
            SetColor(this.Color);
            SetOutlineColor(this.OutlineColor);
        }

        /// <summary>
        /// 位置を取得
        /// </summary>
        public Vector3 Position
        {
            get
            {
                // With no display object, the position is float.MinValue on all three axes rather
                // than an exception, so callers should compare against that value.
                var position = (FontText == null) ? new Vector3(float.MinValue, float.MinValue, float.MinValue) : FontText.Position;
                return position;
            }
        }
    }
}
