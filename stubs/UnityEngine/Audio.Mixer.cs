// Plain stand-in for the Unity engine API (which cannot run here): audio mixers as named groups and exposed parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
	/// <summary>
	/// A mixer made here has no authored layout: it has the root group "Master", and FindMatchingGroups makes the group
	/// named by the path under Master on first use ("Master/BGM" or "BGM"), so lookups by name work as in a built mixer.
	/// </summary>
	public class AudioMixer : Object
	{
		readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
		readonly Dictionary<string, float> m_params = new Dictionary<string, float>();

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			var path = string.IsNullOrEmpty(subPath) ? "Master" : subPath.StartsWith("Master") ? subPath : "Master/" + subPath;
			var found = m_groups.Where(g => g.m_path.StartsWith(path, StringComparison.Ordinal)).ToArray();
			if (found.Length > 0) return found;
			var g = new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1), m_path = path, audioMixer = this };
			m_groups.Add(g);
			return new[] { g };
		}

		public bool SetFloat(string name, float value) { m_params[name] = value; return true; }
		public bool GetFloat(string name, out float value) => m_params.TryGetValue(name, out value);
	}

	public class AudioMixerGroup : Object
	{
		internal string m_path;
		public AudioMixer audioMixer { get; internal set; }
	}
}
