/*
 * Language list loaded through JsonUtility. After deserialization, the serialized languages list
 * is mirrored into a dictionary keyed by id, keeping the first entry for any duplicate id. Both
 * Find overloads resolve a request in steps: an exact match, then DefaultID, then the first listed
 * language, and finally a generated placeholder entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Config
{
	[System.Serializable]
	public class LanguageTable : ISerializationCallbackReceiver
	{
		[System.Serializable]
		public class LanguageInfo
		{
			[SerializeField]
			public int id;
			public SystemLanguage code;
			public string text;
			public string prefix;
		}

		/// <summary>
		/// Not serialized, so it is empty until OnAfterDeserialize fills it, and lookups on a table
		/// never loaded from JSON drop through to the list and placeholder steps.
		/// </summary>
		[NonSerialized]
		private Dictionary<int, LanguageInfo> LanguageCollection = new Dictionary<int, LanguageInfo>();

		[SerializeField]
		public int DefaultID;

		public List<LanguageInfo> languages;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			foreach (LanguageInfo item in languages)
			{
				if (!LanguageCollection.ContainsKey(item.id))
				{
					LanguageCollection.Add(item.id, item);
				}
			}
		}

		/// <summary>
		/// 例外時のデフォルトIDを指定
		/// </summary>
		private void Default()
		{
			LanguageInfo info = new LanguageInfo();

			// The placeholder uses id -1 and also becomes DefaultID, so later lookups of unknown
			// IDs resolve to it through the dictionary.
			info.id = -1;   // Undefined
			info.code = SystemLanguage.Unknown;
			info.text = "default";
			info.prefix = "";

			languages.Add(info);

			DefaultID = info.id;

			if (!LanguageCollection.ContainsKey(info.id))
			{
				LanguageCollection.Add(info.id, info);
			}
		}

		public LanguageInfo Find(int id)
		{
			if (languages == null)
			{
				languages = new List<LanguageInfo>();
			}

			if (LanguageCollection.ContainsKey(id))
			{
				return LanguageCollection[id];
			}

			//既定値
			if (LanguageCollection.ContainsKey(DefaultID))
			{
				return LanguageCollection[DefaultID];
			}

			//登録順
			if (languages.Count > 0)
			{
				return languages[0];
			}

			//無ければ作る
			this.Default();

			//必ず見つかる。
			return languages[0];
		}

		public LanguageInfo Find(SystemLanguage languageCode)
		{
			if (languages == null)
			{
				languages = new List<LanguageInfo>();
			}

			//言語コードに対応した情報
			foreach (LanguageTable.LanguageInfo info in LanguageCollection.Values)
			{
				if (info.code == languageCode)
				{
					return info;
				}
			}

			//既定値
			if (LanguageCollection.ContainsKey(DefaultID))
			{
				return LanguageCollection[DefaultID];
			}

			//登録順
			if (languages.Count > 0)
			{
				return languages[0];
			}

			//無ければ作る
			this.Default();

			//必ず見つかる。
			return languages[0];
		}

		/// <summary>
		/// 登録されているIDを取得
		/// </summary>
		public int[] GetIDs()
		{
			// Returns a copy of the dictionary keys, so callers may change the array without
			// affecting the table.
			int[] ids = new int[LanguageCollection.Keys.Count];
			this.LanguageCollection.Keys.CopyTo(ids, 0);
			return ids;
		}
	}
}
