/*
 * Defines the token classes that parse a TextEnumerator on behalf of a TextSeparator, plus a
 * cursor for walking and editing a token list. IsFirstChar decides whether a token type can start
 * at the current source char. SetText then consumes chars from the shared source through
 * BeforeProcess, SetFirstText, repeated SetNextText and AfterProcess. A SetNextText that returns
 * false leaves the source on the rejected char for the next token. SeparateEnumerator walks a
 * LinkedList of tokens and lets callers remove or insert tokens mid-walk without losing their
 * place.
 */
using System.Collections.Generic;
using System.Text;

namespace DalraDor.Text
{
	/// <summary>
	/// The object is its own enumerator. GetEnumerator resets and returns this, so nested foreach
	/// loops over one instance share a single position. Once MoveNext hits the end, IsEnd stays set
	/// until Reset.
	/// </summary>
	public class SeparateEnumerator : System.IDisposable, System.Collections.Generic.IEnumerator<SeparateBase>, System.Collections.IEnumerator, System.Collections.Generic.IEnumerable<SeparateBase>, System.Collections.IEnumerable
	{
		private LinkedListNode<SeparateBase> currentNode;		
		private LinkedList<SeparateBase> Texts = null;
		
		public int Count { get { return Texts.Count; } }
		
		public bool IsEnd { get; private set; } = false;
		public bool IsLast { get { return currentNode != null && currentNode.Next == null; } }
		public LinkedList<SeparateBase> Object { get { return Texts; } }
		
		public SeparateEnumerator(LinkedList<SeparateBase> separates)
		{
			Texts = separates;
		}
		
		public void Clear()
		{
			Texts.Clear();
			Reset();
		}
		
		public SeparateBase Current
		{
			get
			{
				return currentNode?.Value;
			}
		}
		
		object System.Collections.IEnumerator.Current
		{
			get{ return this.Current; }
		}
		
		public bool MoveNext()
		{
			if (IsEnd) return false;
			
			// A null node means the walk has not started, so the first call moves to the list
			// head. An empty list ends at once.
			if(null == currentNode)
			{
				currentNode = Texts.First;
				IsEnd = null == currentNode;
				return !IsEnd;
			}
			
			currentNode = currentNode.Next;
			if (null != currentNode)
			{
				return true;
			}
			
			IsEnd = true;
			return false;
		}
		
		public void Reset()
		{
			currentNode = null;
			IsEnd = false;
		}
		
		void System.IDisposable.Dispose()
		{
		}
		
		public IEnumerator<SeparateBase> GetEnumerator()
		{
			Reset();
			return this;
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			Reset();
			return this;
		}
		
		public void RemoveCurrent()
		{
			if (null == Current) return;
			{
				var remove = currentNode;
				// Stepping back to the previous node makes the next MoveNext land on the node
				// after the removed one. When the head is removed, the node becomes null and
				// MoveNext restarts from the new head.
				currentNode = currentNode.Previous;
				Texts.Remove(remove);
			}
		}

		public void AddAfter(SeparateBase separator)
		{
			// A current node is required. Before the first MoveNext it is null, and
			// LinkedList.AddAfter throws. Inserted tokens are visited by later MoveNext calls.
			Texts.AddAfter(currentNode, separator);
		}

		public void AddAfter(IReadOnlyList<SeparateBase> separatorList)
		{
			// Added back to front after the current node, so the list keeps its order.
			for (int i = separatorList.Count - 1; i >= 0; i--) AddAfter(separatorList[i]);
		}
	}

	public class CommandPlayerBase 
	{
            
	}
	
	public class SeparateBase
	{
		/// <summary>
		/// Index is the source char index where the problem was found.
		/// </summary>
		public struct ErrorBlock
		{
			public int Index;
			public ErrorType Type;
			public string Message;

