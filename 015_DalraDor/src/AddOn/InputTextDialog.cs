/*
 * Runs a modal text-entry dialog. Initialize finds the child UI parts, fills the title and
 * starting text from the parameter array, and sets the length limits. It also turns off the game's
 * input and saves the hide-cursor state before showing the cursor. OnOK and OnCancel only record
 * the choice and set the flow to Exit. The next Update calls Exit, which restores input and cursor
 * and publishes exitCode 0 for OK or 1 for cancel. Accepted text goes to inputText and, when an
 * index is given, to a global string variable.
 */
namespace DalraDor.AddOn
{
	public class InputTextDialog : AddOnGameObject
	{
		private UnityEngine.GameObject Dialog;

		private UnityEngine.UI.Button btnOK;

		private UnityEngine.UI.Button btnCancel;

		private UnityEngine.UI.InputField InputText;

		private UnityEngine.UI.Text Title;

		/// <summary>
		/// Holds the last accepted text; it stays empty after a cancel and changes only in OnOK.
		/// </summary>
		public string inputText
		{
			get;
			private set;
		} = string.Empty;

		/// <summary>
		/// Parameter layout read by Initialize and OnOK: [0] string-variable index, [1] minimum
		/// length, [2] maximum length, [3] title, [4] initial text; missing trailing entries keep
		/// the defaults.
		/// </summary>
		private string[] paramString;

		/// <summary>
		/// Hide-cursor state captured in Initialize so Exit can put it back.
		/// </summary>
		private bool enableHideCursor;

		private bool isOK;

		private int minLength;

		/// <summary>
		/// Default cap of 1000 characters, used as the field's character limit when no maximum is
		/// passed.
		/// </summary>
		private int maxLength = 1000;

		private enum Flow
		{
			Wait = 0,
			OpenDialog = 1,
			InputText = 2,
			Exit = 3
		}

		private Flow flow;

		private void Start()
		{
		}

		/// <summary>
		/// Once exitCode is no longer -1 the dialog has finished and Update does nothing more; the
		/// Exit state closes the dialog here, one frame after a button handler asked for it.
		/// </summary>
		private void Update()
		{
			if (exitCode != -1)
			{
				return;
			}
			switch (flow)
			{
			case Flow.OpenDialog:
				flow = Flow.Wait;
				break;
			case Flow.InputText:
				flow = Flow.Wait;
				break;
			case Flow.Exit:
				Exit();
				break;
			case Flow.Wait:
				break;
			}
		}

		public override void Initialize(string[] param)
		{
			exitCode = -1;
			paramString = param;
			UnityEngine.UI.CanvasScaler component = base.gameObject.GetComponent<UnityEngine.UI.CanvasScaler>();
			if (component != null)
			{
				component.referenceResolution = SingletonClass<SystemData>.Instance.ScreenResolution;
			}
			base.gameObject.SetActive(true);
			UnityEngine.Transform transform = base.transform.Find("InputText");
			if (transform != null)
			{
				Dialog = transform.gameObject;
				transform = transform.Find("OK");
				if (transform != null)
				{
					btnOK = transform.gameObject.GetComponent<UnityEngine.UI.Button>();
				}
			}
			transform = base.transform.Find("Cancel");
			if (transform != null)
			{
				btnCancel = transform.gameObject.GetComponent<UnityEngine.UI.Button>();
			}
			transform = base.transform.Find("InputField");
			if (transform != null)
			{
				InputText = transform.gameObject.GetComponent<UnityEngine.UI.InputField>();
			}
			// Index 4 is read only when the array has at least 5 entries; with fewer, the field's
			// text is left as it is.
			if (InputText != null && paramString.Length >= 5)
			{
				InputText.text = paramString[4];
			}
			transform = base.transform.Find("Title");
			if (transform != null)
			{
				Title = transform.gameObject.GetComponent<UnityEngine.UI.Text>();
			}
			if (Title != null && paramString.Length >= 4)
			{
				Title.text = paramString[3];
			}
			// Both limits use int.Parse, so a non-numeric entry throws a FormatException here,
			// before game input is switched off.
			if (paramString.Length >= 2)
			{
				minLength = int.Parse(paramString[1]);
			}
			if (paramString.Length >= 3)
			{
				maxLength = int.Parse(paramString[2]);
			}
			InputText.characterLimit = maxLength;
			// Game input is disabled while the dialog is open, and the current hide-cursor setting
			// is saved before the cursor is forced visible; Exit reverses both.
			SingletonMonoBehaviour<Cs2InputManager>.Instance.Enable(false);
			enableHideCursor = SingletonMonoBehaviour<Cs2InputManager>.Instance.IsEnableHideCursor();
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableHideCursor(false);
			flow = Flow.Wait;
		}

		public override void Exit()
		{
			SingletonMonoBehaviour<Cs2InputManager>.Instance.Enable(true);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableHideCursor(enableHideCursor);
			// 0 means OK and 1 means cancel, while the -1 set in Initialize means still open.
			exitCode = (isOK ? 0 : 1);
			flow = Flow.Wait;
			base.gameObject.SetActive(false);
		}

		public void OnOK()
		{
			// GetText gives null when no input field was found, which the check below also
			// rejects; with minLength 3, "ab" is refused and "abc" accepted.
			string text = GetText();
			// Empty or whitespace-only text, or text shorter than minLength, is ignored and the
			// dialog stays open.
			if (string.IsNullOrWhiteSpace(text) || text.Length < minLength)
			{
				return;
			}
			inputText = text;
			// With a first parameter of "5" the text is written to string variable 5; an empty
			// array skips the global store but still closes the dialog.
			if (paramString.Length >= 1)
			{
				int index = int.Parse(paramString[0]);
				SingletonClass<GlobalData>.Instance.stringVariable.SetVariable(index, inputText);
			}
			flow = Flow.Exit;
			isOK = true;
		}

