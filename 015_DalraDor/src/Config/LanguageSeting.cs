/*
 * Serializable holder for a single integer, the current language ID, exposed through CurrentID;
 * its serialization callbacks are empty.
 */
using UnityEngine;

namespace DalraDor.Config
{
	[System.Serializable]
	public class LanguageSeting : ISerializationCallbackReceiver
	{
		[SerializeField]
		private int current;

		public int CurrentID
		{
			get { return this.current; }
			set { this.current = value; }
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}
}
