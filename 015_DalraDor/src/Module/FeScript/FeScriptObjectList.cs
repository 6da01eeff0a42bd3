/*
 * Scrollable list over the attribute rectangles of an image file. Initialize loads every attribute
 * of the FILE image, and AttachKeyBlock picks the subset the list uses and ties each one to a
 * key-block coordinate. The Viewport rectangle, sized from a VIEWPORT image, marks the visible
 * part. When ChangeKeyBlock, ViewSel, ViewPos or ViewStep select an entry outside the viewport,
 * the viewport shifts just enough to contain it and any attached object gets a "move" or "pos"
 * motion the opposite way. The handler "<name>.SCRL_P" then receives the id of the topmost visible
 * entry. SetInitializeParam must run before Initialize, and Initialize before AttachKeyBlock or
 * ClearKeyBlock, because those use the lists Initialize creates.
 */
using System.Collections.Generic;
using static DalraDor.LayoutInfo;
using DalraDor.Script;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
    internal class FeScriptObjectList : FeScriptObject
    {
        public enum Direction
        {
            Horizontal,
            Virtical
        }

        /// <summary>
        /// Key-block coordinate mapped to an attribute id; x and y of -1 stand for the whole block,
        /// as ChangeKeyBlock's fallback search uses them.
        /// </summary>
        private class KeyBlock
        {
            public int keyBlock;
            public int x;
            public int y;

            public KeyBlock(int keyBlock, int x, int y)
            {
                this.keyBlock = keyBlock;
                this.x = x;
                this.y = y;
            }

            /// <summary>
            /// Block numbers must agree; then an instance whose own x and y are both -1 equals any
            /// coordinates in that block, otherwise x and y must match exactly.
            /// </summary>
            public override bool Equals(object obj)
            {
                KeyBlock keyBlock = obj as KeyBlock;
                if (keyBlock != null)
                {
                    if (this.keyBlock != keyBlock.keyBlock)
                        return false;
                    if (x == -1 && y == -1)
                        return true;
                    if (x == keyBlock.x && y == keyBlock.y)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Shifts the block 16 bits and x 8 bits: block 2, x 3, y 4 gives 131072 | 768 | 4 =
            /// 131844.
            /// </summary>
            public override int GetHashCode()
            {
                return keyBlock << 16 | x << 8 | y;
            }
        }

        private List<AttributeInfo> AllAttribute;

        /// <summary>
        /// Maps each key-block coordinate to the attribute id it selects; for equal keys only the
        /// first id is kept.
        /// </summary>
        private Dictionary<KeyBlock, int> attachKeyBlock = new Dictionary<KeyBlock, int>();
        /// <summary>
        /// Attached subset in attach order; every search, scroll and area computation uses only
        /// these.
        /// </summary>
        private List<AttributeInfo> Attribute;
        private FeScriptObject attachObject;

        private Vector2 basePosition;
        private string File = "";

        /// <summary>
        /// Rect.zero until VIEWPORT resolves, and while it stays zero GetDistance returns zero, so
        /// nothing scrolls.
        /// </summary>
        private Rect Viewport = Rect.zero;

        /// <summary>
        /// Divisor of the smooth scroll time in ViewSel, so it must be nonzero whenever a smooth
        /// move is computed.
        /// </summary>
        private int scrollSpeed = 10;

        public Direction direction { get; private set; } = Direction.Virtical;

        public FeScriptObjectList(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.LIST;
        }

        ~FeScriptObjectList()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void Start(float near, string maskname)
        {
        }

        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);

            for (var i = 0; i < head.Count && i < param.Count; i++)
                switch (head[i])
                {
                    case InitializeHead.FILE:
                        File = param[i].paramString;
                        break;
                    case InitializeHead.VIEWPORT:
                        {
                            // The named image's size becomes the viewport size at the origin; a
                            // name that does not resolve leaves the viewport unchanged.
                            var result = objectManager.GetFilenameAndID(param[i].paramString, out var filename, out var id);
                            if (result)
                            {
                                var size = scriptPlayer.GetImageSize(filename, id);
                                Viewport = new Rect(Vector2.zero, size);
                            }
                        }
                        break;
                    case InitializeHead.SCROLLSPEED:
                        scrollSpeed = param[i].paramInt;
                        break;
                    case InitializeHead.DIR:
                        if (param[i].paramInt == 0)
                            direction = Direction.Virtical;
                        else
                            direction = Direction.Horizontal;
                        break;
                }
        }

        /// <summary>
        /// AllAttribute is empty when the FILE image is not found; nothing is attached until
        /// AttachKeyBlock runs.
        /// </summary>
        public override void Initialize()
        {
            var atx = scriptPlayer.GetImage(File);
            if (atx != null)
                AllAttribute = atx.GetAttributeInfoList();
            else
                AllAttribute = new List<AttributeInfo>();
            Attribute = new List<AttributeInfo>();
        }

        public override bool ExecMotion(float deltaTime)
        {
            return false;
        }

        public override bool IsExecMotion()
        {
            return false;
        }

        public override void TerminateMotion()
        {
        }

        public override void Sleep()
        {
            base.Sleep();
        }

        public override void Resume()
        {
            base.Resume();
        }

        public void Attach(FeScriptObject obj)
        {
            if (obj != null)
            {
                attachObject = obj;
                basePosition = (Vector2) attachObject.Status.Position;
            }
        }

        /// <summary>
        /// Does nothing when the entry is already fully inside, is not attached, or no viewport is
        /// set.
        /// </summary>
        public void ViewSel(int id, bool smooth = true)
        {
            var distance = GetDistance(id);
            if (distance != Vector2.zero)
            {
                if (attachObject != null)
                {
                    // Ends the running motion before the current position is read as the start of
                    // the new one.
                    attachObject.TerminateMotion();
                    float dist_x = distance.x;
                    float dist_y = distance.y;

                    string motionParam;
                    if (smooth)
                    {
                        // The cast applies only to the square root, so the rest is integer
                        // arithmetic: distance (0, 40) at speed 10 gives 40 / 2 * 10 / 10 = 20.
                        var time = (int) Mathf.Sqrt(dist_x * dist_x + dist_y * dist_y) / 2 * 10 / scrollSpeed;
                        var baseposition = (Vector2) attachObject.Status.Position;
                        // The object moves against the viewport shift so content slides under a
                        // fixed window: at (0, 100) with distance (0, 40) the target is (0, 60).
                        dist_x = (int) (baseposition.x - distance.x);
                        dist_y = (int) (baseposition.y - distance.y);
                        motionParam = string.Format("move {0} {1} {2}", time, dist_x, dist_y);
                        attachObject.SetMotionParam(motionParam);
                    }
                    else
                    {
                        var baseposition = (Vector2) attachObject.Status.Position;
                        dist_x = (int) (baseposition.x - distance.x);
                        dist_y = (int) (baseposition.y - distance.y);
                        motionParam = string.Format("pos {0} {1}", dist_x, dist_y);
                        attachObject.SetMotionParam(motionParam);
                    }
                }

                Viewport.position += distance;

                CallHandler(FindTopID());
            }
        }

        /// <summary>
        /// The first attached rectangle containing the point wins, with left and top edges
        /// inclusive and right and bottom exclusive; no match does nothing.
        /// </summary>
        public void ViewPos(int x, int y, bool smooth = true)
        {
            foreach (var att in Attribute)
                if (att.x <= x && att.x + att.width > x)
                    if (att.y <= y && att.y + att.height > y)
                    {
                        ViewSel(att.id, smooth);
                        return;
                    }
        }

        /// <summary>
        /// A negative step selects the lowest fully visible id minus one, a positive step the
        /// highest plus one, which assumes consecutive ids; zero does nothing.
        /// </summary>
        public void ViewStep(int step)
        {
            var min = int.MaxValue;
            var max = int.MinValue;
            foreach (var att in Attribute)
                if (IsView(att))
                {
                    if (min > att.id) min = att.id;
                    if (max < att.id) max = att.id;
                }

            if (step < 0)
                ViewSel(min - 1);
            if (step > 0)
                ViewSel(max + 1);
        }

        /// <summary>
        /// True only when the rectangle, last pixel at x + width - 1, lies wholly inside the
        /// viewport, with the viewport's far edge inclusive.
        /// </summary>
        private bool IsView(AttributeInfo att)
        {
            var x1 = Viewport.x;
            var y1 = Viewport.y;
            var x2 = Viewport.x + Viewport.width;
            var y2 = Viewport.y + Viewport.height;
            if (att.x >= x1 && att.x + att.width - 1 <= x2)
                if (att.y >= y1 && att.y + att.height - 1 <= y2)
                    return true;
            return false;
        }

        public Vector2Int GetAllArea()
        {
            var size = Vector2Int.zero;
            foreach (var att in Attribute)
            {
                if (size.x < att.x + att.width)
                    size.x = att.x + att.width;
                if (size.y < att.y + att.height)
                    size.y = att.y + att.height;
            }

            return size;
        }

        /// <summary>
        /// Smallest shift bringing the entry in: with viewport y 0 and height 200, an entry at y
        /// 180 and height 40 ends at 219 and gives 19, and one at y -30 gives -30.
        /// </summary>
        private Vector2 GetDistance(int id)
        {
            if (Viewport == Rect.zero)
                return Vector2.zero;
            var sel = SearchAttribute(id);
            if (sel == null)
                return Vector2.zero;
            var dist = Vector2.zero;
            var x2 = sel.x + sel.width - 1;
            var y2 = sel.y + sel.height - 1;
            if (x2 > Viewport.xMax)
                dist.x = x2 - Viewport.xMax;
            if (y2 > Viewport.yMax)
                dist.y = y2 - Viewport.yMax;

            // These near-edge checks run last, so an entry larger than the viewport gets its left
            // or top edge aligned.
            if (sel.x < Viewport.x)
                dist.x = sel.x - Viewport.x;
            if (sel.y < Viewport.y)
                dist.y = sel.y - Viewport.y;
            return dist;
        }

        private AttributeInfo SearchAttribute(int id)
        {
            foreach (var att in Attribute)
                if (att.id == id)
                    return att;
            return null;
        }

        public Vector2 GetPosition(int id)
        {
            var att = SearchAttribute(id);
            if (att == null)
                return Vector2.zero;
            return new Vector2(att.x, att.y);
        }

        public void ClearKeyBlock()
        {
            attachKeyBlock.Clear();
            Attribute.Clear();
        }

        /// <summary>
        /// An id missing from AllAttribute still leaves its key recorded, and an already attached
        /// attribute is not added twice.
        /// </summary>
        public void AttachKeyBlock(int keyblock, int x, int y, int attid)
        {
            var keyBlock = new KeyBlock(keyblock, x, y);
            if (!attachKeyBlock.ContainsKey(keyBlock))
                attachKeyBlock.Add(keyBlock, attid);
            if (SearchAttribute(attid) == null)
                foreach (var a in AllAttribute)
                    if (a.id == attid)
                    {
                        Attribute.Add(a);
                        return;
                    }
        }

        /// <summary>
        /// Exact coordinates win; otherwise every (-1, -1) key of the same block is passed to
        /// ViewSel in dictionary order.
        /// </summary>
        public override void ChangeKeyBlock(int blockno, int x, int y)
        {
            var keyBlock = new KeyBlock(blockno, x, y);
            if (attachKeyBlock.ContainsKey(keyBlock))
            {
                ViewSel(attachKeyBlock[keyBlock]);
                return;
            }

            foreach (var key in attachKeyBlock)
                if (key.Key.keyBlock == blockno && key.Key.x == -1 && key.Key.y == -1)
                    ViewSel(key.Value);
        }

        private void CallHandler(int id)
        {
            var handler = objectName + ".SCRL_P";
            if (handler != null)
                objectManager.scriptPlayer.CallHandler(handler, this, id);
        }

        /// <summary>
        /// Among attached entries overlapping the viewport, picks the smallest top (left edge when
        /// Horizontal) that is not before the viewport's start; -1 when none qualifies.
        /// </summary>
        private int FindTopID()
        {
            var ret = -1;
            var min = float.MaxValue;
            var rect = new Rect();
            foreach (var key in attachKeyBlock)
            {
                var att = SearchAttribute(key.Value);
                if (att == null)
                    continue;
                rect.x = att.x;
                rect.y = att.y;
                rect.width = att.width;
                rect.height = att.height;
                if (rect.Overlaps(Viewport))
                    if (direction == Direction.Virtical)
                    {
                        if (rect.y >= Viewport.y && rect.y < min)
                        {
                            ret = key.Value;
                            min = rect.y;
                        }
                    }
                    else
                    {
                        if (rect.x >= Viewport.x && rect.x < min)
                        {
                            ret = key.Value;
                            min = rect.x;
                        }
                    }
            }

            return ret;
        }

        /// <summary>
        /// Neither the attached object moves nor the handler is called.
        /// </summary>
        public void Reset()
        {
            Viewport.position = Vector2.zero;
        }
    }
}
