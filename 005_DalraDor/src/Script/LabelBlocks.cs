/*
 * Holds a table of named line ranges over one macro-expanded script, and reads lines through a
 * cursor relative to the current block. Names are dotted lists such as scene.3, stored as joined
 * strings. The last part is often a number that StepLabel and the offset methods add to, so
 * neighbouring blocks are reached by arithmetic on it. labelLimits keeps the highest numeric
 * suffix for two-part names. The table and script text can be saved behind a header chunk and
 * loaded back, and blocks can carry lists of file names for caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Script {
	public class LabelBlocks : ITextData {
		/// <summary>
		/// A range of script lines given by start and count; Files and CacheFlag are not written by
		/// BinaryStore.
		/// </summary>
		public class Block {
			public int StartLine {
				get;
				private set;
			}

			public int LastLine {
				get {
					return StartLine + LineCount - 1;
				}
			}

			public int LineCount {
				get;
				private set;
			}

			/// <summary>
			/// 指定ブロックから見た、実際のスクリプトファイルでの行数を返す
			/// </summary>
			/// <param name="index">指定ブロック先頭から見た行番号</param>
			/// <value>スクリプト文章の行番号、無効な場合は -1</value>
			public int this[int index] {
				// Maps a block-relative line to a script line: start 10 and index 2 give 12;
				// indexes outside 0 to LineCount minus 1 give -1.
				get {
					if (index < 0 || index >= LineCount) {
						return -1;
					}
					return StartLine + index;
				}
			}

			public FlowBlockAttribute Attribute {
				get;
				protected set;
			}

			public bool CacheFlag = false;

			public Block(int startLine, int lineCount, FlowBlockAttribute attribute = null) {
				StartLine = startLine;
				LineCount = lineCount;
				Attribute = attribute;
			}

			public Block(DalraDor.Utility.BinaryBuffer buffer) {
				BinaryLoad (buffer);
			}

			public void BinaryStore (DalraDor.Utility.BinaryBuffer buffer) {
				buffer.Write (StartLine);
				buffer.Write (LineCount);
				// The attribute is not serialized: a 0 placeholder is written, and BinaryLoad
				// reads it back but leaves Attribute null.
				buffer.Write (0); // FlowBlockAttribute
			}

			private void BinaryLoad (DalraDor.Utility.BinaryBuffer buffer) {
				StartLine = buffer.ReadInt();
				LineCount = buffer.ReadInt();
				int attributeNumber = buffer.ReadInt();
				Attribute = null;
			}
			public List<string> Files 
			{
				get;
				protected set;
			}
			public void ClearFile()
			{
				Files = null;
			}
			/// <summary>
			/// The list is created on first use, so Files is null until a name is added, and again
			/// after ClearFile.
			/// </summary>
			public void AddFile(string fileName)
			{
				if (Files == null) 
				{
					Files = new List<string>();
				}
				Files.Add(fileName);
			}		
		}

		protected SortedDictionary<string, Block> flowBlocks;
		/// <summary>
		/// Highest numeric suffix seen for each two-part name, e.g. blocks a.1 and a.4 give a -&gt;
		/// 4.
		/// </summary>
		protected Dictionary<string, int> labelLimits;

		protected Block currentBlock;

		public MacroExpandedText ScriptText {
			get;
			protected set;
		}

		public Block this[string name] {
			get {
				if (!string.IsNullOrEmpty (name)) {
					Block block;
					if (flowBlocks.TryGetValue (name, out block)) {
						return block;
					}
				}
				return null;
			}
		}

		public Block this[string[] name] {
			get {
				return this[JoinName (name)];
			}
		}

		public int CurrentBlockLine {
			get {
				return CurrentLine;
			}
		}

		public Block CurrentBlock {
			get {
				return currentBlock;
			}
		}

		/// <summary>
		/// Script line under the cursor: block start plus the block-relative line; -1 when no block
		/// is selected.
		/// </summary>
		public int CurrentSourceLine {
			get {
				if (currentBlock != null) {
					return currentBlock.StartLine + CurrentBlockLine;
				}
				return -1;
			}
		}

		public IEnumerable<string> EnumerateLabels () {
			return flowBlocks.Keys;
		}

		/// <summary>
		/// A null label reads the current block; an unknown label gives null.
		/// </summary>
		public List<string> GetBlockText (string label = null) {
			var block = (label == null) ? CurrentBlock : this[label];
			if (block == null) {
				return null;
			}
			var start = block.StartLine;
			var length = block.LineCount;
			var contents = ScriptText.GetLines (start, length);
			return contents;
		}

		/// <summary>
		/// Resets to an empty table with no script text and no current block.
		/// </summary>
		private void Clear () {
			ScriptText = null;
			flowBlocks = new SortedDictionary<string, Block> ();
			labelLimits = new Dictionary<string, int> ();

			CurrentBlockName = "";
			CurrentLine = 0;
			currentBlock = null;
			CurrentLabel = null;
		}

		public string CurrentBlockName {
			get;
			protected set;
		} = "";

		/// <summary>
		/// A failed load leaves an empty table with no script text, through Clear.
		/// </summary>
		public LabelBlocks (byte[] data) {
			if (!Load (data)) {
				Clear ();
			}
		}

		public LabelBlocks (MacroExpandedText scriptText) {
			ScriptText = scriptText;
			flowBlocks = new SortedDictionary<string, Block> ();
			labelLimits = new Dictionary<string, int> ();
		}

		/// <summary>
		/// A duplicate name returns false and keeps the first block. For a two-part name with a
		/// numeric second part, the limit only rises: adding a.3 then a.1 leaves 3.
		/// </summary>
		public bool SetBlock (IList<string> name, int startLine, int lineCount, FlowBlockAttribute attribute = null) {
			var key = JoinName (name);
			if (flowBlocks.ContainsKey (key)) {
				return false;
			}
			flowBlocks[key] = new Block (startLine, lineCount, attribute);
			if (name.Count == 2) {
				// ラベル数値
				if (int.TryParse (name[1], out int value)) {
					int currentValue;
					if (!labelLimits.TryGetValue (name[0], out currentValue)) {
						currentValue = 0;
					}
					if (value >= currentValue) {
						labelLimits[name[0]] = value;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 現在スクリプト名を指定 / $labelの指定
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool SetCurrentBlock (string name) {
			CurrentBlockName = name;
			if (flowBlocks.TryGetValue (name, out currentBlock)) {
				CurrentLine = 0;
				return true;
			} else {
				currentBlock = null;
				return false;
			}
		}
		public bool SetCurrentBlock (IList<string> name) {
			return SetCurrentBlock (JoinName (name));
		}

		/// <summary>
		/// When no limit is recorded, falls back to the keys, taking the one that sorts last among
		/// those starting with the label plus '.' and parsing the rest; a rest such as "b.2" fails
		/// to parse and returns false.
		/// </summary>
		public bool TryGetLastLabel (string label, out int value) {
			const char separator = '.';
			if (labelLimits.TryGetValue (label, out int value2)) {
				value = value2;
				return true;
			} else {
				var prefixSeparator = label + separator;
				var key = flowBlocks.Keys;
				string key2 = key.LastOrDefault (x => x.StartsWith(prefixSeparator));
				if (key2 != null) {
					string part = key2.Substring(prefixSeparator.Length, key2.Length - prefixSeparator.Length);
					return int.TryParse (part, out value);
				}
			}
			value = 0;
			return false;
		}

		/// <summary>
		/// 現在ラベル指定用
		/// </summary>
		/// <value></value>
		public List<string> CurrentLabel {
			get;
			protected set;
		}

		/// <summary>
		/// 完全なラベル名
		/// </summary>
		/// <value></value>
		public string CurrentLabelName {
			get {
				return JoinName (CurrentLabel);
			}
		}

		/// <summary>
		/// 現在ラベルを指定 / $selectの指定
		/// </summary>
		/// <param name="label"></param>
		/// <returns></returns>
		public bool SetLabel (string label) {
			var labels = SplitName (label);
			return SetLabel (labels);
		}
		/// <summary>
		/// 現在ラベルを指定 / $selectの指定
		/// </summary>
		/// <param name="label"></param>
		/// <returns></returns>
		public bool SetLabel (IList<string> label) {
			if (SetCurrentBlock (label)) {
				// 再度 label を参照でなくバリュー変換してみる
				CurrentLabel = new List<string>(label);
				return true;
			} else {
				CurrentLabel = null;
				return false;
			}
		}

		/// <summary>
		/// Adds stepCount to CurrentLabel's last part in place, only when that part is a
		/// non-negative number, and selects that block: scene.2 steps to scene.3. If that block is
		/// missing, CurrentLabel and the current block become null.
		/// </summary>
		public bool StepLabel (int stepCount = 1) {
			if (CurrentLabel != null) {
				var currentIndex = GetLastNameValue (CurrentLabel);
				if (currentIndex >= 0) {
					SetLastNameValue (CurrentLabel, currentIndex + stepCount);
					return SetLabel (CurrentLabel);
				}
			}
			return false;
		}

		public class CurrentStock {
			public string Label {
				get;
				protected set;
			}
			public int Line {
				get;
				protected set;
			}

			public CurrentStock(string label, int line) {
				Label = label;
				Line = line;
			}
		}

		public CurrentStock ExportCurrent () {
			return new CurrentStock (CurrentBlockName, CurrentBlockLine);
		}

		/// <summary>
		/// SetLabel resets the cursor to 0, so the saved line is restored after it.
		/// </summary>
		public bool ImportCurrent (CurrentStock stock) {
			if (!SetLabel (SplitName(stock.Label))) {
				return false;
			}
			CurrentLine = stock.Line;
			return true;
		}
		
		/// <summary>
		/// 現在ロードしている（これからロードする）ファイル名を登録する
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <param name="offsetIndex">登録するブロック（現在, -1: 前回, +1: 次回）</param>
		/// <returns></returns>
		public bool AddCacheFileName(string fileName, int offsetIndex = 0)
		{
			var block = GetOffsetBlock(offsetIndex);

			block?.AddFile(fileName);
			
			return block != null;
		}

		/// <summary>
		/// 現在ロードしている（これからロードする）ファイル名を登録する
		/// </summary>
		/// <param name="files">ファイル名配列</param>
		/// <param name="offsetIndex">登録するブロック（現在, -1: 前回, +1: 次回）</param>
		/// <returns></returns>
		public bool AddCacheFileName(IReadOnlyList<string> files, int offsetIndex = 0)
		{
			var block = GetOffsetBlock(offsetIndex);
			if (block == null) {
				return false;
			}
			if (files != null) {
				foreach (var fileName in files) {
					block.AddFile(fileName);
				}
			}
			
			return true;
		}

		/// <summary>
		/// 現在登録されている（これからロードする）ファイル名をクリアする
		/// </summary>
		/// <param name="offsetIndex">登録するブロック（現在, -1: 前回, +1: 次回）</param>
		/// <returns></returns>
		public bool ClearCacheFileName(int offsetIndex = 0)
		{
			var block = GetOffsetBlock(offsetIndex);
			block?.ClearFile();
			return block != null;
		}

		public List<string> GetCacheFileName(int offsetIndex = 0)
		{
			var block = GetOffsetBlock(offsetIndex);
			return block?.Files;
		}

		/// <summary>
		/// Offset 0 is the current block; other offsets add to the current label's last number, so
		/// with current scene.5 an offset of -1 finds scene.4. Returns null if that block or the
		/// current label is missing.
		/// </summary>
		public Block GetOffsetBlock (int offsetIndex) {
			if (offsetIndex == 0) {
				return CurrentBlock;
			}
			var label = GetLabel (offsetIndex);
			if (label == null) {
				return null;
			}
			return this [JoinName (label)];
		}

		public List<string> GetLabel (int offsetIndex)
		{
			// An empty list joins to an empty name, which the indexer maps to null.
			if (CurrentLabel == null) return new List<string> ();

			// A copy, so CurrentLabel is left unchanged.
			List<string> label = new List<string> (CurrentLabel);
			if (label != null) {
				var labelValue = GetLastNameValue (label);
				SetLastNameValue (label, labelValue + offsetIndex);
			}
			return label;
		}

		public int TextCount {
			get {
				var block = CurrentBlock;
				if (block == null) {
					return 0;
				}
				return block.LineCount;
			}
		}

		public int CurrentLine {
			get;
			protected set;
		}

		/// <summary>
		/// True when no block is selected or the cursor has reached LineCount.
		/// </summary>
		public bool IsEnd {
			get {
				var block = CurrentBlock;
				if (block != null && CurrentLine < block.LineCount) {
					return false;
				}
				return true;
			}
		}

		public string GetLine () {
			return GetLine (CurrentBlockLine);
		}

		public string GetLine (int lineNumber) {
			var block = CurrentBlock;
			var index = (block == null) ? -1 : block[lineNumber];
			return (index < 0) ? null : ScriptText.GetLine (index);
		}

		public bool GetLine (out string text) {
			text = GetLine ();
			return text != null;
		}

		public List<string> GetLines (int lineNumber, int lineCount) {
			var block = CurrentBlock;
			if (block != null) {
				var copyCount = Math.Min (lineCount, block.LineCount - lineNumber);
				if (copyCount > 0) {
					return ScriptText.GetLines (block.StartLine + lineNumber, copyCount);
				}
			}
			return null;
		}

		public bool StepLine (int stepLine = 1) {
			var cursor = CurrentLine + stepLine;
			return Seek (cursor);
		}

		/// <summary>
		/// An out-of-range target parks the cursor at LineCount, so IsEnd turns true and GetLine
		/// returns null; without a block the cursor goes to 0.
		/// </summary>
		public bool Seek (int lineNumber) {
			var block = CurrentBlock;
			if (block != null) {
				if (lineNumber >= 0 && lineNumber < block.LineCount) {
					CurrentLine = lineNumber;
					return true;
				} else {
					CurrentLine = block.LineCount;
					return false;
				}
			} else {
				CurrentLine = 0;
				return false;
			}
		}

		public List<string> SplitName (string name) {
			return new List<string> (name.Split ('.'));
		}

		public string JoinName (IList<string> name) {
			return string.Join (".", name);
		}

		public string JoinName (string labelName, int labelIndex) {
			return string.Format ("{0}.{1}", labelName, labelIndex);
		}

		public void AddNameLast (IList<string> name, int value) {
			name.Add (value.ToString ());
		}

		public void AddNameLast (IList<string> name, string value) {
			name.Add (value);
		}

		public int GetLastNameValue (IList<string> name) {
			int index = name.Count - 1;
			if (index >= 0) {
				int value;
				if (int.TryParse (name[index], out value)) {
					return value;
				}
			}
			return -1;
		}

		public bool SetLastNameValue (IList<string> name, int value) {
			int index = name.Count - 1;
			if (index < 0) {
				return false;
			} else {
				name[index] = value.ToString ();
			}
			return true;
		}

		/// <summary>
		/// A negative index counts from the end, -1 being the last part; an out-of-range or
		/// non-numeric part gives -1.
		/// </summary>
		public int GetNameValue (IList<string> name, int index) {
			if (index < 0) {
				index = name.Count + index;
			}
			int value;
			if (index >= 0 && index < name.Count && int.TryParse (name[index], out value)) {
				return value;
			}
			return -1;
		}

		public bool SetNameValue (IList<string> name, int value, int index = -1) {
			if (index < 0) {
				index = name.Count + index;
			}
			if (index >= 0 && index < name.Count) {
				name[index] = value.ToString ();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds to a numeric part in place: [a, 3] with the defaults becomes [a, 4]; a non-numeric
		/// or missing part returns false and is left unchanged.
		/// </summary>
		public bool AddNameValue (IList<string> name, int addValue = 1, int index = -1) {
			if (index < 0) {
				index = name.Count + index;
			}
			int value;
			if (index >= 0 && index < name.Count && int.TryParse (name[index], out value)) {
				name[index] = (value + addValue).ToString ();
				return true;
			}
			return false;
		}

		public void SetLastName (IList<string> name, string value) {
			int index = name.Count - 1;
			if (index >= 0) {
				name[index] = value;
			}
		}

		public string GetLastName (IList<string> name) {
			int index = name.Count - 1;
			return (index >= 0) ? name[index] : null;
		}

		public void SetName (IList<string> name, string value, int index) {
			if (index < 0) {
				index = name.Count + index;
			}
			if (index >= 0 && index < name.Count) {
				name[index] = value;
			}
		}

		public string GetName (IList<string> name, int index) {
			if (index < 0) {
				index = name.Count + index;
			}
			if (index >= 0 && index < name.Count) {
				return name[index];
			}
			return null;
		}

		/// <summary>
		/// Header chunk written before the encoded payload and checked on load to reject other
		/// data.
		/// </summary>
		private const string fileHeaderChunk = "CSTX";

		public bool Save (string path) {
			var buffer = new DalraDor.Utility.BinaryBuffer ();
			if (BinaryPack (buffer)) {
				if (buffer.Save (path)) {
					return true;
				}
			}
			return false;
		}

		public byte[] Save () {
			var buffer = new DalraDor.Utility.BinaryBuffer ();
			if (BinaryPack (buffer)) {
				return buffer.Save ();
			}
			return null;
		}

		public bool Load (string path) {
			var buffer = new DalraDor.Utility.BinaryBuffer ();
			if (!buffer.Load (path)) {
				return false;
			}
			return Load (buffer);
		}

		public bool Load (byte[] data) {
			var buffer = new DalraDor.Utility.BinaryBuffer (data);
			return Load (buffer);
		}

		private bool Load (DalraDor.Utility.BinaryBuffer buffer) {
			// エラー対策じゃなくて finally で protobuf の処理に入ると無限ループのような現象が起きるからいったん我慢
			try {
				if (!BinaryUnpack (buffer)) {
					return false;
				}
			} catch {
				// 例外で終了
				return false;
			}
			return true;
		}

		/// <summary>
		/// The table is first written to a separate buffer; the header chunk and then that buffer
		/// in encoded form go to the file buffer. BinaryUnpack undoes these steps in the same
		/// order.
		/// </summary>
		protected bool BinaryPack (DalraDor.Utility.BinaryBuffer fileBuffer) {
			var buffer = new DalraDor.Utility.BinaryBuffer();
			if (!BinaryStore(buffer)) {
				return false;
			}
			fileBuffer.WriteChunk(fileHeaderChunk);
			fileBuffer.WriteEncode(buffer);
			return true;
		}

		protected bool BinaryUnpack(DalraDor.Utility.BinaryBuffer fileBuffer) {
			if (!fileBuffer.CheckChunk(fileHeaderChunk)) {
				return false;
			}
			if (!fileBuffer.ReadDecode()) {
				return false;
			}
			return BinaryLoad(fileBuffer);
		}

		/// <summary>
		/// Layout: block count, then each label string followed by its block, then the script text;
		/// the sorted dictionary writes labels in key order. Fails when there is no script text.
		/// </summary>
		protected bool BinaryStore (DalraDor.Utility.BinaryBuffer buffer) {
			if (ScriptText == null) return false;

			int test = flowBlocks.Count;
			buffer.Write (test);
			foreach (var item in flowBlocks) {
				string label = item.Key;
				Block block = item.Value;
				buffer.Write (label);
				block.BinaryStore (buffer);
			}

			if (!ScriptText.BinaryStore (buffer)) {
				return false;
			}

			return true;
		}

		protected bool BinaryLoad (DalraDor.Utility.BinaryBuffer buffer) {
			// Bounds by label are not saved, so they are rebuilt from the loaded keys.
			Clear ();
			int blockCount = buffer.ReadInt();
			for (int i = 0; i < blockCount; i++) {
				string labelName = buffer.ReadString();
				Block block = new Block (buffer);
				// A label repeated in the data overwrites the earlier entry.
				flowBlocks[labelName] = block;
				var name = SplitName (labelName);
				if (name.Count == 2 && int.TryParse (name[1], out int value)) {
					int currentValue;
					if (!labelLimits.TryGetValue (name[0], out currentValue)) {
						currentValue = 0;
					}
					if (value >= currentValue) {
						labelLimits[name[0]] = value;
					}
				}
			}

			// The script text is read after all blocks, matching the order BinaryStore wrote them.
			ScriptText = new MacroExpandedText (buffer);

			return true;
		}
	}
}
