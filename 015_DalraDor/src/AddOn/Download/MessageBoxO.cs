/*
 * A one-button message box. Initialize shows the object, finds its children named OK, Title and
 * Message, and writes the given strings into whichever Text components it finds. OnOK then sets
 * isExit, which a caller polls before calling Exit to hide the box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.AddOn.Download
{
	public class MessageBoxO : MonoBehaviour
	{
		Button			btnOK;

		UnityEngine.UI.Text			Title;
		UnityEngine.UI.Text			Message;

		/// <summary>
		/// Only OnOK sets this to true; Initialize sets it back to false.
		/// </summary>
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

			// The reset comes last, so a reused box waits for a fresh OnOK even if an earlier
			// press left the flag true.
			isExit = false;
		}

		/// <summary>
		/// Hides the object but leaves isExit as it was.
		/// </summary>
		public void Exit()
		{
			gameObject.SetActive(false);
		}

		public void OnOK()
		{
			isExit = true;
		}
	}
}
