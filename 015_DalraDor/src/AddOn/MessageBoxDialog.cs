/*
 * Shows a modal OK/Cancel message box: Initialize sets the title from parameter 0 and the message
 * from parameter 1, disables the game's input, and saves the hide-cursor state before showing the
 * cursor. OnOK and OnCancel record the choice and ask for Exit. The next Update runs Exit, which
 * restores input and cursor and sets exitCode to 0 for OK or 1 for cancel.
 */
namespace DalraDor.AddOn
{
	public class MessageBoxDialog : AddOnGameObject
	{
		private UnityEngine.GameObject Dialog;

		private UnityEngine.UI.Button btnOK;

		private UnityEngine.UI.Button btnCancel;

		private UnityEngine.UI.Text Title;

		private UnityEngine.UI.Text Message;

		private string[] paramString;

		private bool enableHideCursor;

		private bool isOK;

		private enum Flow
		{
			Wait = 0,
			OpenDialog = 1,
			Exit = 2
		}

		private Flow flow;

		private void Start()
		{
		}

		/// <summary>
		/// Does nothing once exitCode is not -1, since the box has already closed.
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
			UnityEngine.Transform transform = base.transform.Find("MessageBox");
			if (transform != null)
			{
				Dialog = transform.gameObject;
			}
			transform = base.transform.Find("OK");
			if (transform != null)
			{
				btnOK = transform.gameObject.GetComponent<UnityEngine.UI.Button>();
			}
			transform = base.transform.Find("Cancel");
			if (transform != null)
			{
				btnCancel = transform.gameObject.GetComponent<UnityEngine.UI.Button>();
			}
			transform = base.transform.Find("Title");
			if (transform != null)
			{
				Title = transform.gameObject.GetComponent<UnityEngine.UI.Text>();
			}
			// Missing entries leave the existing text in place: an empty array keeps both, and a
			// one-entry array sets only the title.
			if (Title != null && paramString.Length >= 1)
			{
				Title.text = paramString[0];
			}
			transform = base.transform.Find("Message");
			if (transform != null)
			{
				Message = transform.gameObject.GetComponent<UnityEngine.UI.Text>();
			}
			if (Message != null && paramString.Length >= 2)
			{
				Message.text = paramString[1];
			}
			SingletonMonoBehaviour<Cs2InputManager>.Instance.Enable(false);
			enableHideCursor = SingletonMonoBehaviour<Cs2InputManager>.Instance.IsEnableHideCursor();
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableHideCursor(false);
			flow = Flow.Wait;
		}

		/// <summary>
		/// Must follow Initialize, which saved the hide-cursor state restored here.
		/// </summary>
		public override void Exit()
		{
			SingletonMonoBehaviour<Cs2InputManager>.Instance.Enable(true);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableHideCursor(enableHideCursor);
			exitCode = (isOK ? 0 : 1);
			flow = Flow.Wait;
			base.gameObject.SetActive(false);
		}

		/// <summary>
		/// Only marks the choice; the box closes on the next Update.
		/// </summary>
		public void OnOK()
		{
			flow = Flow.Exit;
			isOK = true;
		}

		public void OnCancel()
		{
			flow = Flow.Exit;
			isOK = false;
		}
	}
}