		public void OnCancel()
		{
			flow = Flow.Exit;
			isOK = false;
		}

		private string GetText()
		{
			string text = null;
			if (InputText != null)
			{
				text = InputText.text;
			}
			return text;
		}

		/// <summary>
		/// Builds the map on each call and swaps every ASCII digit and letter, and each listed
		/// symbol, for its full-width form, copying other characters as they are; for example "A1"
		/// becomes "Ａ１".
		/// </summary>
		private string ConvToFullWidth(string src)
		{
			System.Collections.Generic.Dictionary<char, char> dictionary = new System.Collections.Generic.Dictionary<char, char>();
			dictionary.Add('1', '１');
			dictionary.Add('2', '２');
			dictionary.Add('3', '３');
			dictionary.Add('4', '４');
			dictionary.Add('5', '５');
			dictionary.Add('6', '６');
			dictionary.Add('7', '７');
			dictionary.Add('8', '８');
			dictionary.Add('9', '９');
			dictionary.Add('0', '０');
			dictionary.Add('A', 'Ａ');
			dictionary.Add('B', 'Ｂ');
			dictionary.Add('C', 'Ｃ');
			dictionary.Add('D', 'Ｄ');
			dictionary.Add('E', 'Ｅ');
			dictionary.Add('F', 'Ｆ');
			dictionary.Add('G', 'Ｇ');
			dictionary.Add('H', 'Ｈ');
			dictionary.Add('I', 'Ｉ');
			dictionary.Add('J', 'Ｊ');
			dictionary.Add('K', 'Ｋ');
			dictionary.Add('L', 'Ｌ');
			dictionary.Add('M', 'Ｍ');
			dictionary.Add('N', 'Ｎ');
			dictionary.Add('O', 'Ｏ');
			dictionary.Add('P', 'Ｐ');
			dictionary.Add('Q', 'Ｑ');
			dictionary.Add('R', 'Ｒ');
			dictionary.Add('S', 'Ｓ');
			dictionary.Add('T', 'Ｔ');
			dictionary.Add('U', 'Ｕ');
			dictionary.Add('V', 'Ｖ');
			dictionary.Add('W', 'Ｗ');
			dictionary.Add('X', 'Ｘ');
			dictionary.Add('Y', 'Ｙ');
			dictionary.Add('Z', 'Ｚ');
			dictionary.Add('a', 'ａ');
			dictionary.Add('b', 'ｂ');
			dictionary.Add('c', 'ｃ');
			dictionary.Add('d', 'ｄ');
			dictionary.Add('e', 'ｅ');
			dictionary.Add('f', 'ｆ');
			dictionary.Add('g', 'ｇ');
			dictionary.Add('h', 'ｈ');
			dictionary.Add('i', 'ｉ');
			dictionary.Add('j', 'ｊ');
			dictionary.Add('k', 'ｋ');
			dictionary.Add('l', 'ｌ');
			dictionary.Add('m', 'ｍ');
			dictionary.Add('n', 'ｎ');
			dictionary.Add('o', 'ｏ');
			dictionary.Add('p', 'ｐ');
			dictionary.Add('q', 'ｑ');
			dictionary.Add('r', 'ｒ');
			dictionary.Add('s', 'ｓ');
			dictionary.Add('t', 'ｔ');
			dictionary.Add('u', 'ｕ');
			dictionary.Add('v', 'ｖ');
			dictionary.Add('w', 'ｗ');
			dictionary.Add('x', 'ｘ');
			dictionary.Add('y', 'ｙ');
			dictionary.Add('z', 'ｚ');
			dictionary.Add('\u3000', ' ');
			dictionary.Add('!', '！');
			dictionary.Add('@', '＠');
			dictionary.Add('#', '＃');
			dictionary.Add('$', '＄');
			dictionary.Add('%', '％');
			dictionary.Add('^', '＾');
			dictionary.Add('&', '＆');
			dictionary.Add('*', '＊');
			dictionary.Add('(', '（');
			dictionary.Add(')', '）');
			dictionary.Add('-', '－');
			dictionary.Add('_', '＿');
			dictionary.Add('~', '￣');
			dictionary.Add('`', '｀');
			dictionary.Add('=', '＝');
			dictionary.Add('/', '／');
			dictionary.Add('+', '＋');
			dictionary.Add('{', '｛');
			dictionary.Add('}', '｝');
			dictionary.Add('|', '｜');
			dictionary.Add('[', '［');
			dictionary.Add(']', '］');
			dictionary.Add('<', '＜');
			dictionary.Add('>', '＞');
			dictionary.Add(';', '；');
			dictionary.Add(':', '：');
			dictionary.Add('"', '”');
			dictionary.Add('\'', '’');
			dictionary.Add(',', '，');
			dictionary.Add('.', '．');
			dictionary.Add('?', '？');
			dictionary.Add('\\', '＼');
			System.Collections.Generic.Dictionary<char, char> dictionary2 = dictionary;
			string text = "";
			for (int i = 0; i < src.Length; i++)
			{
				if (dictionary2.ContainsKey(src[i]))
				{
					text += dictionary2[src[i]];
				}
				else
				{
					text += src[i];
				}
			}
			return text;
		}
	}
}
