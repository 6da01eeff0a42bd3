using System.Collections.Generic;

namespace DalraDor.Script {
    public class FlowSingle : Flow {
        public FlowSingle() {
        }

        /// <summary>
        /// Treats the whole text as one block named "main" with no label parsing and no errors; it
        /// also takes no label manager.
        /// </summary>
        public override LabelBlocks LoadScript (MacroExpandedText sourceText, LabelManager labelManager) {
            Text = sourceText;
            ClearError();
            flowData = new LabelBlocks (Text);
            Text.Seek(0);

            labelName = new List<string>(){"main"};
            isBlockEmpty = false;
            blockStartLine = 0;
            // An empty text gives an end of -1, and StoreBlock then raises it to 0, so one line is
            // still stored.
            blockEndLine = Text.TextCount - 1;
            blockAttribute = null;

            StoreBlock ();
            flowData.SetLabel(labelName);
            return flowData;
        }
    }
}