			public ErrorBlock(int index, ErrorType type, string msg)
			{
				Index = index;
				Type = type;
				Message = msg;
			}
		}
		public enum ErrorType
		{
			Error, Warning, Unknown
		}
		public SeparateType Type { get; protected set; } = SeparateType.Unknown;
		public TextEnumerator Text { get; protected set; }// 追加した文字
		public int TextLength { get { return this.GetTextLength(); } }
		public bool IsEnable { get; protected set; } = true;
		public int StartIndex { get; protected set; }
		public int EndIndex { get; protected set; }
		public bool IsOK { get; protected set; } = false;
		/// <summary>
		/// The list stays null until the first warning or error is recorded.
		/// </summary>
		public List<ErrorBlock> Errors = null;
		
		public int WarningCount { get; private set; } = 0;
		public int ErrorCount { get; private set; } = 0;

		protected bool IsEnd = false;
		protected TextSeparator Parent;
		protected TextEnumerator SrcText;

		/// <summary>コピー生成</summary>
		public virtual SeparateBase CreateNewObject()
		{
			return new SeparateBase();
		}
		
		/// <summary>文字列が含まれるか</summary>
		public virtual bool IsFirstChar(string str)
		{
			return false;
		}

		/// <summary>文字列が含まれるか</summary>
		public virtual bool IsFirstChar(TextEnumerator text)
		{
			// By default only the current char is tested. SeparateCommentSlash overrides this to
			// look one char ahead.
			return this.IsFirstChar(text.Current);
		}

		/// <summary>末尾に追加</summary>
		public void Add(TextEnumerator text)
		{
			foreach (string str in text)
			{
				this.Text.Add(str);
			}
			// The argument is reset afterwards so it can be walked again from the start.
			text.Reset();
		}

		protected virtual void SetFirstText(string str)
		{
		}
		
		protected virtual bool SetNextText(string str)
		{
			return false;
		}
		
		/// <summary>
		/// The first char always goes to SetFirstText. Each later char is offered to SetNextText
		/// until it refuses, IsEnd is set, or the source runs out.
		/// </summary>
		public virtual bool SetText(TextSeparator parent, TextEnumerator srcText)
		{
			this.Parent = parent;
			this.SrcText = srcText;
			this.StartIndex = srcText.CurrentIndex;
			this.EndIndex = -1;
			this.IsEnd = false;
			
			this.BeforeProcess();
			
			this.SetFirstText(srcText.Current);
			while (srcText.MoveNext())
			{
				if(this.IsEnd) break;
				if(false == this.SetNextText(srcText.Current)) break;
			}
			
			this.AfterProcess();
			
			// Among the classes here, only SeparateEscape sets IsEnd, through CloseEscape. The
			// other token types return false.
			return this.IsEnd;
		}
		
		protected virtual void BeforeProcess(){}
		protected virtual void AfterProcess(){}
		
		protected bool IsEmpty(TextEnumerator text)
		{
			if(null != text)
			{
				if(0 < text.Count)
				{
					return false;
				}
			}
			return true;
		}
        
		protected bool IsSpace(string str)
		{
			return str == " " || str == "\t";
		}

		protected bool IsLetter(string str)
		{
			// Only single-char strings can qualify, so multi-char units are never letters or
			// digits here.
			if (str.Length == 1)
			{
				if (str[0].IsAsciiLetter())
				{
					return true;
				}
			}
			return false;
		}

		protected bool IsDigit(string str)
		{
			if (str.Length == 1)
			{
				if (str[0].IsAsciiDigit())
				{
					return true;
				}
			}
			return false;
		}

		protected bool IsLetterOrDigit(string str)
		{
			if (str.Length == 1)
			{
				if (str[0].IsAsciiLetterOrDigit())
				{
					return true;
				}
			}
			return false;
		}

		protected void SetWarning(string msg, int index = -1)
		{
			++WarningCount;
			SetError(ErrorType.Warning, msg, index);
		}
		
		protected void SetError(string msg, int index = -1)
		{
			++ErrorCount;
			SetError(ErrorType.Error, msg, index);
		}
		
