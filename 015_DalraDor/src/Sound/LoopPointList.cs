/*
 * Deserializable table of loop points per audio file, holding intro and loop boundaries in seconds
 * and in samples. After deserialization the list is indexed by lowercased name, so Search is
 * case-insensitive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

// ループポイント一覧（json）
namespace DalraDor.Sound
{
	[Serializable]
	public class LoopPointList : ISerializationCallbackReceiver
	{
		[Serializable]
		public class LoopPoint
		{
			[SerializeField]
			public string name;
			public float timeIntroBoundary;
			public float timeLoopingBoundary;
			public int sampleIntroBoundary;
			public int sampleLoopingBoundary;
		}

		[SerializeField]
		public List<LoopPoint> loopPoint;

		[NonSerialized]
		public Dictionary<string, LoopPoint> LoopPointCollection;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			LoopPointCollection = new Dictionary<string, LoopPoint>();
			foreach (var x in loopPoint)
			{
				// Passing null strips the extension, so "Bgm01.ogg" is stored as "bgm01". Search
				// callers must omit the extension, and duplicate names make Add throw.
				x.name = Path.ChangeExtension(x.name, null);
				LoopPointCollection.Add(x.name.ToLower(), x);
			}
			return;
		}

		public LoopPoint Search(string name)
		{
			if (LoopPointCollection == null)
			{
				return null;
			}

			string lowerKey = name.ToLower();
			if (!LoopPointCollection.ContainsKey(lowerKey))
			{
				return null;
			}

			return LoopPointCollection[lowerKey];
		}
	}
}
