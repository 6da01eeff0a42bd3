// Stand-in for the E-mote character player, the renderer that reads a character file and draws the
// character (not available here), written from its caller EmoteManager. It is made from the file's
// bytes and keeps the motions started by name. It reads no model, so a motion
// has no length (it ends at the next Progress), there are no variables and every attribute point is
// at the character's origin; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace EmoteRuntime
{
	public class EmotePlayer
	{
		private readonly HashSet<string> playing = new HashSet<string>();

		public EmotePlayer(byte[] data) { }

		public Dictionary<string, float> Variables { get; } = new Dictionary<string, float>();
		public bool IsAnimating => playing.Count > 0;

		public void Play(string label) => playing.Add(label);
		public bool IsPlaying(string label) => playing.Contains(label);
		public Vector3 GetAttribute(int no) => Vector3.zero;

		public void Progress(float frames)
		{
			playing.Clear();
		}
	}
}
