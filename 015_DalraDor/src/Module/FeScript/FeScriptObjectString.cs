/*
 * Shows script text on a NovelLayer. SetText, Load and ManualLineFeed collect text entries in a
 * buffer, and Draw only marks them for display, so the next Update sends every entry not yet
 * passed to the layer. Initialize must run before most setters have any effect, because they act
 * only when the layer exists; it builds the layer, sizes the text area with the screen resolution
 * as fallback, and applies priority and status. Font sizes, margins and the scroll speed are kept
 * in fields so later calls can recompute the layer's area, bounds and speed. Sleep hides the
 * layer, and Resume restores its visibility and catches up with any font change.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DalraDor.Config;
using DalraDor.File;
using DalraDor.Text;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectString : FeScriptObject
	{
		public float Priority;

		public Vector2 Position { get; protected set; } = Vector2.zero;

		public Vector2 Size { get; protected set; } = Vector2.zero;

		/// <summary>
		/// Pending and drawn text entries in order; the entry "$$LineFeed$$" stands for a manual
		/// line break.
		/// </summary>
		private List<string> Text = new List<string>();

		private NovelLayer novelLayer;

		private LayoutFontSize fontSize = new LayoutFontSize();

		/// <summary>
		/// Index of the first buffered entry not yet sent to the layer; Clear and Reset set it back
		/// to 0.
		/// </summary>
		private int nextDrawIndex;

		public int _scrollSpeed;

		private bool autoLineFeed = true;

		private int standardSize = 10;

		private int rubySize = 10;

        private int marginX1;

        private int marginY1;

        private int marginX2;

        private int marginY2;

		private int lineFeedSize;

		/// <summary>
		/// Set by Reset so that _Draw clears the layer once before it resends the buffer from the
		/// start.
		/// </summary>
		private bool needReset;

		/// <summary>
		/// Display state saved by Sleep and restored by Resume.
		/// </summary>
		private bool tmpDislpay;

		private string currentFont;

		/// <summary>
		/// Set by Draw and Reset and consumed by the next Update, which runs _Draw.
		/// </summary>
		private bool reserveDisplay;

		private bool flushText;

		/// <summary>
		/// Size used for the text bounds; Initialize and SetTextArea keep it equal to Size.
		/// </summary>
		private Vector2 AlignSize;

		private Color32 OutlineColor = Color.black;

		/// <summary>
		/// Equals the right margin x2 from SetMargin and is reapplied to the layer after every text
		/// clear.
		/// </summary>
		private int KinsokuMargin;

		public int scrollSpeed
		{
			get
			{
				return _scrollSpeed;
			}
			// Stores the config value and converts it with CalcScrollSpeed before passing it to
			// the layer, so a speed of 0 makes text appear at once.
			set
			{
				_scrollSpeed = value;
				if (novelLayer != null)
				{
					float num = CalcScrollSpeed(_scrollSpeed);
					novelLayer.SetTextSpeed(num);
				}
			}
		}

		public FeScriptObjectString(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = FeScriptObject.ObjectType.STRING;
		}

		public override void Dispose()
		{
			if (novelLayer != null)
			{
				novelLayer.Dispose();
				novelLayer = null;
			}
			base.Dispose();
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				InitializeHead initializeHead = head[i];
				switch (initializeHead)
				{
				case FeScriptObject.InitializeHead.POSISION:
				{
					Vector2 paramVector = param[i].paramVector2;
					// Sets the status position, not the Position property that SetMargin and
					// SetTextArea use for the text area; a later POS2 entry overrides it.
					base.Status.Position = paramVector;
					break;
				}
				case FeScriptObject.InitializeHead.BASE:
					base.Status.Anchor = param[i].paramVector2;
					break;
				case FeScriptObject.InitializeHead.POS2:
				{
					string file;
					int id;
					// POS2 and SIZE2 take their value from a named image that objectManager
					// resolves to a file and id; if the name cannot be resolved, the entry is
					// ignored.
					if (objectManager.GetFilenameAndID(param[i].paramString, out file, out id))
					{
						Vector2 imagePos = scriptPlayer.GetImagePos(file, id);
						base.Status.Position = imagePos;
					}
					break;
				}
				case FeScriptObject.InitializeHead.SIZE:
					Size = param[i].paramVector2;
					break;
				case FeScriptObject.InitializeHead.SIZE2:
				{
					string file;
					int id;
					if (objectManager.GetFilenameAndID(param[i].paramString, out file, out id))
					{
						Size = scriptPlayer.GetImageSize(file, id);
					}
					break;
				}
				case FeScriptObject.InitializeHead.COLOR:
					base.Status.Color = param[i].paramColor;
					break;
				case FeScriptObject.InitializeHead.BLEND:
					// BLEND replaces only the alpha and keeps the current RGB.
					base.Status.Color = new Color32(base.Status.Color.r, base.Status.Color.g, base.Status.Color.b, (byte)param[i].paramInt);
					break;
				case FeScriptObject.InitializeHead.PRI:
					Priority = (float)param[i].paramInt;
					break;
				case FeScriptObject.InitializeHead.DISP:
					base.Status.IsDisplay = param[i].paramBool;
					break;
				case FeScriptObject.InitializeHead.LINEFEED:
					autoLineFeed = param[i].paramBool;
					break;
				}
			}
		}

		public override void Initialize()
		{
			if (scriptPlayer.FontManager == null)
			{
				// The font manager lives on the shared script player and is created on first use
				// here and in every font-related method below.
				scriptPlayer.FontManager = new FontManager();
			}
			novelLayer = new NovelLayer();
			novelLayer.SetFont(scriptPlayer.FontManager.GetCurrentFontKey());
			csObject = novelLayer;
			csObject.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			// A zero width or height means no size was given, so the text area covers the screen
			// resolution.
			if ((double)Size.x == 0.0 || (double)Size.y == 0.0)
			{
				Size = SingletonClass<SystemData>.Instance.ScreenResolution;
			}
			// Resets all margins to 0 and pushes the initial text area to the new layer.
			SetMargin(0, 0, 0, 0);
			AlignSize = Size;
			SetBounds(Size);
			novelLayer.ClearText();
	        novelLayer.SetKinsokuMargin(KinsokuMargin);
			if (isAttachParent)
			{
				novelLayer.enableCorrectPosition = false;
			}
			novelLayer.SetAutoLineFeed(autoLineFeed);
			SetPriority();
			ApplyStatus();
			if (novelLayer.BaseGameObject != null)
			{
				novelLayer.BaseGameObject.name = finalObjectName;
			}
		}

		protected void SetPriority()
		{
			// Converts the plane priority to a depth through PlanePriorityToZ and stores it in the
			// anchor z; ApplyStatus in Initialize sends it to the layer.
			float z = PlanePriorityToZ(Priority);
			Vector3 anchor = base.Status.Anchor;
			anchor.z = z;
			base.Status.Anchor = anchor;
		}

        public void SetPriority(float priority) {
            Vector3 temp = this.Status.Anchor;
            // Unlike the protected overload, this one uses the negated priority directly as z and
            // applies the status at once.
            temp.z = -priority;
            this.Status.Anchor = temp;
            this.ApplyStatus();
        }

		public void SetText(string text)
		{
			// The two-character entry backslash followed by r is dropped and never buffered.
			if (!(text == "\\r"))
			{
				Text.Add(text);
			}
		}

		/// <summary>
		/// Empties the buffer and the layer. The kinsoku margin is set again because the layer's
		/// text was cleared.
		/// </summary>
		public void Clear()
		{
			Text.Clear();
			nextDrawIndex = 0;
			if (novelLayer != null)
			{
				novelLayer.ClearText();
				novelLayer.SetKinsokuMargin(KinsokuMargin);
			}
		}

		public void ResetInpuit()
		{
			if (novelLayer != null)
			{
				novelLayer.ResetBaseTime();
			}
		}

		public void Draw()
		{
			reserveDisplay = true;
		}

		private void _Draw()
		{
			if (novelLayer != null)
			{
				// Sends every entry not yet drawn. After Reset the layer is cleared before the
				// first entry, and that entry is flushed immediately.
				while (nextDrawIndex < Text.Count())
				{
					if (needReset)
					{
						novelLayer.ClearText();
						novelLayer.SetKinsokuMargin(KinsokuMargin);
						novelLayer.Update();
					}
					if (Text[nextDrawIndex] == "$$LineFeed$$")
					{
						novelLayer.LineFeed();
					}
					else
					{
						novelLayer.SetText(Text[nextDrawIndex]);
					}
					bool flag = false;
					// With a scroll speed of 0, or right after a reset, the text is flushed so it
					// shows without animation.
					if ((scrollSpeed == 0) || flag || needReset)
					{
						novelLayer.FlushText();
					}
					nextDrawIndex++;
					needReset = false;
				}
				// SkipScroll sets this flag to show all text sent so far at once.
				if (flushText)
				{
					novelLayer.FlushText();
					flushText = false;
				}
			}
			reserveDisplay = false;
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
			if (reserveDisplay)
			{
				_Draw();
			}
			if (novelLayer != null)
			{
				novelLayer.Update();
			}
		}

		/// <summary>
		/// x1 and y1 shift the area's origin and y2 shrinks its height, while x2 only sets the
		/// kinsoku margin. For Position (100, 50), Size (800, 600) and margins (10, 20, 30, 40),
		/// the layer gets origin (110, -30), size (800, 560) and margin 30.
		/// </summary>
		public void SetMargin(int x1, int y1, int x2, int y2)
		{
			marginX1 = x1;
			marginY1 = y1;
			marginX2 = x2;
            marginY2 = y2;
            KinsokuMargin = x2;
			if (novelLayer != null)
			{
                Vector2 position = Position;
                Vector2 position2 = Size;
                // The y axis is flipped before the margins are added.
                position.y = -position.y;
                position.x += marginX1;
                position.y += marginY1;
                position2.y -= marginY2;
				novelLayer.SetTextArea(position, position2);
				novelLayer.SetKinsokuMargin(KinsokuMargin);
			}
		}

        public void SetTextArea(Rect area) {
            this.Position = area.position;
            this.Size = area.size;
            // A zero width or height falls back to the screen resolution, as in Initialize. The
            // area and bounds reach the layer only once it exists; before that only Position and
            // Size are stored.
            if (this.Size.x == 0f || this.Size.y == 0f) {
                this.Size = SingletonClass<SystemData>.Instance.ScreenResolution;
            }
            if (this.novelLayer != null) {
                Vector2 position = this.Position;
                Vector2 position2 = this.Size;
                position.y = -position.y;
                position.x += (float)this.marginX1;
                position.y += (float)this.marginY1;
                position2.y -= (float)this.marginY2;
                this.novelLayer.SetTextArea(position, position2);
                this.novelLayer.SetKinsokuMargin(KinsokuMargin);
                this.AlignSize = this.Size;
                this.SetBounds(this.AlignSize);
            }
        }

		private void SetBounds(Vector2 size)
		{
			if (novelLayer != null)
			{
				// The box is centered at half the size, so it spans from (0, 0) to the full size;
				// 800 by 600 gives center (400, 300).
				Bounds textBounds = new Bounds(new Vector3(size.x / 2f, size.y / 2f, 0f), new Vector3(size.x, size.y, 1f));
				novelLayer.SetTextBounds(textBounds);
			}
		}

		/// <summary>
		/// Calls the layer without a null check, so it needs Initialize to have run. Changing the
		/// standard size also reloads the scroll speed from config, because the speed conversion
		/// depends on it.
		/// </summary>
		public void SetFontSize(int size)
		{
			novelLayer.SetFontSize(size, rubySize);
			standardSize = size;
			ResetTextScrollSpeed();
			SetBounds(AlignSize);
		}

		/// <summary>
		/// Builds a size set keyed fss, fs, fn, fl and fll with m as the base size; m also becomes
		/// standardSize for the scroll-speed and line-count arithmetic.
		/// </summary>
		public void SetFontSize(int ss, int s, int m, int l, int ll)
		{
			fontSize = new LayoutFontSize(m, rubySize);
			fontSize.SetFontSize("fss", ss);
			fontSize.SetFontSize("fs", s);
			fontSize.SetFontSize("fn", m);
			fontSize.SetFontSize("fl", l);
			fontSize.SetFontSize("fll", ll);
			if (novelLayer != null)
			{
				novelLayer.SetFontSize(fontSize);
			}
			standardSize = m;
			ResetTextScrollSpeed();
			SetBounds(AlignSize);
		}

		public void SetRubySize(int size)
		{
			// The ruby size is always stored, but it reaches the layer only once the layer exists.
			rubySize = size;
			if (novelLayer != null)
			{
				if (fontSize == null)
				{
					fontSize = new LayoutFontSize(standardSize, rubySize);
				}
				else
				{
					fontSize.SetRubySize(rubySize);
				}
				novelLayer.SetFontSize(fontSize);
			}
		}

		public bool IsDraw()
		{
			if (novelLayer == null)
			{
				return false;
			}
			return novelLayer.IsAnimate;
		}

		public void SkipScroll()
		{
			// Sends any pending entries right away instead of waiting for Update, then flushes so
			// the scroll animation ends.
			flushText = true;
			_Draw();
		}

		public void SetPosition(Vector2 pos)
		{
			// The position is ignored, and the status left unchanged, until the layer exists; z is
			// forced to 0.
			if (novelLayer != null)
			{
				Vector3 pos2 = pos;
				pos2.z = 0f;
				novelLayer.SetStatusPosition(pos2);
				base.Status.Position = pos;
			}
		}

		public Vector2 GetPosition()
		{
			return base.Status.Position;
		}

		/// <summary>
		/// Rewinds the buffer so the next Update clears the layer and draws every entry again from
		/// the start.
		/// </summary>
		public void Reset()
		{
			nextDrawIndex = 0;
			if (novelLayer != null)
			{
				ResetTextScrollSpeed();
			}
			needReset = true;
			reserveDisplay = true;
		}

		private float CalcScrollSpeed(int speed)
		{
			if (speed == 0)
			{
				return 0f;
			}
			// Speed 0 means no animation. Otherwise, with standardSize 10 and speed 30, the result
			// is 0.016666668 / 10 * 30 * 0.5 = 0.025; a larger font gives a smaller value.
			return 0.016666668f / (float)standardSize * (float)speed * 0.5f;
		}

		private void ResetTextScrollSpeed()
		{
			scrollSpeed = SingletonClass<ConfigData>.Instance.Text.MessageScrollSpeed;
		}

		public void SetFeed(int x, int y)
		{
			if (novelLayer != null)
			{
				novelLayer.SetLetterSpacing(x);
				novelLayer.SetLineFeedSize(y);
			}
			// Kept for GetLineCount even when there is no layer yet.
			lineFeedSize = y;
		}

		public void EnableRubi(bool enable)
		{
			if (novelLayer != null)
			{
				novelLayer.SetEnableRubi(enable);
			}
		}

		public void SetRubyMargin(int y)
		{
			if (novelLayer != null)
			{
				novelLayer.SetRubiMargin(y);
			}
		}

		public void EnableIndent(bool enable)
		{
			if (novelLayer != null)
			{
				novelLayer.SetAutoIndent(enable);
			}
		}

		public override void Sleep()
		{
			base.Sleep();
			// Records the current font so Resume can tell whether it changed while asleep, then
			// hides the layer and saves its previous visibility.
			if (scriptPlayer.FontManager == null)
			{
				scriptPlayer.FontManager = new FontManager();
			}
			currentFont = scriptPlayer.FontManager.GetCurrentFontKey();
			if (novelLayer != null)
			{
				tmpDislpay = novelLayer.Status.IsDisplay;
				novelLayer.Status.IsDisplay = false;
				novelLayer.UpdateStatus();
			}
		}

		public override void Resume()
		{
			base.Resume();
			if (novelLayer != null)
			{
				if (scriptPlayer.FontManager == null)
				{
					scriptPlayer.FontManager = new FontManager();
				}
				// The font is set again only when the shared current font changed during sleep.
				if (currentFont != scriptPlayer.FontManager.GetCurrentFontKey())
				{
					currentFont = scriptPlayer.FontManager.GetCurrentFontKey();
					novelLayer.SetFont(currentFont);
				}
				novelLayer.Status.IsDisplay = tmpDislpay;
				novelLayer.UpdateStatus();
			}
		}

		public void ManualLineFeed()
		{
			// Buffers a line break only when automatic line feed is off.
			if (!autoLineFeed)
			{
				Text.Add("$$LineFeed$$");
			}
		}

		public Vector2Int GetEndPosition()
		{
			// Returns (0, 0) when there is no layer or no character has been laid out yet.
			Vector2Int result = default(Vector2Int);
			if (novelLayer != null)
			{
				LayoutTextChar lastChar = novelLayer.GetLastChar();
				if (lastChar != null)
				{
					result.x = (int)lastChar.PositionX;
					result.y = (int)lastChar.PositionY;
				}
			}
			return result;
		}

		public void SetFont(string fontKeyName)
		{
			if (scriptPlayer.FontManager == null)
			{
				scriptPlayer.FontManager = new FontManager();
			}
			// Also changes the shared current font on the script player, which other text objects
			// read when they resume or update config.
			scriptPlayer.FontManager.SetCurrentFont(fontKeyName);
			currentFont = fontKeyName;
			if (novelLayer != null)
			{
				novelLayer.SetFont(fontKeyName);
			}
		}

		public override void UpdateConfig()
		{
			base.UpdateConfig();
			if (scriptPlayer.FontManager == null)
			{
				scriptPlayer.FontManager = new FontManager();
			}
			string fontKey = scriptPlayer.FontManager.GetCurrentFontKey();
			novelLayer.SetFont(fontKey);
		}

		public void SetColor(Color32 color)
		{
			if (novelLayer != null)
			{
				novelLayer.SetColor(color);
				novelLayer.FlushText();
			}
		}

		public void SetOutlineColor(Color32 color)
		{
			OutlineColor = color;
			if (novelLayer != null)
			{
				novelLayer.SetOutlineColor(color);
				novelLayer.FlushText();
			}
		}

		public void SetShadow(bool drop, bool round)
		{
			// The drop argument is not read; round makes the outline opaque or transparent while
			// keeping the RGB of the last outline color.
			if (round)
			{
				OutlineColor.a = 255;
			}
			else
			{
				OutlineColor.a = 0;
			}
			if (novelLayer != null)
			{
				novelLayer.SetOutlineColor(OutlineColor);
				novelLayer.FlushText();
			}
		}

		public int GetLineCount()
		{
			int num = 0;
			if (novelLayer != null)
			{
				num = novelLayer.GetTextRows();
			}
			// The count comes from the last character's y position, not from the layer's row
			// count, using integer division. With standardSize 10, lineFeedSize 8 and end y 36:
			// (36 + 8) / 18 + 1 = 3.
			if (num > 0)
			{
				num = (GetEndPosition().y + lineFeedSize) / (standardSize + lineFeedSize) + 1;
			}
			return num;
		}

		public void SetShift(int shift)
		{
			if (novelLayer != null)
			{
				novelLayer.SetTextOffsetPosition(new Vector3(0f, shift, 0f));
			}
		}

		public void AddProf(char ch)
		{
			if (novelLayer != null)
			{
				novelLayer.AddIndentTarget(ch);
			}
		}

		public void DeleteProf(char ch)
		{
			if (novelLayer != null)
			{
				novelLayer.DeleteIndentTarget(ch);
			}
		}

		public void Load(string table)
		{
			// Reads a file from the TABLE category and buffers each line through SetText, so the
			// backslash-r filter applies; nothing is drawn until Draw. A missing file changes
			// nothing.
			string text = SingletonClass<FileManager>.Instance.ReadString("TABLE", table);
			if (text == null)
			{
				return;
			}
			StringReader stringReader = new StringReader(text);
			string text2;
			while ((text2 = stringReader.ReadLine()) != null)
			{
				SetText(text2);
			}
		}
	}
}
