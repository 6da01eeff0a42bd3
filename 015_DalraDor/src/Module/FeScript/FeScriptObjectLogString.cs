/*
 * Shows a window on a scene's text log as COUNT NovelLayer text layers, one per line slot, each
 * placed and sized from consecutive images starting at the POS2 and SIZE2 ids. Initialize takes
 * the log from the parent TaskCs2Scene's player data, builds the layers and fills them through
 * UpdateIndex. currentIndex selects the first log entry shown, and Move, MovePage and SetPos
 * change it and refill. The setters forward font, colour, margin and indent settings to every
 * layer. Sleep hides the layers and records their visibility and font, and Resume restores them.
 * SetInitializeParam must precede Initialize, since COUNT, POS2 and SIZE2 drive layer
 * construction.
 */
using System.Collections.Generic;
using DalraDor.Module.DalraDor2;
using DalraDor.Script;
using DalraDor.Text;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
    using LayoutFontSize = global::DalraDor.Text.LayoutFontSize;

    internal class FeScriptObjectLogString : FeScriptObject
    {
        /// <summary>
        /// Set only when the parent task is a TaskCs2Scene; while null, UpdateIndex returns at
        /// once.
        /// </summary>
        private Cs2LogInfo logInfo;

        private List<NovelLayer> textMessage = new List<NovelLayer>();

        public float Priority;

        private LayoutFontSize fontSize = new LayoutFontSize();
        private int standardSize = 10;
        private int rubySize = 10;

        /// <summary>
        /// Parallel by index to textMessage.
        /// </summary>
        private List<Layout> listLayout = new List<Layout>();

        private int textCount;

        private int marginX1;
        private int marginY1;
        private int marginX2;
        private int marginY2;

        /// <summary>
        /// Log index shown in the last layer; earlier layers show successively higher indices.
        /// </summary>
        private int currentIndex;

        private string filePosition;
        private int idPosition;
        private string fileSize;
        private int idSize;

        private Color32 OutlineColor = Color.black;

        /// <summary>
        /// Filled by Sleep in layer order, read and cleared by Resume.
        /// </summary>
        private List<bool> listTmpDisplay;
        /// <summary>
        /// Set by Reset; the next Update refills the layers and clears it.
        /// </summary>
        private bool needReset;
        private string currentFont;

        public FeScriptObjectLogString(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.LOGSTRING;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (textMessage != null)
            {
                foreach (var message in textMessage) message.Dispose();
                textMessage.Clear();
            }
        }

        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);

            for (var i = 0; i < head.Count && i < param.Count; i++)
                switch (head[i])
                {
                    case InitializeHead.BLEND:
                        // In the default unchecked context the byte cast keeps only the low 8
                        // bits, so 300 becomes alpha 44.
                        Status.Color = new Color32(Status.Color.r, Status.Color.g, Status.Color.b, (byte) param[i].paramInt);
                        break;
                    case InitializeHead.BASE:
                        Status.Anchor = param[i].paramVector2;
                        break;
                    case InitializeHead.POS2:
                        {
                            // Names the first image of a consecutive run; a name that does not
                            // resolve keeps the earlier file and id.
                            var result = objectManager.GetFilenameAndID(param[i].paramString, out var filename, out var id);
                            if (result)
                            {
                                filePosition = filename;
                                idPosition = id;
                            }
                        }
                        break;
                    case InitializeHead.SIZE2:
                        {
                            var result = objectManager.GetFilenameAndID(param[i].paramString, out var filename, out var id);
                            if (result)
                            {
                                fileSize = filename;
                                idSize = id;
                            }
                        }
                        break;
                    case InitializeHead.COLOR:
                        Status.Color = param[i].paramColor;
                        break;
                    case InitializeHead.PRI:
                        Priority = param[i].paramInt;
                        break;
                    case InitializeHead.DISP:
                        Status.IsDisplay = param[i].paramBool;
                        break;
                    case InitializeHead.COUNT:
                        // Number of layers Initialize builds.
                        textCount = param[i].paramInt;
                        break;
                }
        }

        public override void Initialize()
        {
            base.Initialize();
            if (scriptPlayer.MyScriptTask.ParentScriptTask is TaskCs2Scene task)
            {
                var player = task.GetPlayer();
                logInfo    = player.GetCs2Data().logInfo;
            }

            if (scriptPlayer.FontManager == null)
                scriptPlayer.FontManager = new FontManager();

            // Slot cn uses image idPosition + cn and idSize + cn, so both runs need COUNT
            // consecutive images.
            for (var cn = 0; cn < textCount; cn++)
            {
                var layout = new Layout();
                layout.position = scriptPlayer.GetImagePos(filePosition, idPosition + cn);
                layout.size     = scriptPlayer.GetImageSize(fileSize, idSize + cn);
                listLayout.Add(layout);

                var message = new NovelLayer();
                message.SetFont(scriptPlayer.FontManager.GetCurrentFontKey());
                message.SetTextSpeed(0.0f);
                message.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
                message.ClearText();

                // Layers of an object attached to a parent get no position correction.
                if (isAttachParent)
                    message.enableCorrectPosition = false;

                if (message.BaseGameObject != null)
                    message.BaseGameObject.name = string.Format("{0}:{1}", finalObjectName, cn);

                textMessage.Add(message);
            }

            // SetPriority writes the z into Status.Anchor before ApplyStatus copies it to the
            // layers; SetMargin runs afterwards so each layer's layout position replaces the
            // shared Status.Position.
            SetPriority();
            ApplyStatus();
            SetMargin(0, 0, 0, 0);
            currentIndex = 0;
            UpdateIndex();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Refilling before the layers update lets the new text be processed in the same frame.
            if (needReset)
            {
                UpdateIndex();
                needReset = false;
            }

            if (textMessage != null)
                foreach (var message in textMessage)
                    message.Update();
        }

        public override void ApplyStatus()
        {
            foreach (var message in textMessage)
            {
                message.SetStatusAnchor(Status.Anchor);
                message.SetStatusPosition(Status.Position);
                message.SetStatusColor(Status.Color);
                message.SetStatusDisplay(Status.IsDisplay);
                message.UpdateStatus();
            }
        }

        public void SetDisp(bool disp)
        {
            Status.IsDisplay = disp;
            foreach (var message in textMessage)
            {
                message.SetStatusDisplay(Status.IsDisplay);
                message.UpdateStatus();
            }
        }

        /// <summary>
        /// Fills slots from the last layer upward, starting at Log[currentIndex]: with 5 entries,
        /// COUNT 3 and currentIndex 3, max becomes 1, slot 1 gets Log[3], slot 0 gets Log[4] and
        /// slot 2 is left as it was.
        /// </summary>
        private void UpdateIndex()
        {
            if (logInfo == null) return;
            var totalLog = logInfo.Log.Count;
            var max = textCount - 1;
            if (totalLog - currentIndex < textCount)
                max = totalLog - 1;
            var nlo = 0;
            while (max >= 0)
            {
                // currentIndex can be negative after SetPos: at -2 with COUNT 3, slots 2 and 1 are
                // skipped and slot 0 gets Log[0].
                if (currentIndex + nlo >= 0)
                {
                    var message = textMessage[max];
                    var node = logInfo.Log[currentIndex + nlo];
                    message.ClearText();
                    message.SetText(node.message);
                    message.FlushText();
                    message.FlushText();
                }

                max--;
                nlo++;
            }
        }

        protected void SetPriority()
        {
            var pos = PlanePriorityToZ(Priority);
            Vector3 vec = Status.Anchor;
            vec.z = pos;

            Status.Anchor = vec;
        }

        /// <summary>
        /// Each text area starts at (x1, y1) inside its slot with height reduced by y2, while x2
        /// becomes the kinsoku margin; the layer is then placed at its slot position with z 0.
        /// </summary>
        public void SetMargin(int x1, int y1, int x2, int y2)
        {
            marginX1 = x1;
            marginY1 = y1;
            marginX2 = x2;
            marginY2 = y2;

            for (var i = 0; i < textMessage.Count; i++)
            {
                var pos = Vector2.zero;
                var size = listLayout[i].size;
                pos.x += marginX1;
                pos.y += marginY1;
                size.y -= marginY2;
                textMessage[i].SetTextArea(pos, size);
                textMessage[i].SetKinsokuMargin(marginX2);

                var vec = (Vector3) listLayout[i].position;
                vec.z = 0;
                textMessage[i].SetStatusPosition(vec);
            }
        }

        public void SetFontSize(int size)
        {
            standardSize = size;
            foreach (var message in textMessage) message.SetFontSize(size, rubySize);
        }

        public void SetFontSize(int ss, int s, int m, int l, int ll)
        {
            fontSize = new LayoutFontSize(m);
            fontSize.SetFontSize("fss", ss);
            fontSize.SetFontSize("fs", s);
            fontSize.SetFontSize("fn", m);
            fontSize.SetFontSize("fl", l);
            fontSize.SetFontSize("fll", ll);
            standardSize = m;
            foreach (var message in textMessage)
            {
                message.SetFontSize(m, rubySize);
                message.SetFontSize(fontSize);
            }
        }

        /// <summary>
        /// standardSize is reused so only the ruby size changes.
        /// </summary>
        public void SetRubySize(int size)
        {
            rubySize = size;
            foreach (var message in textMessage) message.SetFontSize(standardSize, rubySize);
        }

        public void SetRubyMargin(int y)
        {
            foreach (var message in textMessage) message.SetRubiMargin(y);
        }

        public void Reset()
        {
            needReset = true;
        }

        public int GetMax()
        {
            return logInfo.Log.Count;
        }

        /// <summary>
        /// Counts from the other end of the log: 10 entries, COUNT 3 and currentIndex 7 give 0,
        /// currentIndex 0 gives 7; below zero is clamped to 0.
        /// </summary>
        public int GetPos()
        {
            var total = logInfo.Log.Count - textCount - currentIndex;
            if (total < 0) total = 0;
            return total;
        }

        /// <summary>
        /// Inverse of GetPos without clamping: with 10 entries and COUNT 3, pos 0 gives
        /// currentIndex 7 and pos 9 gives -2.
        /// </summary>
        public void SetPos(int pos)
        {
            currentIndex = logInfo.Log.Count - textCount - pos;
            UpdateIndex();
        }

        /// <summary>
        /// Positive dir lowers currentIndex, which is clamped to 0..Count - COUNT: from 7 with 10
        /// entries and COUNT 3, Move(-1) gives 8, which is pulled back to 7, so nothing refills.
        /// </summary>
        public void Move(int dir)
        {
            var old = currentIndex;
            currentIndex -= dir;
            if (currentIndex <= 0)
                currentIndex = 0;
            else if (currentIndex + textCount >= logInfo.Log.Count)
                currentIndex = logInfo.Log.Count - textCount;
            if (old != currentIndex) UpdateIndex();
        }

        /// <summary>
        /// Same clamping as Move, in steps of a full page of COUNT entries.
        /// </summary>
        public void MovePage(int dir)
        {
            var old = currentIndex;
            currentIndex -= dir * textCount;
            if (currentIndex <= 0)
                currentIndex = 0;
            else if (currentIndex + textCount >= logInfo.Log.Count)
                currentIndex = logInfo.Log.Count - textCount;

            if (old != currentIndex) UpdateIndex();
        }

        public bool GetBlockInfo(int line, out int block, out int min, out int max, out int pcm)
        {
            block = -1;
            min = -1;
            max = -1;
            pcm = 0;

            line = logInfo.Log.Count - line - 1;
            var node = logInfo.GetNode(line);
            if (node == null)
                return false;

            if (node.pcmlist != null)
                pcm = node.pcmlist.Count;

            return true;
        }

        public void SetFeed(int x, int y)
        {
            foreach (var message in textMessage) message.SetLineFeedSize(y);
        }

        public void SetFont(string fontKeyName)
        {
            foreach (var message in textMessage) message.SetFont(fontKeyName);
        }

        public void EnableIndent(bool enable)
        {
            foreach (var message in textMessage) message.SetAutoIndent(enable);
        }

        public override void UpdateConfig()
        {
            base.UpdateConfig();
            if (scriptPlayer.FontManager == null)
                scriptPlayer.FontManager = new FontManager();
            foreach (var message in textMessage)
                message.SetFont(scriptPlayer.FontManager.GetCurrentFontKey());
        }

        /// <summary>
        /// Records the font key so Resume can tell whether it changed while asleep.
        /// </summary>
        public override void Sleep()
        {
            base.Sleep();
            listTmpDisplay = new List<bool>();
            if (scriptPlayer.FontManager == null)
                scriptPlayer.FontManager = new FontManager();
            currentFont = scriptPlayer.FontManager.GetCurrentFontKey();
            if (textMessage != null)
                foreach (var message in textMessage)
                {
                    listTmpDisplay.Add(message.Status.IsDisplay);
                    message.Status.IsDisplay = false;
                    message.UpdateStatus();
                }
        }

        /// <summary>
        /// Expects a preceding Sleep, whose saved visibilities are restored by layer position.
        /// </summary>
        public override void Resume()
        {
            base.Resume();
            if (scriptPlayer.FontManager == null)
                scriptPlayer.FontManager = new FontManager();
            var needreset = false;
            if (currentFont != scriptPlayer.FontManager.GetCurrentFontKey())
            {
                needreset   = true;
                currentFont = scriptPlayer.FontManager.GetCurrentFontKey();
            }

            if (textMessage != null)
            {
                var count = 0;
                foreach (var message in textMessage)
                {
                    if (needreset)
                        message.SetFont(currentFont);
                    if (listTmpDisplay.Count > count)
                        message.Status.IsDisplay = listTmpDisplay[count];
                    message.UpdateStatus();
                    count++;
                }
            }

            listTmpDisplay = null;
        }

        public void SetColor(Color32 color)
        {
            if (textMessage != null) foreach (var message in textMessage) message.SetColor(color);
        }

        public void SetOutlineColor(Color32 color)
        {
            OutlineColor = color;
            if (textMessage != null) foreach (var message in textMessage) message.SetOutlineColor(color);
        }

        /// <summary>
        /// round sets the outline alpha to 255 and otherwise to 0, then the colour is reapplied to
        /// every layer.
        /// </summary>
        public void SetShadow(bool drop, bool round)
        {
            if (round)
                OutlineColor.a = 255;
            else
                OutlineColor.a = 0;
            SetOutlineColor(OutlineColor);
        }

        /// <summary>
        /// An index past the last layer is ignored; otherwise all slots are refilled after the
        /// colour change.
        /// </summary>
        public void SetColor(int index, Color32 color)
        {
            if (textMessage != null && index < textMessage.Count)
            {
                textMessage[index].SetColor(color);
                UpdateIndex();
            }
        }

        /// <summary>
        /// Position and size of one slot, read from image data during Initialize.
        /// </summary>
        private class Layout
        {
            public Vector2 position;
            public Vector2 size;
        }
    }
}
