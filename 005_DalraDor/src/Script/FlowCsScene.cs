/*
 * Scene-script variant of Flow that numbers blocks and splits one label's body into several blocks
 * at message boundaries. The first block of a label gets the suffix 1 and each split increments
 * that suffix in place, so a label "x" yields blocks x.1, x.2 and so on. For every line,
 * IsEndBlock decides on a split using flags that IsValidityText set on earlier lines;
 * IsValidityText then classifies the line through IsMessageText and updates those flags. Each
 * block gets an AttributeCsScene holding the source file name at the cursor.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DalraDor.Script {
	public class FlowCsScene : Flow {
		private MessageTextCsScene messageText;

		private bool existMessageText;
		private bool isEndDefineText;
		private bool isEndMessageText;
		private bool IsContinueText = false;

		private bool isEnableLabel;
		// 改行フラグの文字列
		private string continuedString = "\\@";

		public FlowCsScene() {
		}

		protected override List<string> CheckLabel (string text) {
			if (string.IsNullOrEmpty (text)) {
				return null;
			}

			// A line starting with '%' returns an empty label, which closes the current block and
			// skips lines until the next real label.
			if (text[0] == '%') {
				// ラベルにされてもまずいやつ
				isEnableLabel = false;
				return new List<string> ();
			}
			return base.CheckLabel (text);
		}

		public override void SetInitialLabel (List<string> label) {
			flowData.AddNameLast (label, 1);
		}

		/// <summary>
		/// Changing the shared label list in place does not affect stored blocks, because SetBlock
		/// keys them by the joined string.
		/// </summary>
		protected override void InitializeBlock (List<string> label = null) {
			if (label != null) {
				SetInitialLabel (label);
				labelName = label;
			} else {
				flowData.AddNameValue (labelName);
			}

			// Queried before base.InitializeBlock steps past the label line; the attribute is
			// assigned after the base call because the base resets blockAttribute to null.
			Text.GetCurrentSourceFile(out TextFile file, out int line);
			string sourceName = file?.FileName;
			var attribute = new AttributeCsScene (sourceName);

			base.InitializeBlock (label);
			messageText = new MessageTextCsScene ();
			existMessageText = false;
			isEndDefineText = false;
			isEndMessageText = false;
			blockAttribute = attribute;
		}

		protected override bool IsEndBlock (string text) {
			if (IsMessageText (text, messageText)) {
				if (messageText.IsDefineOnly) {
					// 定義行である
					if (isEndDefineText) {
						// 定義行は終了している
						return true;
					}
					// 一行挿入からのメッセージと一緒だったら分割しない
					return false;
				}
			} else {
				// IsContinueText still holds the previous line's result here, since IsValidityText
				// runs after this check; a non-message line right after a message ending in "\@"
				// therefore never splits the block.
				if (IsContinueText) {
					return false;
				}
				if (isEndMessageText) {
					// 一行挿入じゃないメッセージも文字飾りも終わっている
					return true;
				}
			}

			return false;
		}

		protected override bool IsValidityText (string text) {
			IsContinueText = false;
			if (string.IsNullOrWhiteSpace(text)) {
				// 空行 / Space と Tab 以外の空白文字は空行扱いしない
				return false;
			} else {
				if (IsMessageText (text, messageText)) {
					// メッセージ行である
					existMessageText = true;
					if (!messageText.IsDefineOnly) {
						// メッセージ行は定義が終わってる
						isEndDefineText = true;
						if(IsContinuedMessage(messageText.GetLine()))
						{
							// 文末「\@」の場合は、すべてメッセージとする
							IsContinueText = true;
							isEndMessageText = false;
						}
						else
						{
							isEndMessageText = true;
						}
					}
				} else {
					// メッセージ行ではない
					if (existMessageText) {
						// すでにメッセージ行が記録されていた
						isEndDefineText = true;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Example: "Alice hello world" sets name Alice and text "helloworld", since elements are
		/// joined without separators; "12 text" adds "text" at index 12; an indented "abc" returns
		/// false, while an indented line opening with '[', '$' or '\' returns true.
		/// </summary>
		public override bool IsMessageText (string text, MessageText outText = null) {
			CutComment (ref text);
			if (string.IsNullOrWhiteSpace(text)) {
				// 空白なら飛ばす
				return false;
			} else {
				// スペースが先行しているか
				bool spaceFirst = 0 <= Array.IndexOf (spaces, text[0]);
				string remainder = null;

				// スペースで分割する StringSplitOptions.RemoveEmptyEntries
				string[] elements = text.Split (spaces, StringSplitOptions.RemoveEmptyEntries);
				int length = elements.Length;
				var restStart = spaceFirst ? 0 : 1;
				if (length > restStart) {
					remainder = string.Join ("", elements, restStart, length - restStart);
				}
				if (!spaceFirst) {
					// 行頭の文字
					if (remainder != null) {
						if (elements[0] == "\\") {
							// 継続記号
							OutText (outText, remainder);
							return true;
						} else if (elements[0] == "$") {
							// 内部演算命令
							OutText (outText, remainder);
							return true;
						} else if (int.TryParse (elements[0], out int lineNumber)) {
							// section用の表示優先度
							OutText (outText, remainder, lineNumber);
							return true;
						}
					}
					// 名前文字確定
					if (outText != null) {
						if (remainder == null) {
							outText.SetName (elements[0]);
						} else {
							outText.SetNameAndText (elements[0], remainder);
						}
					}
					// ただし、文字とは限らないから無効
					return true;
				} else {
					// 行頭以外の文字
					if (remainder == null) {
						return false;
					}
					// 特殊記号
					switch (remainder[0]) {
						case '\\':
							// 継続記号
							OutText (outText, remainder);
							return true;
						case '[':
							// ボイス・効果音
							OutText (outText, remainder);
							return true;
						case '$':
							// 差し込みコマンド
							OutText (outText, remainder);
							return true;
						case '%':
							// 定義行・無視
							return false;
						default:
							// 文字
							if (!IsAsciiOnlyStringFirst (remainder)) {
								// 全角と確定した文字
								OutText (outText, remainder);
								return true;
							}
							// 文字とは限らないから無効にしとく
							return false;
					}
				}
			}
		}
		// メッセージでの改行をチェックする
		private bool IsContinuedMessage(string text)
		{
			// True only when the last "\@" closes the text: in "abc\@" it sits at index 3, which
			// equals length 5 minus 2.
			var index = text.LastIndexOf(continuedString);
			if(index >= 0)
			{
				if(index == (text.Length - 2))
				{
					return true;
				}
			}
			return false;
		}
	}
}
