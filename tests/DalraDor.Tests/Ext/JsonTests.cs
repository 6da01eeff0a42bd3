/*
 * Checks that Json.Deserialize fills a list of nested serializable classes and calls
 * OnAfterDeserialize once, that a Serialize and Deserialize round trip keeps the entries, and that
 * cut-off or null text gives null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Ext
{
	public class JsonTests
	{
		// Shaped like the folder table read from config/folder.json when not running on Unity.
		[Serializable]
		public class Folders : ISerializationCallbackReceiver
		{
			public List<Entry> dataTypes;
			/// <summary>
			/// The round-trip copy expects 1, so the count written to the JSON must not carry over
			/// into its own callback.
			/// </summary>
			[NonSerialized] public int afterLoad;
			public void OnBeforeSerialize() { }
			public void OnAfterDeserialize() { afterLoad++; }
		}

		[Serializable]
		public class Entry { public string tag; public string ext; }

		[Fact]
		public void DeserializeRunsCallbackAndBadTextGivesNull()
		{
			var f = Json.Deserialize<Folders>("{\"dataTypes\":[{\"tag\":\"SCENE\",\"ext\":\"txt\"},{\"tag\":\"FESCRIPT\",\"ext\":\"fes\"}]}");
			Assert.Equal(("SCENE", "fes", 1), (f.dataTypes[0].tag, f.dataTypes[1].ext, f.afterLoad));
			var again = Json.Deserialize<Folders>(Json.Serialize(f));
			Assert.Equal(("FESCRIPT", 1), (again.dataTypes[1].tag, again.afterLoad));
			Assert.Null(Json.Deserialize<Folders>("{\"dataTypes\":[{\"tag\":"));
			Assert.Null(Json.Deserialize<Folders>(null));
		}
	}
}
