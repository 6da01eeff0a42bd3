/*
 * A progress dialog. Initialize shows the object, looks up the Cancel, Title, Message, Current and
 * Max children and the Progress bar image, and collapses the bar to zero width. SetMax stores the
 * total and shows it, and SetProgress scales the bar's x by current over that total and shows the
 * count. OnCancel raises isCancel for a caller to poll. SetMax and SetProgress use Max, Bar and
 * Current without null checks, so they need Initialize to have found those children first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace DalraDor.AddOn.Download
{
	public class Progress : MonoBehaviour
	{
		Button	btnCancel;
		UnityEngine.UI.Text	Title;
		UnityEngine.UI.Text	Message;
		UnityEngine.UI.Text	Current;
		UnityEngine.UI.Text	Max;
		Image	Bar;

		/// <summary>
		/// The x starts at 0 so the bar starts empty. Y and z stay 1 so only the width changes.
		/// </summary>
		Vector3 scale = new Vector3(0.0f, 1.0f, 1.0f);

		/// <summary>
		/// Starts at 1, so SetProgress before any SetMax treats current as the fraction itself.
		/// </summary>
		int maxVal = 1;

		public bool isCancel { get; private set; }

		public void Initialize(string title)
		{
			Transform transform = gameObject.transform;

			if (transform == null)
			{
				return;
			}

			transform.gameObject.SetActive(true);

			Transform findObject;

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

			if(Title != null)
			{
				Title.text = title;
			}

			findObject = transform.Find("Message");
			if (findObject != null)
			{
				Message = findObject.gameObject.GetComponent<UnityEngine.UI.Text>();
			}

			findObject = transform.Find("Current");
			if (findObject != null)
			{
				Current = findObject.gameObject.GetComponent<UnityEngine.UI.Text>();
			}

			findObject = transform.Find("Max");
			if (findObject != null)
			{
				Max = findObject.gameObject.GetComponent<UnityEngine.UI.Text>();
			}

			findObject = transform.Find("Progress");
			if (findObject != null)
			{
				Bar = findObject.gameObject.GetComponent<Image>();
				// Applies the zero-width scale at once, so a reused dialog does not show the last
				// fill.
				Bar.transform.localScale = scale;
			}

			isCancel = false;
		}

		public void SetMessage(string mes)
		{
			if (Message != null)
			{
				Message.text = mes;
			}
		}

		public void SetMax(int max)
		{
			maxVal = max;

			Max.text = max.ToString();
		}

		public void SetProgress(int current)
		{
			// Float division gives a fraction. For example, 30 of 120 gives x = 0.25, a
			// quarter-width bar; a current above max scales past full width.
			scale.x = (float)current / (float)maxVal;
			Bar.transform.localScale = scale;

			Current.text = current.ToString();
		}

		public void Exit()
		{
			gameObject.SetActive(false);
		}

		public void OnCancel()
		{
			isCancel = true;
		}
	}
}
