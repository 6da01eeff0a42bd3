/*
 * Lays out a multi-line text window in which each line pairs a name string object with a message
 * string object, the message drawn sizeDiv to the right of the name. Configuration setters only
 * store values in fields, and AddLine copies them into a line when it is first created, so most
 * later changes reach new lines only; scrollSpeed, SetColor, SetOutlineColor and SetShadow also
 * push to lines that already exist. SetName, SetMessage and LineFeed create the current line on
 * demand and fill it, NextLine advances to the next index, and Draw places the current line below
 * the previous line's last text and starts drawing it. Clear empties the text but keeps the line
 * objects for reuse from index 0, while lifecycle, update and motion calls are forwarded to both
 * objects of every line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
        internal class FeScriptObjectNvString : FeScriptObject
        {
                /// <summary>
                /// 優先度設定
                /// </summary>
                public float Priority;

                /// <summary>
                /// メッセージの表示位置
                /// </summary>
                public Vector2 Position { get; protected set; } = Vector2.zero;

                /// <summary>
                /// メッセージの表示範囲
                /// </summary>
                public Vector2 Size { get; protected set; } = Vector2.zero;

                /// <summary>
                /// 自動改行フラグ
                /// </summary>
                private bool autoLineFeed = true;

                /// <summary>
                /// 文字サイズ
                /// </summary>
                private int[] fontSize = new int[5];

                /// <summary>
                /// ルビサイズ
                /// </summary>
                private int rubySize = 10;

                /// <summary>
                /// ルビ表示フラグ
                /// </summary>
                private bool enableRuby = true;

                /// <summary>
                /// 文字スクロール速度
                /// </summary>
                public int _scrollSpeed = 0;
                /// <summary>
                /// Copied into each new line's message when that line is created, and pushed to the
                /// lines that already exist.
                /// </summary>
                public int scrollSpeed { get => _scrollSpeed; set { _scrollSpeed = value; foreach (LineInfo entry in arrayLine) entry.objMessage.scrollSpeed = value; } }

                /// <summary>
                /// 文字色
                /// </summary>
                private Color32 fontColor = Color.white;
                /// <summary>
                /// Outline color handed to every new line; SetOutlineColor and SetShadow change it
                /// and also push it to existing lines, and SetShadow only touches its alpha.
                /// </summary>
                private Color32 fontOutlineColor = Color.black;

                /// <summary>
                /// 文字字間
                /// </summary>
                private int sizeLineFeed = 0;
                /// <summary>
                /// Horizontal character spacing, passed together with sizeLineFeed to each string
                /// object's SetFeed when a line is created; SetFeed on this class sets both fields.
                /// </summary>
                private int sizeCharFeed = 0;

                /// <summary>
                /// 名前表示の間隔
                /// </summary>
                private int sizeDiv = 0;

                /// <summary>
                /// 上下左右余白
                /// </summary>
                private int marginX1, marginY1;
                /// <summary>
                /// The message of each line gets all four margins, while the name gets only the two
                /// vertical ones, so names have no horizontal inset.
                /// </summary>
                private int marginX2, marginY2;
                /// <summary>
                /// Both values are read at line creation, so SetRubyMargin and EnableIndent affect
                /// only lines created afterwards; the indent flag applies to messages only, because
                /// names always get indent turned off.
                /// </summary>
                private int rubyMargin = 0;
                private bool enableIndent = true;

                /// <summary>
                /// While this is null, AddLine skips SetFont on the new line's objects, so they
                /// keep the font they were initialized with.
                /// </summary>
                private string fontName = null;

                /// <summary>
                /// 現在表示している行
                /// </summary>
                private int currentLine = 0;


                /// <summary>
                /// Indexed by line number and only ever grown by AddLine; Clear and Initialize
                /// reset currentLine but keep the entries, so later lines reuse existing objects
                /// together with the settings they were created with.
                /// </summary>
                private List<LineInfo> arrayLine = new List<LineInfo>();

                /// <summary>
                /// 行情報
                /// </summary>
                private class LineInfo
                {
                        /// <summary>
                        /// 文字サイズ
                        /// </summary>
                        public int sizeFont { get; set; }

                        /// <summary>
                        /// 改行サイズ
                        /// </summary>
                        public int sizeLineFeed { get; set; }

                        /// <summary>
                        /// 名前表示間隔
                        /// </summary>
                        public int sizeDiv { get; set; }

                        /// <summary>
                        /// Y位置
                        /// </summary>
                        public float posY = 0;

                        /// <summary>
                        /// メッセージ
                        /// </summary>
                        public FeScriptObjectString objMessage;

                        /// <summary>
                        /// 名前
                        /// </summary>
                        public FeScriptObjectString objName;

                        /// <summary>
                        /// 表示位置
                        /// </summary>
                        private Rect Area;

                        /// <summary>
                        /// Number of explicit line feeds in this line; each one moves both the
                        /// drawn position and the GetLastY result down by sizeFont plus
                        /// sizeLineFeed.
                        /// </summary>
                        private int cntLineFeed = 0;


                        public LineInfo(FeScriptObjectManager manager, int index, string parentName)
                        {
                                objMessage = new FeScriptObjectString(manager, -1);

                                objName = new FeScriptObjectString(manager, -1);
                        }

                        /// <summary>
                        /// 位置設定
                        /// </summary>
                        public void SetArea(Vector2 pos, Vector2 size)
                        {
                                Area.x = pos.x;
                                Area.y = pos.y;
                                Area.width = size.x;
                                Area.height = size.y;
                        }

                        /// <summary>
                        /// １つ前の行のY座標を設定
                        /// </summary>
                        public void SetBeforeLastY(float beforeY)
                        {
                                posY = beforeY;
                        }

                        /// <summary>
                        /// 改行
                        /// </summary>
                        public void LineFeed()
                        {
                                cntLineFeed++;
                        }

                        /// <summary>
                        /// Places the name at the area's left edge and the message sizeDiv to its
                        /// right, both at the area top plus posY plus the feed offset, truncated to
                        /// whole pixels. With Area at (100, 50), posY 0, sizeFont 24, sizeLineFeed
                        /// 4, one feed and sizeDiv 80, the name goes to pos 100 78 and the message
                        /// to pos 180 78.
                        /// </summary>
                        public void UpdatePosition()
                        {
                                Vector2 backPosY = Area.position;
                                backPosY.y += posY + (sizeFont + sizeLineFeed) * cntLineFeed;

                                int x = (int)backPosY.x;
                                int y = (int)backPosY.y;

                                objName.SetMotionParam(string.Format("pos {0} {1}", x, y));

                                backPosY.x += sizeDiv;

                                x = (int)backPosY.x;
                                y = (int)backPosY.y;
                                objMessage.SetMotionParam(string.Format("pos {0} {1}", x, y));
                        }

                        /// <summary>
                        /// Gives both objects a text box starting at their own origin and as tall
                        /// as the area; the name box is sizeDiv wide and the message takes the
                        /// rest, so an 800-wide area with sizeDiv 120 yields widths 120 and 680.
                        /// </summary>
                        public void UpdateArea()
                        {
                                Rect rect = default(Rect);

                                rect.x = 0;
                                rect.y = 0;
                                rect.width = rect.x + sizeDiv;
                                rect.height = Area.height;
                                objName.SetTextArea(rect);

                                rect.x = 0;
                                rect.y = 0;
                                rect.width = Area.width - sizeDiv;
                                rect.height = Area.height;
                                objMessage.SetTextArea(rect);
                        }

                        /// <summary>
                        /// 現在の最終行のY座標を取得
                        /// </summary>
                        public float GetLastY()
                        {
                                // Sums the message's end y, the feed offset and this line's own
                                // posY; Draw hands the result to the next line as that line's
                                // posY. With end y 30, two feeds of 24 plus 4 and posY 100 it
                                // returns 186, and it returns 0 when there is no message object.
                                float lastY = 0;
                                if (objMessage != null)
                                {
                                        lastY = objMessage.GetEndPosition().y + ((sizeFont + sizeLineFeed) * cntLineFeed) + posY;
                                }
                                return lastY;
                        }

                        /// <summary>
                        /// 行情報をクリアする
                        /// </summary>
                        public void Clear()
                        {
                                // Resets the feed count along with the text, so a reused line
                                // starts again without feed offset.
                                cntLineFeed = 0;
                                objMessage.Clear();
                                objName.Clear();
                        }

                        /// <summary>
                        /// 終端位置を取得
                        /// </summary>
                        public Vector2Int GetEndPosition()
                        {
                                // Shifts the message end point by sizeDiv on x and by the same
                                // vertical offset UpdatePosition uses on y, truncated to int; posY
                                // 50.7 with no feeds adds 50.
                                Vector2Int m_pos = objMessage.GetEndPosition();
                                m_pos.x += sizeDiv;
                                m_pos.y += (int)((sizeFont + sizeLineFeed) * cntLineFeed + posY);
                                return m_pos;
                        }
                }



                public FeScriptObjectNvString(FeScriptObjectManager manager, int id) : base(manager, id)
                {
                        objectType = ObjectType.NVSTRING;
                }

                public override void Dispose()
                {
                        // Both string objects of every line are disposed before the list is
                        // emptied and the base class disposes itself.
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.Dispose();
                                entry.objName.Dispose();
                        }
                        arrayLine.Clear();
                        base.Dispose();
                }

                public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
                {
                        base.SetInitializeParam(head, param);

                        // Walks the header and parameter lists in step and stops at the shorter
                        // one; headers not listed in this switch are ignored here.
                        for (int i = 0; i < head.Count && i < param.Count; i++)
                        {
                                InitializeHead h = head[i];
                                switch (h)
                                {
                                        case InitializeHead.POSISION:
                                                Vector2 pos = param[i].paramVector2;
                                                // Sets only the text area origin used by lines
                                                // created later; Status.Position, which GetPosition
                                                // returns, is not touched here, unlike in the POS2
                                                // case.
                                                Position = pos;
                                                break;

                                        case InitializeHead.BASE:
                                                Status.Anchor = param[i].paramVector2;
                                                break;

                                        case InitializeHead.POS2:
                                                {
                                                        string name;
                                                        int id;
                                                        // The parameter string is resolved to a file name
                                                        // and ID; when that lookup fails, neither position
                                                        // changes.
                                                        if (objectManager.GetFilenameAndID(param[i].paramString, out name, out id))
                                                        {
                                                                Status.Position = scriptPlayer.GetImagePos(name, id, false);
                                                                Position = Status.Position;
                                                        }
                                                }
                                                break;

                                        case InitializeHead.SIZE:
                                                Size = param[i].paramVector2;
                                                break;

                                        case InitializeHead.SIZE2:
                                                {
                                                        string name;
                                                        int id;
                                                        if (objectManager.GetFilenameAndID(param[i].paramString, out name, out id))
                                                        {
                                                                // The named image's size becomes the text area size
                                                                // for later lines; a failed lookup leaves Size as it
                                                                // was.
                                                                Size = scriptPlayer.GetImageSize(name, id, false);
                                                        }
                                                }
                                                break;

                                        case InitializeHead.COLOR:
                                                Status.Color = param[i].paramColor;
                                                break;

                                        case InitializeHead.BLEND:
                                                // Keeps the current RGB and replaces only alpha; the
                                                // int is cast to byte, so in an unchecked context
                                                // out-of-range values wrap, for example 300 becomes
                                                // 44.
                                                Status.Color = new Color32(Status.Color.r, Status.Color.g, Status.Color.b, (byte)param[i].paramInt);
                                                break;

                                        case InitializeHead.PRI:
                                                // Priority reaches only lines created after this,
                                                // because AddLine copies it into each new line's
                                                // objects.
                                                Priority = param[i].paramInt;
                                                break;

                                        case InitializeHead.DISP:
                                                Status.IsDisplay = param[i].paramBool;
                                                break;

                                        case InitializeHead.LINEFEED:
                                                autoLineFeed = param[i].paramBool;
                                                break;

                                        case InitializeHead.DIV:
                                                // Copied into each line at creation, sizeDiv sets
                                                // both the name box width and the message's
                                                // horizontal offset for new lines.
                                                sizeDiv = param[i].paramInt;
                                                break;
                                }
                        }
                }

                public override void Initialize()
                {
                        currentLine = 0;
                }


                /// <summary>
                /// 改行
                /// </summary>
                public void NextLine()
                {
                        // Advances the index and makes sure a line exists there; that line's
                        // vertical position is settled only by the next Draw.
                        currentLine++;
                        AddLine();
                }


                private void AddLine()
                {
                        // Reuses an existing line at currentLine. Since currentLine is only reset
                        // to 0 or advanced by NextLine, which itself calls AddLine, it never
                        // exceeds arrayLine.Count, so the line appended below always lands at
                        // index currentLine.
                        if (currentLine < arrayLine.Count && arrayLine[currentLine] != null)
                        {
                                return;
                        }

                        // The new line copies the current sizes, area, priority, margins, font and
                        // ruby and indent settings at this moment; only scroll speed and colors
                        // are pushed to it again later.
                        LineInfo entry = new LineInfo(objectManager, arrayLine.Count, finalObjectName);

                        // 文字の大きさを設定する
                        entry.sizeFont = fontSize[2];
                        entry.sizeLineFeed = sizeLineFeed;
                        entry.sizeDiv = sizeDiv;

                        // 文字の表示範囲を設定する
                        entry.SetArea(Position, Size);

                        // オーダーリング
                        entry.objMessage.Priority = Priority;
                        entry.objName.Priority = Priority;

                        // メッシュ構築
                        entry.objMessage.Initialize();
                        entry.objName.Initialize();

                        // 文字の大きさを設定する
                        entry.objMessage.SetFontSize(fontSize[0], fontSize[1], fontSize[2], fontSize[3], fontSize[4]);
                        entry.objName.SetFontSize(fontSize[0], fontSize[1], fontSize[2], fontSize[3], fontSize[4]);

                        // ルビのサイズ
                        entry.objMessage.SetRubySize(rubySize);
                        entry.objName.SetRubySize(rubySize);

                        // 改行
                        entry.objMessage.SetFeed(sizeCharFeed, sizeLineFeed);
                        entry.objName.SetFeed(sizeCharFeed, sizeLineFeed);

                        // ルビの処理
                        entry.objMessage.EnableRubi(enableRuby);
                        entry.objName.EnableRubi(enableRuby);

                        // ルビマージン
                        entry.objMessage.SetRubyMargin(rubyMargin);
                        entry.objName.SetRubyMargin(rubyMargin);

                        // 折り返しのインデント
                        entry.objMessage.EnableIndent(enableIndent);
                        entry.objName.EnableIndent(false);

                        // 文字のスクロール速度
                        entry.objMessage.scrollSpeed = scrollSpeed;
                        // Names start with scroll speed 0 and Draw calls SkipScroll on them right
                        // after drawing, while the message takes this object's scrollSpeed.
                        entry.objName.scrollSpeed = 0;

                        // 文字色
                        entry.objMessage.SetColor(fontColor);
                        entry.objName.SetColor(fontColor);

                        // 縁取りの色
                        entry.objMessage.SetOutlineColor(fontOutlineColor);
                        entry.objName.SetOutlineColor(fontOutlineColor);

                        // マージン設定
                        entry.objMessage.SetMargin(marginX1, marginY1, marginX2, marginY2);
                        entry.objName.SetMargin(0, marginY1, 0, marginY2);

                        // フォント
                        if (fontName != null)
                        {
                                entry.objMessage.SetFont(fontName);
                                entry.objName.SetFont(fontName);
                        }

                        // 位置、表示範囲の更新
                        entry.UpdatePosition();
                        // With posY and the feed count still 0, this puts the line at the area's
                        // top-left; Draw later moves it below the previous line.
                        entry.UpdateArea();

                        // 管理データに追加
                        arrayLine.Add(entry);
                }

                public override void Sleep()
                {
                        base.Sleep();

                        // Forwards to both objects of every line after the base class, including
                        // lines that currently hold no text.
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.Sleep();
                                entry.objName.Sleep();
                        }
                }

                public override void Resume()
                {
                        base.Resume();

                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.Resume();
                                entry.objName.Resume();
                        }
                }


                public Vector2 GetPosition()
                {
                        // Returns Status.Position, which the POS2 header sets; the POSISION header
                        // and SetTextArea in this class change only the Position property.
                        return Status.Position;
                }

                /// <summary>
                /// 表示面を設定する
                /// </summary>
                public void SetPriority(float priority)
                {
                        // Affects only lines created afterwards; existing lines keep the priority
                        // they got in AddLine.
                        Priority = priority;
                }

                /// <summary>
                /// 名前の設定
                /// </summary>
                public void SetName(string text)
                {
                        // Creates the current line if needed, then replaces its name text.
                        AddLine();
                        arrayLine[currentLine].objName.SetText(text);
                }

                /// <summary>
                /// メッセージの設定
                /// </summary>
                public void SetMessage(string text)
                {
                        AddLine();
                        // A message made of exactly a backslash followed by r is treated as a line
                        // feed request instead of text, adding one feed to the current line.
                        if (text == "\\r")
                        {
                                LineFeed();
                                return;
                        }
                        // Replaces the current line's message text; nothing is drawn until Draw is
                        // called.
                        arrayLine[currentLine].objMessage.SetText(text);
                }

                /// <summary>
                /// メッセージ、名前のクリア
                /// </summary>
                public void Clear()
                {
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.Clear();
                        }
                        currentLine = 0;
                }

                /// <summary>
                /// 入力関係のリセット
                /// </summary>
                public void ResetInpuit()
                {
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.ResetInpuit();
                                entry.objName.ResetInpuit();
                        }
                }

                /// <summary>
                /// データの設定完了
                /// </summary>
                public void Draw()
                {
                        // Nothing to draw when no line exists at currentLine, for example right
                        // after construction.
                        if (currentLine >= arrayLine.Count)
                        {
                                return;
                        }
                        LineInfo entry = arrayLine[currentLine];

                        // The first line starts at offset 0 and each later one at the previous
                        // line's GetLastY. That value includes the previous line's stored posY,
                        // which only its own Draw sets, so lines must be drawn in order for the
                        // offsets to add up.
                        float posY = 0;
                        if (currentLine > 0)
                        {
                                posY = arrayLine[currentLine - 1].GetLastY();
                        }

                        entry.SetBeforeLastY(posY);

                        entry.UpdatePosition();
                        entry.objMessage.Draw();
                        entry.objName.Draw();
                        // The name is finished at once, so only the message scrolls.
                        entry.objName.SkipScroll();
                }

                /// <summary>
                /// 入力更新
                /// </summary>
                public override void Update(float deltaTime)
                {
                        // Every line's objects are updated, not just the current line's.
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.Update(deltaTime);
                                entry.objName.Update(deltaTime);
                        }
                }

                /// <summary>
                /// モーション設定
                /// </summary>
                public override void SetMotionParam(string param)
                {
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.SetMotionParam(param);
                                entry.objName.SetMotionParam(param);
                        }
                }

                /// <summary>
                /// モーション解除
                /// </summary>
                public override void ClearMotion()
                {
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.ClearMotion();
                                entry.objName.ClearMotion();
                        }
                }

                public override bool ExecMotion(float deltaTime)
                {
                        bool updated = false;
                        foreach (LineInfo entry in arrayLine)
                        {
                                // The non-short-circuit |= runs every child's motion on each call
                                // and returns true if any of them updated.
                                updated |= entry.objMessage.ExecMotion(deltaTime);
                                updated |= entry.objName.ExecMotion(deltaTime);
                        }
                        return updated;
                }

                /// <summary>
                /// モーション中かどうかを返す
                /// </summary>
                public override bool IsExecMotion()
                {
                        bool exec = false;
                        foreach (LineInfo entry in arrayLine)
                        {
                                // True while any name or message object of any line is still in
                                // motion.
                                exec |= entry.objMessage.IsExecMotion();
                                exec |= entry.objName.IsExecMotion();
                        }
                        return exec;
                }

                /// <summary>
                /// 現在設定されているモーションを終了する
                /// </summary>
                public override void TerminateMotion()
                {
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.TerminateMotion();
                                entry.objName.TerminateMotion();
                        }
                }

                /// <summary>
                /// ステータス適用
                /// </summary>
                public override void ApplyStatus()
                {
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.ApplyStatus();
                                entry.objName.ApplyStatus();
                        }
                }

                public override bool ApplyMotionStatus()
                {
                        bool updated = false;
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.ApplyMotionStatus();
                                entry.objName.ApplyMotionStatus();
                        }
                        return updated;
                }

                /// <summary>
                /// 上下左右の余白を設定する
                /// </summary>
                public void SetMargin(int x1, int y1, int x2, int y2)
                {
                        // Only stored; existing lines keep the margins they were created with.
                        marginX1 = x1;
                        marginY1 = y1;
                        marginX2 = x2;
                        marginY2 = y2;
                }

                /// <summary>
                /// 文字の表示範囲を設定する
                /// </summary>
                public void SetTextArea(Rect area)
                {
                        // It affects only lines created afterwards.
                        Position = area.position;
                        Size = area.size;
                }

                /// <summary>
                /// 文字サイズを設定する
                /// </summary>
                public void SetFontSize(int size)
                {
                        // All five size slots get the same value, so the line spacing of new lines
                        // uses it too.
                        fontSize[0] = size;
                        fontSize[1] = size;
                        fontSize[2] = size;
                        fontSize[3] = size;
                        fontSize[4] = size;
                }

                /// <summary>
                /// 極小、小、中、大、極大の文字サイズを設定する
                /// </summary>
                public void SetFontSize(int ss, int s, int m, int l, int ll)
                {
                        // Slot 2, the middle size, is also copied into each new line's sizeFont,
                        // which drives feed spacing and the vertical offsets.
                        fontSize[0] = ss;
                        fontSize[1] = s;
                        fontSize[2] = m;
                        fontSize[3] = l;
                        fontSize[4] = ll;
                }

                /// <summary>
                /// ルビの文字サイズを設定する
                /// </summary>
                public void SetRubySize(int size)
                {
                        rubySize = size;
                }

                /// <summary>
                /// 描画中かを返す
                /// </summary>
                public bool IsDraw()
                {
                        // False when there is no line at currentLine; otherwise reports only the
                        // current line's message, not its name or earlier lines.
                        if (currentLine >= arrayLine.Count)
                        {
                                return false;
                        }
                        return arrayLine[currentLine].objMessage.IsDraw();
                }


                /// <summary>
                /// 文字の表示を最終地点まで全て終わらせる
                /// </summary>
                public void SkipScroll()
                {
                        if (currentLine >= arrayLine.Count)
                        {
                                return;
                        }
                        // Finishes the message scroll of every line up to and including the
                        // current one; names were already finished in Draw.
                        for (int i = 0; i <= currentLine; i++)
                        {
                                arrayLine[i].objMessage.SkipScroll();
                        }
                }

                /// <summary>
                /// 文字列のリセット
                /// </summary>
                public void Reset()
                {
                        // Forwards to both objects of every line; unlike Clear, it leaves
                        // currentLine and the feed counts unchanged.
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.Reset();
                                entry.objName.Reset();
                        }
                }


                /// <summary>
                /// 改行サイズを設定する
                /// </summary>
                public void SetFeed(int x, int y)
                {
                        // Both values apply to new lines only; sizeLineFeed also enters each new
                        // line's spacing as sizeFont plus sizeLineFeed per feed.
                        sizeCharFeed = x;
                        sizeLineFeed = y;
                }

                /// <summary>
                /// ルビの表示があるかを設定する
                /// </summary>
                public void EnableRubi(bool enable)
                {
                        enableRuby = enable;
                }

                /// <summary>
                /// ルビ間隔を設定
                /// </summary>
                public void SetRubyMargin(int y)
                {
                        rubyMargin = y;
                }

                /// <summary>
                /// インデントの有無を設定する
                /// </summary>
                public void EnableIndent(bool enable)
                {
                        enableIndent = enable;
                }

                /// <summary>
                /// 改行する
                /// </summary>
                public void LineFeed()
                {
                        // Ensures the current line exists, then counts one more feed on it; the
                        // position changes only at the next Draw, which calls UpdatePosition.
                        AddLine();
                        arrayLine[currentLine].LineFeed();
                }


                /// <summary>
                /// 終端位置を取得
                /// </summary>
                public Vector2Int GetEndPosition()
                {
                        // Returns zero when no current line exists; otherwise the current line's
                        // message end shifted by sizeDiv and by its vertical offsets.
                        if (currentLine >= arrayLine.Count)
                        {
                                return Vector2Int.zero;
                        }
                        return arrayLine[currentLine].GetEndPosition();
                }

                /// <summary>
                /// フォントを設定する
                /// </summary>
                public void SetFont(string fontKeyName)
                {
                        fontName = fontKeyName;
                }

                public override void UpdateConfig()
                {
                        base.UpdateConfig();
                }

                /// <summary>
                /// 文字色を設定する
                /// </summary>
                public void SetColor(Color32 color)
                {
                        fontColor = color;
                        foreach (LineInfo entry in arrayLine)
                        {
                                // Unlike most setters, this reaches existing lines as well as new
                                // ones, through fontColor.
                                entry.objMessage.SetColor(color);
                                entry.objName.SetColor(color);
                        }
                }

                /// <summary>
                /// 文字の縁取り色を設定する
                /// </summary>
                public void SetOutlineColor(Color32 color)
                {
                        fontOutlineColor = color;
                        foreach (LineInfo entry in arrayLine)
                        {
                                entry.objMessage.SetOutlineColor(color);
                                entry.objName.SetOutlineColor(color);
                        }
                }

                /// <summary>
                /// round sets the stored outline alpha to 255 or 0 while keeping its RGB, then
                /// SetOutlineColor pushes that color to existing lines and keeps it for new ones.
                /// </summary>
                public void SetShadow(bool drop, bool round)
                {
                        if (round)
                        {
                                fontOutlineColor.a = 255;
                        }
                        else
                        {
                                fontOutlineColor.a = 0;
                        }
                        SetOutlineColor(fontOutlineColor);
                }
        }
}
