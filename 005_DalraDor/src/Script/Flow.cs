/*
 * Cuts macro-expanded script text into labelled line ranges and records them in a LabelBlocks
 * table. LoadScript binds the text and label manager, then scans it: SkipToLabel finds a label
 * line and InitializeBlock steps past it. Each later line then either starts the next label, ends
 * the block through IsEndBlock, or widens the block's range through IsValidityText. StoreBlock
 * writes each finished range, so the block fields are scan state shared by these calls. Subclasses
 * change the rules by overriding those hooks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Script {
    public class FlowBlockAttribute {

    }

    public class Flow : CompilerBase {
        public MacroExpandedText Text {
            get;
            protected set;
        }

        public LabelManager LabelManager {
            get;
            protected set;
        }

        protected LabelBlocks flowData;

        protected List<string> labelName;
        protected int blockStartLine;
        protected int blockEndLine;
        /// <summary>
        /// Stored with the next block; InitializeBlock resets it to null, so an override sets it
        /// after calling the base.
        /// </summary>
        protected FlowBlockAttribute blockAttribute;

        protected bool isBlockEmpty;

        protected char[] spaces = new char[] { ' ', '\t' };

        public Flow() {
        }

        public virtual LabelBlocks LoadScript (MacroExpandedText sourceText, LabelManager labelManager) {
            Text = sourceText;
            LabelManager = labelManager;
            ClearError();
            flowData = CreateLabelBlocks(Text);
            // The scan shown here always returns true, so the generic error only appears if an
            // override reports failure without adding its own error.
            if (!LoadScript()) {
                if (ErrorCount == 0) {
                    AddError ("未定義のエラーが発生しました");
                }
            }
            return flowData;
        }

        protected virtual LabelBlocks CreateLabelBlocks (MacroExpandedText text) {
            return new LabelBlocks(text);
        }

        protected virtual bool LoadScript () {
            Text.Seek(0);

            var label = SkipToLabel();
            while (label != null) {
                // An empty label list marks a line that closes the current block without naming a
                // new one; lines are then skipped until the next non-empty label.
                if (label.Count == 0) {
                    label = SkipToLabel();
                    continue;
                }
                InitializeBlock(label);
                // Mirrors the text cursor after the label line and is advanced with every
                // StepLine, giving the line numbers recorded as block start and end.
                int currentLine = Text.CurrentLine;
                label = null;
                while (Text.GetLine(out string lineText)) {
                    label = CheckLabel (lineText);
                    if (label != null) {
                        break;
                    }
                    // The end check runs before the validity check, so the line that ends one
                    // block becomes the first candidate line of the next block under the same
                    // label list.
                    if (IsEndBlock(lineText)) {
                        StoreBlock ();
                        InitializeBlock ();
                        currentLine = Text.CurrentLine;
                    }
                    if (IsValidityText(lineText)) {
                        if (isBlockEmpty) {
                            blockStartLine = currentLine;
                            blockEndLine = currentLine;
                            isBlockEmpty = false;
                        } else {
                            blockEndLine = currentLine;
                        }
                    }
                    // 次の行
                    Text.StepLine(1);
                    currentLine++;
                }
                StoreBlock ();
            }
            return true;
        }

        protected virtual List<string> CheckLabel (string text) {
            var labelName = LabelManager.CheckLabel (text);
            if (labelName == null) {
                return null;
            }
            var label = LabelManager.SplitLabel(labelName);
            return label;
        }

        /// <summary>
        /// Leaves the cursor on the label line itself, which InitializeBlock then skips; returns
        /// null at the end of the text.
        /// </summary>
        protected virtual List<string> SkipToLabel () {
            while (Text.GetLine(out string lineText)) {
                var label = CheckLabel (lineText);
                if (label != null) {
                    if (label.Count > 0) {
                        return label;
                    }
                }
                Text.StepLine(1);
            }
            return null;
        }

        public virtual void SetInitialLabel (List<string> label) {
        }

        protected virtual void InitializeBlock (List<string> label = null) {
            if (label != null) {
                labelName = label;
                // ラベル行は飛ばす
                Text.StepLine(1);
            }
            blockStartLine = -1;
            blockEndLine = -1;
            isBlockEmpty = true;
            blockAttribute = null;
        }

        protected virtual void StoreBlock () {
            if (labelName == null) {
                // 名無しブロック
                return;
            }
            if (isBlockEmpty) {
                return;
            }
            // Block length is end minus start plus one, so start 10 and end 12 give 3 lines; the
            // Max keeps the length at least one.
            blockEndLine = Mathf.Max (blockEndLine, blockStartLine);
            // ブロックを登録
            flowData.SetBlock (labelName, blockStartLine, blockEndLine - blockStartLine + 1, blockAttribute);
        }

        protected virtual bool IsEndBlock (string text) {
            return false;
        }

        protected virtual bool IsValidityText (string text) {
            if (string.IsNullOrWhiteSpace(text)) {
                return false;
            }
            return true;
        }

        public virtual bool IsMessageText (string text, MessageText outText = null) {
            return false;
        }

        public bool IsAsciiOnlyString (string str) {
            const int asciiMax = 0x80;
            foreach (var ch in str) {
                if (ch >= asciiMax) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks only the first character that is not a space or tab: "  abc" gives true, a first
        /// non-blank character at 0x80 or above gives false, and an empty or blank string gives
        /// true.
        /// </summary>
        public bool IsAsciiOnlyStringFirst (string str) {
            const int asciiMax = 0x80;
            foreach (var ch in str) {
                if (ch == ' ' || ch == '\t') {
                    continue;
                }
                if (ch >= asciiMax) {
                    return false;
                }
                break;
            }
            return true;
        }

        protected void OutText (MessageText outText, string text, int index = -1) {
            if (outText == null) {
                return;
            }
            if (index < 0) {
                outText.AddText(text);
            } else {
                outText.AddText(index, text);
            }
        }

        /// <summary>
        /// Cuts at the first "//" wherever it appears, so "a // b" becomes "a "; text without it is
        /// left unchanged.
        /// </summary>
        public virtual void CutComment (ref string text) {
            // 行内コメント切り捨て
            int commentPosition = text.IndexOf ("//");
            if (commentPosition < 0) {
                return;
            }
            text = text.Substring (0, commentPosition);
        }
    }
}
