/*
 * An OK/Cancel message box. Initialize shows the object, finds the children named OK, Cancel,
 * Title and Message, and fills the Title and Message texts if they exist. OnOK or OnCancel records
 * the choice in isOK and sets isExit. A caller polls isExit, reads isOK, then calls Exit to hide
 * the box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.AddOn.Download
{
	public class MessageBoxOC : MonoBehaviour
	{
		Button			btnOK;
		Button			btnCancel;

		UnityEngine.UI.Text			Title;
		UnityEngine.UI.Text			Message;

		/// <summary>
		/// Initialize does not reset this flag, so it holds the last button's answer. Read it only
		/// after isExit turns true.
		/// </summary>
		public bool		isOK { get; private set; }
		public bool		isExit { get; private set; }

		public void Initialize(string title, string message)
		{
			Transform transform = gameObject.transform;

			if (transform == null)
			{
				return;
			}

			transform.gameObject.SetActive(true);

			Transform findObject;

			findObject = transform.Find("OK");
			if (findObject != null)
			{
				btnOK = findObject.gameObject.GetComponent<Button>();
			}

			findObject = transform.Find("Cancel");
			if (findObject != null)
			{
				btnCancel = findObject.gameObject.GetComponent<Button>();
			}

			findObject = transform.Find("Title");
			if (findObject != null)
			{
				Title = findObject.gameObject.GetComponent<UnityEngine.UI.Text>();
			}

			if (Title != null)
			{
				Title.text = title;
			}

			findObject = transform.Find("Message");
			if (findObject != null)
			{
				Message = findObject.gameObject.GetComponent<UnityEngine.UI.Text>();
			}

			if (Message != null)
			{
				Message.text = message;
			}

			// Only isExit is cleared here, which makes the box wait for a new button press.
			isExit = false;
		}

		public void Exit()
		{
			gameObject.SetActive(false);
		}

		public void OnOK()
		{
			isOK = true;
			isExit = true;
		}

		/// <summary>
		/// Both handlers set isExit, so a caller tells the two buttons apart only by isOK.
		/// </summary>
		public void OnCancel()
		{
			isOK = false;
			isExit = true;
		}
	}
}