		private void SetError(ErrorType type, string msg, int index)
		{
			// Without an explicit index, the error is placed at the source cursor. This needs
			// SetText to have run so that SrcText is set.
			if (index < 0)
			{
				index = SrcText.CurrentIndex;
			}
			if (null == Errors)
			{
				Errors = new List<ErrorBlock>();
			}
			Errors.Add(new ErrorBlock(index, type, msg));
		}
		
		
        public virtual void PlayInit()
        {
            
        }
        
        /// <summary>命令の再生 true=じゅんばんのい, false=さきまわり</summary> 
        public virtual bool Play(CommandPlayerBase player, ref float time)
        {
            return true;
        }
        
		
		public virtual int GetTextLength()
		{
			return 0;
		}
		
		public virtual TextEnumerator ToText()
		{
			return new TextEnumerator();
		}
		
		public override string ToString()
		{
			return "";
		}
	}

	public class SeparateCommentSemicolon : SeparateBase
	{
		public SeparateCommentSemicolon()
		{
			// SetNextText accepts every char, so a ";" comment runs to the end of the source text.
			this.Type = SeparateType.Comment;
			this.Text = new TextEnumerator();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateCommentSemicolon();
		}
		
		public override bool IsFirstChar(string str)
		{
			return (str == ";");
		}

		protected override bool SetNextText(string str)
		{
			this.Text.Add(str);
			return true;
		}

		public override int GetTextLength()
		{
			return 0;
		}

		public override TextEnumerator ToText()
		{
			// Comments have zero length and no text, so they contribute nothing to layout.
			return null;
		}

		public override string ToString()
		{
			return ";" + this.Text.ToString();
		}
	}

	public class SeparateCommentSlash : SeparateBase
	{
		public SeparateCommentSlash()
		{
			this.Type = SeparateType.Comment;
			this.Text = new TextEnumerator();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateCommentSlash();
		}
		
		public override bool IsFirstChar(TextEnumerator text)
		{
			// Both chars are needed, so a lone "/" does not start a comment.
			return (text.Current == "/" && text.Next == "/");
		}

		protected override void BeforeProcess()
		{
			// This skips the second "/" before SetFirstText, so neither slash ends up in Text. The
			// comment then runs to the end of the source.
			this.SrcText.MoveNext();
		}

		protected override bool SetNextText(string str)
		{
			this.Text.Add(str);
			return true;
		}

		public override int GetTextLength()
		{
			return 0;
		}

		public override TextEnumerator ToText()
		{
			return null;
		}

		public override string ToString()
		{
			return "//" + this.Text.ToString();
		}
	}
	
	public class SeparateCommand : SeparateBase
	{		
		public SeparateCommand()
		{
			this.Type = SeparateType.Command;
			this.Text = new TextEnumerator();
		}

		public virtual bool CallCommand()
		{
			return false;
		}
	}

	public class SeparateParam : SeparateBase
	{		
		public SeparateParam()
		{
			this.Type = SeparateType.Param;
			this.Text = new TextEnumerator();
		}
	}
	
	public class TextConverterCS2 : TextConverterBase
	{
		public TextConverterCS2()
		{
		}
		
		public override List<SeparateBase> Convert(SeparateBase separater)
		{
			return null;
		}
	}

	public class SeparateEnglishWord : SeparateBase
	{
		/// <summary>
		/// These punctuation chars, besides ASCII letters and digits, keep a word together. A space
		/// or any other char ends the word and stays in the source.
		/// </summary>
		string ContainsChars = "\"'()!?.,-’“”";

		public SeparateEnglishWord()
		{
			this.Type = SeparateType.EnglishWord;
			this.Text = new TextEnumerator();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateEnglishWord();
		}

		public override bool IsFirstChar(string str)
		{
			return this.IsEnglishWordChar(str);
		}

		protected override void SetFirstText(string str)
		{
			this.Text.Add(str);
		}
		
