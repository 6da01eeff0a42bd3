/*
 * Builds a panel out of per-id child objects, such as images, text and sprite digits, placed by
 * the layout blocks of the panel's image file, and shows only the ids held in a display set.
 * SetDispID records visibility changes. Update then applies them to the children that are already
 * built and invalidates the attached plane. If a displayed id has no built child yet, Update
 * raises updatePanel instead. Each SetProp_* method creates or reuses a child named after the
 * panel and the id, through the object manager. It positions the child from the id's layout
 * bounding box and ranks it by block order. The save-panel subclass keeps a description per id and
 * opens a SaveData slot. Its DrawPanel turns flags, file dates, messages, numbers and thumbnails
 * into SetProp_* calls, and its Update redraws whenever updatePanel is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
#pragma warning disable CS0168
#pragma warning disable CS0618

    // パネルクラス
    internal class FeScriptObjectPanel : FeScriptObjectDifImage
    {
        // *** パネルの種類
        public enum PanelType
        {
            /// <summary>
            /// NORMAL, IMAGE and NUMBER_O create a child object in this class; IMAGEOBJ, NUMBER_S,
            /// NUMBER_I and IMAGE_SCALE only have their values stored in the PanelProp.
            /// </summary>
            NORMAL = 0,     // ノーマル
            IMAGE,          // 画像
            IMAGEOBJ,       // 画像（スプライト）
            STRING,         // 文字列
            NUMBER_S,       // 数値
            NUMBER_O,       // 数値（スプライト）
            NUMBER_I,       // 数値（画像）
            IMAGE_SCALE,    // 画像（カレントIdが全画像を拡縮したフレーム内に入るサイズ）
        }

        // *** パネルプロパティ構造
        public class PanelProp
        {
            /// <summary>
            /// Set by whichever SetProp_* call last succeeded for this id.
            /// </summary>
            public PanelType type;          // パネルの種類

            /// <summary>
            /// SetProp_Number_O passes objname and objdim to GetObject to find the image object
            /// that it clones into the child.
            /// </summary>
            public string objname;              // スプライト名
            public int objdim;                  // スプライト次元番号

            /// <summary>
            /// Either the child created by SetProp_Normal, SetProp_Image or SetProp_Number_O, or an
            /// object passed in by SetProp_ImageScale or SetProp_Number_I; Update, Sleep and Resume
            /// switch its display.
            /// </summary>
            public FeScriptObjectCImage image;    // 画像
            /// <summary>
            /// When true, cg is disposed when SetProp_Image replaces it and when the panel is
            /// disposed.
            /// </summary>
            public bool autodel;                // 画像を自動破棄するか？

            public string str;                  // 文字列

            public int strsize;                 // 文字サイズ
            public Color32 strcolor;               // 色
            public Color32 shadow;                 // 影の色
            /// <summary>
            /// SetProp_String cuts the text to this many characters after escapes are removed.
            /// </summary>
            public int strmax;                  // 最大文字列長

            public int number;                  // 数値
            /// <summary>
            /// In SetProp_Number_O this selects one digit: number 1234 with numplace 10 gives 1234
            /// % 100 = 34, then 34 / 10 = 3, the tens digit; numplace 0 uses the whole number as
            /// the image id.
            /// </summary>
            public int numplace;                // 表示桁数
            public bool num_direct;             // 直接指定（スプライトのみ）
            public int line;                    // 行数
            public int line_h;                  // 行間
            /// <summary>
            /// SetProp_String stores "" when it receives null.
            /// </summary>
            public string face;                 // 表情差分用画像名（空文字で差分なし)

            public int dx;
            public int dy;
            public Rect clip;               // クリップ範囲

            /// <summary>
            /// Filled from the layout block rectangle of the id, except in SetProp_Normal, which
            /// reads the created child's own bounding box.
            /// </summary>
            public Rect boundingbox;        // ポジションがゼロの時のバウンディングボックス
            public FeScriptObjectString objstr;   // 作成した文字列オブジェクト
            public CsGraphic cg;                // 参照用画像データ（autodelがtrueで破棄される）

            /// <summary>
            /// Applied when the string child is created, or at once by SetFont if the child already
            /// exists.
            /// </summary>
            public string font;

            /// <summary>
            /// Raised by SetDispID when this id's visibility flips, and cleared by Update once the
            /// new visibility has been applied.
            /// </summary>
            public bool update;         // 表示を更新するか?
            /// <summary>
            /// Latches true on the first SetProp_* call made while the id is displayed; until then
            /// every SetProp_* call for the id returns false.
            /// </summary>
            public bool build;          // 作成済みか?

            /// <summary>
            /// Resets a prop to an unbuilt NORMAL entry; font and objstr are not touched here.
            /// </summary>
            public void Initialize()
            {
                type = PanelType.NORMAL;

                objname = "";
                objdim = 0;

                image = null;
                autodel = false;

                str = "";
                strsize = 0;
                strcolor = Color.clear;
                strmax = 0;

                number = 0;
                numplace = 0;
                num_direct = false;
                line = 0;
                line_h = 0;

                face = "";

                dx = 0;
                dy = 0;
                clip = Rect.zero;

                boundingbox = Rect.zero;
                cg = null;

                update = false;
                build = false;
            }
        }

        // *** パネルプロパティ辞書
        protected Dictionary<int, PanelProp> mapProp;

        // *** 表示リストＩｄ
        protected HashSet<int> listDisp;

        /// <summary>
        /// Raised by SetDispID and cleared by the next Update, so visibility work runs once per
        /// batch of changes.
        /// </summary>
        private bool changeDispID;
        /// <summary>
        /// Raised when a displayed id still needs building, or when a number changes in the
        /// subclass; the subclass's Update consumes it with a non-forced DrawPanel.
        /// </summary>
        protected bool updatePanel;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FeScriptObjectPanel(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.PANEL;

            mapProp = new Dictionary<int, PanelProp>();

            listDisp = new HashSet<int>();
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public override void Dispose()
        {
            // プロパティ辞書データをクリアする前に破棄

            foreach (PanelProp prop in mapProp.Values)
            {
                // Only graphics flagged autodel are disposed; child objects stay with the object
                // manager, and the map is cleared only after this loop has visited every entry.
                if (prop.autodel && (prop.cg != null))
                {
                    prop.cg.Dispose();
                    prop.cg = null;
                }
            }

            mapProp.Clear();

            base.Dispose();
        }

        /// <summary>
        /// 初期化パラメータを設定する
        /// </summary>
        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void Initialize()
        {
            // The panel draws through its own empty CsGraphic, which also serves as csObject,
            // while its contents live in separate child objects.
            csGraphic = new CsGraphic();
            SetStencilNo();

            csObject = csGraphic;

            isAttachParent = false;

            ChangePlane();
            SetPriority();
            ApplyStatus();

            if (csGraphic != null)
            {
                // Registers the graphic under finalObjectName, the same prefix that
                // MakeChildObjectName gives to the children.
                csGraphic.UpdateKeyName(finalObjectName);
            }
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            bool changeDisp = false;

            // Skipped entirely unless SetDispID changed the display set since the last Update.
            if (changeDispID)
            {
                bool change = false;

                foreach (var loopStatus in mapProp)
                {
                    // An unbuilt id has no child to toggle; if it is now displayed, updatePanel is
                    // raised so the subclass redraws and builds it.
                    if (!loopStatus.Value.build)
                    {
                        // 未作成で表示対象ならパネルを再描画
                        if (listDisp.Contains(loopStatus.Key)) changeDisp = true;
                        continue;
                    }

                    // Only ids whose visibility flipped are touched; image and string children are
                    // both updated when present.
                    if (loopStatus.Value.update)
                    {
                        if (loopStatus.Value.image != null)
                        {
                            bool disp = listDisp.Contains(loopStatus.Key);
                            loopStatus.Value.image.Status.IsDisplay = disp;
                            loopStatus.Value.image.ApplyStatus();

                            change = true;
                        }

                        if (loopStatus.Value.objstr != null)
                        {
                            bool disp = listDisp.Contains(loopStatus.Key);
                            loopStatus.Value.objstr.Status.IsDisplay = disp;
                            loopStatus.Value.objstr.ApplyStatus();

                            change = true;
                        }

                        loopStatus.Value.update = false;
                    }
                }

                // The plane is invalidated only when at least one child's status was reapplied.
                if (change)
                {
                    FeScriptObjectPlane plane = GetAttachPlane() as FeScriptObjectPlane;

                    if (plane != null)
                    {
                        CsPlane cplane = plane.GetPlane() as CsPlane;

                        if (cplane != null) cplane.Invalidate();
                    }
                }

                changeDispID = false;
            }

            if (changeDisp)
            {
                updatePanel = true;
            }
        }

        // *** 表示ｉｄの設定
        public void SetDispID(int id, bool disp)
        {
            // Adding an id that is already shown, or removing one that is not, changes nothing and
            // raises no flags.
            bool changeDisp = false;

            if (disp)
            {
                if (!listDisp.Contains(id))
                {
                    listDisp.Add(id);
                    changeDispID = true;

                    changeDisp = true;
                }
            }
            else
            {
                if (listDisp.Contains(id))
                {
                    listDisp.Remove(id);
                    changeDispID = true;

                    changeDisp = true;
                }
            }

            if (changeDisp)
            {
                // With no prop yet, only the display set and changeDispID change; the id is built
                // later by a SetProp_* call.
                if (!mapProp.ContainsKey(id)) return;

                mapProp[id].update = true;
            }
        }

        /// <summary>
        /// Shows the layout block for id from the panel's own image file, through an image child
        /// whose slot 0 is mapped to id.
        /// </summary>
        public bool SetProp_Normal(int id)
        {
            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            // Build gate shared by every SetProp_* method: the first call needs the id to be
            // displayed, and later calls succeed whether or not it is.
            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }

            prop.type = PanelType.NORMAL;

            string childname = MakeChildObjectName(id);

            FeScriptObjectImage fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;

            // First call creates and sets up the child; later calls only refresh its visibility.
            if (fi == null)
            {
                objectManager.CreateObject(ObjectType.IMAGE, childname, 1);
                fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;
                fi.Initialize();

                prop.image = fi;

                fi.SetIDTable(0, id);
                fi.SetCurrentID(0, false);
                fi.LoadImage(File);
                fi.SetParentObject(this);
                fi.SetPlane(Plane);
                // The child sits at the panel's position, and the bounding box is read after
                // ApplyStatus so that it reflects that placement.
                fi.Status.Position = Status.Position;
                fi.Priority = GetPriority(id);
                fi.SetPriority();
                fi.Status.IsDisplay = listDisp.Contains(id);

                fi.ApplyStatus();

                prop.boundingbox = fi.GetBoundingBox();
            }
            else
            {
                fi.Status.IsDisplay = listDisp.Contains(id);
                fi.ApplyStatus();
            }

            return true;
        }

        /// <summary>
        /// Replaces the id's child image with cg; a null cg returns false before any prop is
        /// created or changed.
        /// </summary>
        public bool SetProp_Image(int id, CsGraphic cg, bool ad)
        {
            if (cg == null) return false;

            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }

            // Disposes the previous graphic if this panel owned it, before autodel is overwritten
            // with the new owner flag.
            if (prop.autodel && (prop.cg != null))
            {
                prop.cg.Dispose();
                prop.cg = null;
            }

            prop.type = PanelType.IMAGE;
            prop.autodel = ad;

            string childname = MakeChildObjectName(id);

            FeScriptObjectImage fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;

            // Creates the child only if it is missing, then fetches it again so both paths meet; a
            // failed lookup returns false.
            if (fi == null) objectManager.CreateObject(ObjectType.IMAGE, childname, 1);

            fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;
            if (fi == null) return false;

            // Initialize runs on every call, including when the child is reused, before the new
            // graphic is attached.
            fi.Initialize();
            cg.referenceId = fi.objectID;

            fi.ReferenceImage(cg);

            prop.image = fi;
            prop.cg = cg;
            // The layout rectangle of block id sets where the thumbnail goes.
            prop.boundingbox = GetChildBoundingBox(id);

            fi.SetParentObject(this);
            fi.SetPlane(Plane);

            // Centres the child in the block: a box at (100, 50) with size 200 x 80 gives (100 +
            // 100 - 1, 50 + 40 - 1) = (199, 89), which is then offset by the panel position.
            Vector3 childPos = prop.boundingbox.position;
            childPos.x += prop.boundingbox.width / 2 - 1;
            childPos.y += prop.boundingbox.height / 2 - 1;

            fi.Status.Position = childPos + Status.Position;

            fi.Priority = GetPriority(id);
            fi.SetPriority();

            fi.Status.IsDisplay = listDisp.Contains(id);

            fi.ApplyStatus();

            return true;
        }

        /// <summary>
        /// パネルプロパティに画像を設定する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="img"></param>
        /// <returns></returns>
        public bool SetProp_ImageScale(int id, FeScriptObjectImage img, bool ad)
        {
            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }

            // Only records the image and its autodel flag; no child is created or positioned here.
            prop.type = PanelType.IMAGE_SCALE;

            prop.image = img;
            prop.autodel = ad;

            return true;
        }

        public bool SetProp_ImageObj(int id, string name, int dim)
        {
            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }

            // Only records the sprite name and dimension; no child is created here.
            prop.type = PanelType.IMAGEOBJ;

            prop.objname = name;
            prop.objdim = dim;

            return true;
        }

        public bool SetProp_String(int id, string str, int size, Color32 color, Color32 shadow, int max, int line, int line_h, string face)
        {
            // Tracks whether the text must be laid out again; it becomes false when the text is
            // unchanged, but a newly created child forces it back to true.
            bool change = true;

            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }

            // Removes bracket and backslash markup before the length limit is applied, so max
            // counts visible characters.
            str = DeleteEscape(str);

            // max 0 cuts any non-empty text to "".
            if (str.Length > max) str = str.Substring(0, max);

            prop.type = PanelType.STRING;

            if (prop.str == str) change = false;

            prop.str = str;
            prop.strcolor = color;
            prop.shadow = shadow;
            prop.strsize = size;
            prop.strmax = max;
            prop.line = line;
            prop.line_h = line_h;

            if (face != null)
            {
                prop.face = face;
            }
            else
            {
                prop.face = "";
            }

            FeScriptObjectPlane objPlane = Plane as FeScriptObjectPlane;

            // Returns false if Plane is not a FeScriptObjectPlane, even though the prop fields
            // above have already been updated.
            if (objPlane == null) return false;

            // The plane's anchor z is negated to form the base priority of the text.
            float planePriority = -objPlane.GetPlane().Status.Anchor.z;

            string childname = MakeChildObjectName(id);

            FeScriptObjectString fs = objectManager.GetObject(childname, 0) as FeScriptObjectString;

            if (fs == null)
            {
                objectManager.CreateObject(ObjectType.STRING, childname, 1);

                fs = objectManager.GetObject(childname, 0) as FeScriptObjectString;
                if (fs == null) return false;

                // Block order is scaled down by 10 and subtracted: anchor z 5 and an original
                // priority of 30 give -5 - 3 = -8.
                fs.Priority = planePriority - GetOrgPriority(id) / 10.0f;

                fs.Initialize();
                fs.SetPriority(fs.Priority);
                fs.SetColor(prop.strcolor);
                fs.SetOutlineColor(prop.shadow);

                prop.objstr = fs;

                if (!string.IsNullOrEmpty(prop.font))
                {
                    prop.objstr.SetFont(prop.font);
                }

                prop.boundingbox = GetChildBoundingBox(id);

                // Text children are parented to the plane rather than the panel, so the panel's
                // own position is added by hand below.
                fs.SetParentObject(Plane);

                fs.EnableRubi(false);
                change = true;
            }

            // The resolution offset x is negated and y is not: offset (20, 10), panel (100, 200)
            // and box min (30, 40) give (110, 250).
            Vector3 pos = SingletonClass<SystemData>.Instance.ResolutionOffset;
            pos.x = -pos.x + csGraphic.Status.Position.x + prop.boundingbox.xMin;
            pos.y = pos.y + csGraphic.Status.Position.y + prop.boundingbox.yMin;
            fs.SetPosition(pos);

            // Font size, text area, line feed and the text itself are reset only when the content
            // changed or the child is new; otherwise only the position is refreshed.
            if (change)
            {
                fs.scrollSpeed = 0;
                fs.SetFontSize(prop.strsize);

                // The text area keeps the block's size but starts at the origin, because the
                // position has already been set separately.
                Rect textArea = prop.boundingbox;
                textArea.position = Vector2.zero;

                fs.SetTextArea(textArea);

                fs.SetMargin(0, 0, 0, 0);
                fs.SetFeed(prop.line, prop.line_h);
                fs.Clear();
                fs.SetText(str);
                fs.Draw();
                fs.SkipScroll();
                fs.SkipScroll();
            }

            // IsDisplay is set without ApplyStatus here, unlike on the image paths.
            fs.Status.IsDisplay = listDisp.Contains(id);

            return true;
        }

        // *** パネルプロパティに数値を設定する
        public bool SetProp_Number_S(int id, int num, int size, Color32 color, int place, bool direct)
        {
            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }

            // Only stores the value and style, with a single line and zero line spacing; no child
            // is created here.
            prop.type = PanelType.NUMBER_S;
            prop.number = num;
            prop.strcolor = color;
            prop.strsize = size;
            prop.numplace = place;
            prop.num_direct = direct;

            prop.line = 1;
            prop.line_h = 0;

            return true;
        }

        public bool SetProp_Number_O(int id, int num, string name, int dim, int place, bool direct)
        {
            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }
            // Shows one digit of num as a frame of a cloned sprite image.
            prop.type = PanelType.NUMBER_O;
            prop.number = num;
            prop.objname = name;
            prop.objdim = dim;
            prop.numplace = place;
            prop.num_direct = direct;
            prop.line = 1;
            prop.line_h = 0;

            string childname = MakeChildObjectName(id);

            FeScriptObjectImage fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;

            if (fi == null)
            {
                objectManager.CreateObject(ObjectType.IMAGE, childname, 1);
                fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;
                if (fi == null) return false;
                prop.image = fi;

                prop.boundingbox = GetChildBoundingBox(id);

                // The child is cloned from the image object named name with dimension dim, only
                // when the child is first created.
                FeScriptObjectImage f = objectManager.GetObject(name, dim) as FeScriptObjectImage;
                fi.Clone(f);

                fi.SetParentObject(this);
                fi.SetPlane(Plane);
            }

            int i = prop.number;
            if (prop.numplace != 0)
            {
                i = i % (prop.numplace * 10);
                i = i / prop.numplace;
            }
            // The digit chosen above becomes the child's current image id.
            fi.SetCurrentID(i, false);

            // Placed at the block's corner offset by the panel position, not centred as in
            // SetProp_Image.
            Vector3 pos = prop.boundingbox.position;
            fi.Status.Position = pos + Status.Position;

            fi.Priority = GetPriority(id);
            fi.SetPriority();

            fi.Status.IsDisplay = listDisp.Contains(id);

            fi.ApplyStatus();

            return true;
        }

        public bool SetProp_Number_I(int id, int num, FeScriptObjectImage img, int place, bool direct)
        {
            PanelProp prop;

            if ((prop = SearchProp(id, true)) == null) return false;

            if (!prop.build)
            {
                if (!listDisp.Contains(id)) return false;

                prop.build = true;
            }
            // Only records the number and the digit image; no child is created here.
            prop.type = PanelType.NUMBER_I;
            prop.number = num;
            prop.image = img;
            prop.numplace = place;
            prop.num_direct = direct;
            prop.line = 1;
            prop.line_h = 0;

            return true;
        }

        /// <summary>
        /// パネルプロパティの番号のみ変更する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public virtual bool SetPropNumber(int id, int num)
        {
            // Changes only the stored number; no child is redrawn here, and a missing id returns
            // false.
            if (!mapProp.ContainsKey(id)) return false;

            mapProp[id].number = num;

            return true;
        }

        /// <summary>
        /// パネルプロパティの設定
        /// </summary>
        /// <param name="id"></param>
        /// <param name="add"></param>
        /// <returns></returns>
        protected PanelProp SearchProp(int id, bool add)
        {
            // Returns null only when the map is missing, or when the id is absent and add is
            // false.
            if (mapProp == null) return null;

            if (!mapProp.ContainsKey(id))
            {
                if (add)
                {
                    PanelProp prop = new PanelProp();

                    prop.Initialize();

                    mapProp.Add(id, prop);

                    // The new, reset prop is returned through a second lookup that has add set to
                    // false.
                    return (SearchProp(id, false));
                }

                return null;
            }

            return mapProp[id];
        }

        /// <summary>
        /// 子オブジェクトの名前を作成する
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected string MakeChildObjectName(int id)
        {
            // For example, finalObjectName "panel" and id 3 give "panel:3"; ids must be unique per
            // panel, because the manager looks children up by this name.
            return (string.Format("{0}:{1}", finalObjectName, id));
        }

        /// <summary>
        /// プロパティから作成済みパネルのバウンディングボックスを取得（絵のはみ出しを考慮しない）
        /// </summary>
        protected Rect GetPanelBoundingBox()
        {
            // Combines the bounding boxes of every prop that has an image; text children are not
            // included.
            Rect r = Rect.zero;

            foreach (PanelProp prop in mapProp.Values)
            {
                if (prop.image != null)
                {
                    r.Union(prop.image.GetBoundingBox());
                }
            }
            return r;
        }

        protected Rect GetChildBoundingBox(int id)
        {
            // Looks up the rectangle of layout block id in the language-specific version of File.
            return SingletonClass<ImageFileManager>.Instance.GetBoundingBox(scriptPlayer.ConvertLang(File), id);
        }

        protected Vector2Int GetCanvasSize()
        {
            // Width and height come from the canvas info of the panel's image file.
            LayoutInfo.CanvasInfo info = scriptPlayer.GetImage(File).GetCanvasInfo();
            return new Vector2Int(info.Width, info.Height);
        }

        protected float GetPriority(int id)
        {
            return GetPriority(id, Priority);
        }

        protected float GetPriority(int id, float priority)
        {
            // Adds the block's order-based priority to the given base priority.
            return priority + GetOrgPriority(id);
        }

        protected float GetOrgPriority(int id)
        {
            float priority = 0f;
            AtxImage image = scriptPlayer.GetImage(File);
            if (image != null)
            {
                LayoutInfo.BlockInfo block = image.GetBlockInfo(scriptPlayer.ConvertLang(File), id);
                if (block != null)
                {
                    // Reverses block order: with 10 blocks and a block priority of 3 this gives
                    // (10 - 3) * 10 = 70; a missing image or block gives 0.
                    priority = (image.layoutInfo.Block.Count - block.priority) * 10;
                }
            }
            return priority;
        }

        public override void Sleep()
        {
            // Hides every child whatever the display set holds; listDisp is kept, so Resume can
            // bring back the same ids.
            base.Sleep();

            foreach (PanelProp loopProp in mapProp.Values)
            {
                if (loopProp.image != null)
                {
                    loopProp.image.Status.IsDisplay = false;
                    loopProp.image.ApplyStatus();
                }

                if (loopProp.objstr != null)
                {
                    loopProp.objstr.Status.IsDisplay = false;
                    loopProp.objstr.ApplyStatus();
                }
            }

            FeScriptObjectPlane plane = GetAttachPlane() as FeScriptObjectPlane;

            if (plane != null)
            {
                CsPlane cplane = plane.GetPlane() as CsPlane;

                if (cplane != null) cplane.Invalidate();
            }
        }

        public override void Resume()
        {
            // Restores each child to its visibility in listDisp and invalidates the plane so the
            // change is redrawn.
            base.Resume();

            foreach (var loopMap in mapProp)
            {
                if (loopMap.Value.image != null)
                {
                    bool disp = listDisp.Contains(loopMap.Key);

                    loopMap.Value.image.Status.IsDisplay = disp;
                    loopMap.Value.image.ApplyStatus();
                }

                if (loopMap.Value.objstr != null)
                {
                    bool disp = listDisp.Contains(loopMap.Key);

                    loopMap.Value.objstr.Status.IsDisplay = disp;
                    loopMap.Value.objstr.ApplyStatus();
                }
            }

            FeScriptObjectPlane plane = GetAttachPlane() as FeScriptObjectPlane;

            if (plane != null)
            {
                CsPlane cplane = plane.GetPlane() as CsPlane;

                if (cplane != null) cplane.Invalidate();
            }
        }

        // エスケープを削除
        private string DeleteEscape(string str)
        {
            // Null becomes an empty string.
            if (str == null) return ("");

            string text = "";
            bool cmd = false;

            for (int i = 0; i < str.Length; i++)
            {
                if (!cmd)
                {
                    // '[' opens a bracket command; its text up to '/' or ']' is kept, and the part
                    // from '/' to ']' is dropped, so "a[bc/de]f" gives "abcf".
                    if (str[i] == '[')
                    {
                        cmd = true;
                        continue;
                    }

                    // A backslash and the run of ASCII letters and '@' after it are removed; the
                    // index steps back one so the outer loop's i++ lands on the first character
                    // that is kept, so "1\ab 2" gives "1 2".
                    if (str[i] == '\\')
                    {
                        i++;

                        for (; i < str.Length; i++)
                        {
                            if ((str[i] >= 'A') && (str[i] <= 'Z')) continue;
                            if ((str[i] >= 'a') && (str[i] <= 'z')) continue;
                            if (str[i] == '@') continue;

                            i--;

                            break;
                        }

                        continue;
                    }

                    text += str[i];

                    continue;
                }

                // A '[' with no closing ']' keeps every character up to the end of the string.
                for (; i < str.Length; i++)
                {
                    if ((str[i] == '/') || (str[i] == ']')) break;

                    text += str[i];
                }

                // '/' 以降は ']' まで読み飛ばす
                for (; i < str.Length; i++)
                {
                    if (str[i] == ']') break;
                }

                cmd = false;
            }

            return (text);
        }

        /// <summary>
        /// Creates the prop if needed, even for an id that is not displayed, so the font is ready
        /// when the string child is built.
        /// </summary>
        public void SetFont(int id, string font)
        {
            PanelProp prop;
            if ((prop = SearchProp(id, true)) == null) return;

            prop.font = font;

            if (prop.objstr != null)
            {
                prop.objstr.SetFont(font);
            }
        }
    }

    /// <summary>
    /// セーブデータパネルのオブジェクトクラス
    /// </summary>
    internal class FeScriptObjectSavePanel : FeScriptObjectPanel
    {
        /// <summary>
        /// 表示タイプ
        /// </summary>
        public enum SavePanelType
        {
            /// <summary>
            /// Chooses the source of the data shown; SavePanelProp.type separately chooses which
            /// SetProp_* method displays it.
            /// </summary>
            FLAG = 0,   // フラグ
            IMAGE,      // 画像
            STRING,     // 文字列
            DATE_YEAR,  // 年
            DATE_MONTH, // 月
            DATE_DAY,   // 日
            DATE_HOUR,  // 時
            DATE_MINUTE,// 分
            DATE_SECOND,// 秒
            NUMBER,         // 数値
            IMAGE_SCALE,    // 画像（カレントIdが全画像を拡縮したフレーム内に入るサイズ）
        }

        /// <summary>
        /// セーブパネル用プロパティブロック
        /// </summary>
        public class SavePanelProp
        {
            public PanelType type;      // パネル種類

            public SavePanelType stype; // パネル表示タイプ
            public int flag;    // フラグ値
            /// <summary>
            /// Stored from the parsed parameter; DrawPanel passes it as the digit place for sprite
            /// and digit-image numbers.
            /// </summary>
            public int place;   // 表示桁数（[FLAG:,]表示の場合はフラグ変数番号）
            /// <summary>
            /// DrawPanel maps 512 to the saved message and 513 to the scene title; any other value
            /// shows nothing.
            /// </summary>
            public int id;      // [SCENETITLE:png番号] の番号

            public int ssize;   // 文字サイズ
            public Color32 scolor;
            public Color32 shadow;
            /// <summary>
            /// Passed to SetProp_String as the maximum length.
            /// </summary>
            public int slen; // 文字数

            public string obj;  // スプライト名
            public int dim; // スプライト次元
            public FeScriptObjectImage img;   // 画像オブジェクト
            public bool direct;     // 直接参照（スプライトのみ）

            public int line;
            public int line_h;

            public int number;  // 常時固定数値
            public string face;
            /// <summary>
            /// For IMAGE_SCALE, dx and dy are passed to GetThumbnail.
            /// </summary>
            public int dx;
            public int dy;

            public Rect clip;

            public void Initialize()
            {
                type = PanelType.NORMAL;
                stype = SavePanelType.FLAG;

                flag = 0;
                place = 0;
                id = 0;
                ssize = 0;
                scolor = Color.clear;
                shadow = Color.clear;
                slen = 0;
                obj = "";
                dim = 0;
                img = null;
                direct = false;
                line = 0;
                line_h = 0;
                number = 0;
                face = "";
                dx = 0;
                dy = 0;

                clip = Rect.zero;
            }

            /// <summary>
            /// Copies each field value; img is a reference, so the copy and the source point to the
            /// same image object.
            /// </summary>
            public void CopyFrom(SavePanelProp src)
            {
                type = src.type;
                stype = src.stype;

                flag = src.flag;
                place = src.place;
                id = src.id;

                ssize = src.ssize;
                scolor = src.scolor;
                shadow = src.shadow;
                slen = src.slen;

                obj = src.obj;
                dim = src.dim;
                img = src.img;
                direct = src.direct;

                line = src.line;
                line_h = src.line_h;

                number = src.number;
                face = src.face;

                dx = src.dx;
                dy = src.dy;

                clip = src.clip;
            }
        }

        /// <summary>
        /// Id-keyed descriptions that DrawPanel turns into SetProp_* calls on each redraw.
        /// </summary>
        private Dictionary<int, SavePanelProp> mapSaveProp;
        private SaveData saveData;

        /// <summary>
        /// Set by SetSaveData and reset to -1 by ForceUpdate.
        /// </summary>
        private int currentDataNo = -1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FeScriptObjectSavePanel(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.SAVEPANEL;
            mapSaveProp = new Dictionary<int, SavePanelProp>();
        }

        public override void Dispose()
        {
            // Child props are released by the base first, then the open save data is disposed.
            base.Dispose();

            if (saveData != null)
            {
                saveData.Dispose();
                saveData = null;
            }
        }

        /// <summary>
        /// 初期化パラメータを設定する
        /// </summary>
        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);
        }

        public override void Initialize()
        {
            base.Initialize();
        }
        
        public override void Update(float deltaTime)
        {
            // The base Update may raise updatePanel; the redraw that follows is non-forced, so
            // existing thumbnails are kept.
            base.Update(deltaTime);

            if (updatePanel)
            {
                DrawPanel(false);
                updatePanel = false;
            }
        }

        public void SetProp(int id, SavePanelProp prop)
        {
            // Stores a copy, so later changes to the caller's object do not affect the panel; an
            // existing id is replaced.
            SavePanelProp save = new SavePanelProp();

            save.CopyFrom(prop);

            if (mapSaveProp.ContainsKey(id))
            {
                mapSaveProp[id] = save;
            }
            else
            {
                mapSaveProp.Add(id, save);
            }
        }

        public bool SetSaveData(int no, int id, int fstart)
        {
            // Any previously opened slot is disposed before slot no is opened.
            if (saveData != null)
            {
                saveData.Dispose();
                saveData = null;
            }

            saveData = new SaveData();
            saveData.Open(no);
            
            currentDataNo = no;

            // DrawPanel returns true whenever saveData is set, which it is at this point.
            bool isEmptyData = DrawPanel(true);

            // A forced draw has just run, so any redraw request raised earlier is dropped.
            updatePanel = false;

            return isEmptyData;
        }

        public void ForceUpdate()
        {
            currentDataNo = -1;
        }

        public int GetFlag(int no)
        {
            // Returns 0 when no save data is open.
            if (saveData == null) return 0;

            return saveData.GetFlag(no);
        }

        /// <summary>
        /// パネルプロパティからパネルを再描画
        /// </summary>
        public bool DrawPanel(bool force)
        {
            // Without save data nothing is drawn and false is returned; otherwise every stored
            // description is processed and true is returned.
            if (saveData == null) return false;

            // The file time is read once and shared by every date field.
            System.DateTime date = saveData.GetFileTime();

            foreach (var loopProp in mapSaveProp)
            {
                int id = loopProp.Key;

                switch (loopProp.Value.type)
                {
                    // ノーマル
                    case PanelType.NORMAL:
                        SetProp_Normal(id);
                        break;

                    // サムネイル画像
                    case PanelType.IMAGE:
                        // Thumbnail handling runs only when the panel type is IMAGE and the data
                        // type is also IMAGE.
                        if (loopProp.Value.stype != SavePanelType.IMAGE) break;

                        // A non-forced redraw keeps an existing child that already has a graphic,
                        // so the thumbnail is not reloaded every frame.
                        if (!force)
                        {
                            string childname = MakeChildObjectName(id);
                            FeScriptObjectImage fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;
                            if ((fi != null) && (fi.csGraphic != null)) break;
                        }

                        SearchProp(id, false);

                        CsGraphicMeshContainer cgmc = saveData.GetThumbnail(0, 0);
                        // The plain thumbnail is marked as not owned, so the panel will not
                        // dispose it.
                        SetProp_Image(id, cgmc, false);

                        break;

                    // スプライト
                    case PanelType.IMAGEOBJ:
                        break;

                    // それ以外
                    default:

                        string str = "";
                        int num = 0;
                        bool set = false;

                        switch (loopProp.Value.stype)
                        {
                            // フラグの値
                            case SavePanelType.FLAG:
                                // The value comes from the script's global variable numbered by
                                // flag, not from the save data.
                                num = scriptPlayer.GetGlobalVariable(loopProp.Value.flag);
                                str = string.Format("{0}", num);
                                set = true;
                                break;
                                
                            // 文字列
                            case SavePanelType.STRING:

                                // Only ids 512 and 513 produce text; any other id leaves set
                                // false, so nothing is drawn.
                                switch (loopProp.Value.id)
                                {
                                    // メッセージ
                                    case 512:
                                        str = saveData.GetMessage();
                                        set = true;
                                        break;
                                    // シーンタイトル
                                    case 513:
                                        str = saveData.GetSceneTitle();
                                        set = true;
                                        break;
                                }
                                break;

                            // 年
                            case SavePanelType.DATE_YEAR:
                                num = date.Year;
                                // Date parts are written as plain decimals with no padding: month
                                // 5 gives "5".
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // 月
                            case SavePanelType.DATE_MONTH:
                                num = date.Month;
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // 日
                            case SavePanelType.DATE_DAY:
                                num = date.Day;
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // 時
                            case SavePanelType.DATE_HOUR:
                                num = date.Hour;
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // 分
                            case SavePanelType.DATE_MINUTE:
                                num = date.Minute;
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // 秒
                            case SavePanelType.DATE_SECOND:
                                num = date.Second;
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // 数字
                            case SavePanelType.NUMBER:
                                num = loopProp.Value.number;
                                str = string.Format("{0}", num);
                                set = true;
                                break;

                            // サムネイル画像
                            case SavePanelType.IMAGE_SCALE:

                                // The scaled thumbnail is handled entirely here and leaves set
                                // false, so the dispatch below does not run for it.
                                if(!force)
                                {
                                    string childname = MakeChildObjectName(id);
                                    FeScriptObjectImage fi = objectManager.GetObject(childname, 0) as FeScriptObjectImage;
                                    if ((fi != null) && (fi.csGraphic != null)) break;
                                }

                                SearchProp(id, false);

                                CsGraphicMeshContainer cgmcScale = saveData.GetThumbnail(loopProp.Value.dx, loopProp.Value.dy);
                                // This thumbnail is marked as owned, so the panel disposes it when
                                // replaced or disposed.
                                SetProp_Image(id, cgmcScale, true);

                                break;
                        }

                        // STRING and NUMBER_S both show str through SetProp_String; NUMBER_O and
                        // NUMBER_I use num; any other panel type shows nothing.
                        if (set)
                        {
                            switch (loopProp.Value.type)
                            {
                                // 文字列
                                case PanelType.STRING:
                                    SetProp_String(id, str, loopProp.Value.ssize, loopProp.Value.scolor, loopProp.Value.shadow, loopProp.Value.slen, loopProp.Value.line, loopProp.Value.line_h, loopProp.Value.face);
                                    break;

                                // 数値
                                case PanelType.NUMBER_S:
                                    SetProp_String(id, str, loopProp.Value.ssize, loopProp.Value.scolor, loopProp.Value.shadow, loopProp.Value.slen, loopProp.Value.line, loopProp.Value.line_h, loopProp.Value.face);
                                    break;

                                // スプライト
                                case PanelType.NUMBER_O:
                                    SetProp_Number_O(id, num, loopProp.Value.obj, loopProp.Value.dim, loopProp.Value.place, loopProp.Value.direct);
                                    break;

                                // 数字画像
                                case PanelType.NUMBER_I:
                                    SetProp_Number_I(id, num, loopProp.Value.img, loopProp.Value.place, loopProp.Value.direct);
                                    break;
                            }
                        }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// パネルプロパティの番号のみ変更する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public override bool SetPropNumber(int id, int num)
        {
            // Requires a save description for id, updates both the description and the base prop,
            // then asks the next Update for a redraw.
            if (!mapSaveProp.ContainsKey(id)) return false;

            mapSaveProp[id].number = num;

            base.SetPropNumber(id, num);

            updatePanel = true;

            return true;
        }

        /// <summary>
        /// Parses a parameter such as "FLAG.12.3" into p = ["FLAG", "12", "3"], giving flag 12 and
        /// place 3; each value goes through CalcExpression and GetInt, so it can be an expression.
        /// </summary>
        public static bool GetPTypeParam(string param, ref SavePanelProp prop)
        {
            // FLAG.no.place         FLAG:
            // DATE_y.place          DATE_Y:  DATE_M:  DATE_D:  DATE_H:  DATE_N:  DATE_S:
            // number                NUMBER:

            string[] p = param.Split(new char[] { '.', ':' });

            int val1 = 0, val2 = 0;

            if ((p.Length < 1)) return false;

            string startpos;

            if (p.Length >= 2)
            {
                // The end position returned through startpos is ignored.
                SingletonClass<global::DalraDor.Value.VariableData>.Instance.CalcExpression(p[1], out startpos);
                SingletonClass<global::DalraDor.Value.VariableData>.Instance.ResultValue.GetInt(out val1);
            }
            if (p.Length >= 3)
            {
                SingletonClass<global::DalraDor.Value.VariableData>.Instance.CalcExpression(p[2], out startpos);
                SingletonClass<global::DalraDor.Value.VariableData>.Instance.ResultValue.GetInt(out val2);
            }

            switch (p[0])
            {
                case "FLAG":
                    prop.stype = SavePanelType.FLAG;
                    prop.flag = val1;
                    prop.place = val2;
                    break;

                case "DATE_Y":
                    prop.stype = SavePanelType.DATE_YEAR;
                    prop.place = val1;
                    break;

                case "DATE_M":
                    prop.stype = SavePanelType.DATE_MONTH;
                    prop.place = val1;
                    break;

                case "DATE_D":
                    prop.stype = SavePanelType.DATE_DAY;
                    prop.place = val1;
                    break;

                case "DATE_H":
                    prop.stype = SavePanelType.DATE_HOUR;
                    prop.place = val1;
                    break;

                case "DATE_N":
                    prop.stype = SavePanelType.DATE_MINUTE;
                    prop.place = val1;
                    break;

                case "DATE_S":
                    prop.stype = SavePanelType.DATE_SECOND;
                    prop.place = val1;
                    break;

                // Any other leading token is evaluated as an expression and becomes a fixed
                // NUMBER; val2 is overwritten with its result.
                default:
                    prop.stype = SavePanelType.NUMBER;
                    SingletonClass<global::DalraDor.Value.VariableData>.Instance.CalcExpression(p[0], out startpos);
                    SingletonClass<global::DalraDor.Value.VariableData>.Instance.ResultValue.GetInt(out val2);
                    prop.number = val2;
                    break;
            }

            // Every path through the switch returns true.
            return true;
        }
        /// <summary>
        /// ボイスファイル名取得
        /// </summary>
        /// <returns></returns>
        public string GetVoice(int index)
        {
            // Returns an empty string when no save data is open.
            string voice = "";
            if (saveData != null)
            {
                voice = saveData.GetVoiceName(index);
            }
            return voice;
        }

        public override void Sleep()
        {
            base.Sleep();
        }
        
        public override void Resume()
        {
            base.Resume();
        }

        public override void ChangeLanguage()
        {
            // A forced redraw reloads thumbnails even when children already exist, and the layout
            // rectangles are looked up again through the language-converted file name.
            DrawPanel(true);
        }
    }
}