		protected override bool SetNextText(string str)
		{
			if (IsEnglishWordChar(str))
			{
				this.Text.Add(str);
				return true;
			}
			return false;
		}

		bool IsEnglishWordChar(string str)
		{
			if (1 != str.Length) return false;
			char c = str[0];
			return c.IsAsciiLetterOrDigit() || ContainsChars.Contains(c);
		}

		public override int GetTextLength()
		{
			return this.Text.Count;
		}
		
		public override TextEnumerator ToText()
		{
			return this.Text;
		}

		public override string ToString()
		{
			return this.Text.ToString();
		}
	}

	public class SeparateEscape : SeparateBase
	{
		/// <summary>
		/// Values run from Unknown 0 to CommandOnly 11. The aliases below reuse existing values
		/// rather than adding new ones. CheckEscapeLineFeed relies on AlignLeft, AlignCenter and
		/// AlignRight being consecutive.
		/// </summary>
		public enum ModeType
        {
        	Unknown,
        	Error,
        	LineFeed,
        	
			AlignLeft,
			AlignCenter,
			AlignRight,

        	FontSize_N,
        	FontSize_S,
        	FontSize_SS,
        	FontSize_L,
        	FontSize_LL,
        	
			CommandOnly,

			// Names the CS2 escape table sets; the layout reads the values under the names above.
			NewLine = LineFeed,
			PageLeft = AlignLeft,
			PageCenter = AlignCenter,
			PageRight = AlignRight,
			FontSize = FontSize_N,
			FontSizeSmall = FontSize_S,
			FontSizeSmaller = FontSize_SS,
			FontSizeLarge = FontSize_L,
			FontSizeLarger = FontSize_LL,

        	CustomType = 100,
		}

		public string EscapeText { get { return EscapeString.ToString(); } }
		public StringBuilder EscapeString { get; protected set; }
		public string EscapeChar { get; protected set; } = "\\";
		public string TerminateChar { get; protected set; } = ";";
		public ModeType Mode { get; protected set; } = ModeType.Unknown;
		
		public SeparateEscape()
		{
			this.Type = SeparateType.Escape;
			this.Text = new TextEnumerator();
			EscapeString = new StringBuilder();
		}

		public override SeparateBase CreateNewObject()
		{
			return new SeparateEscape();
		}
		
		public override bool IsFirstChar(string str)
		{
			return (str == EscapeChar);
		}
		
		protected override bool SetNextText(string str)
		{
			if (this.IsEnd)
			{
				return false;
			}
			
			// A terminator counts only after at least one escape char. Example: "\fs;x" collects
			// "fs", consumes ";" and leaves the source on "x".
			if (0 < this.EscapeString.Length)
			{
				if (str == this.TerminateChar)
				{
					this.CloseEscape();
					this.SrcText.MoveNext();
					return false;
				}
			}
			
			if (!this.IsValidEscapeChar(str))
			{
				// The escape ends at the first char that is not an ASCII letter or digit, and that
				// char stays current for the next token.
				this.CloseEscape();
				return false;
			}
			// Escape names are stored lower-cased, so "\N;" is read as "n".
			EscapeString.Append(char.ToLower(str[0]));
			return true;
		}
		
		protected virtual bool IsValidEscapeChar(string str)
		{
			if(1 != str.Length)
			{
				return false;
			}
			return str[0].IsAsciiLetterOrDigit();
		}
		
		protected override void AfterProcess()
		{
			this.IsOK = false;
		}
		
		protected void CloseEscape()
		{
			string text = EscapeString.ToString();
			// The collected name replaces Text as a single entry. If the source ends first,
			// CloseEscape never runs and Text stays empty.
			this.Text = new TextEnumerator();
			this.Text.Add(text);
			this.IsEnd = true;
		}
		
		public override string ToString()
		{
			return this.EscapeChar + this.Text.ToString();
		}
	}
}
