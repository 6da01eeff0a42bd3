/*
 * Owns a fixed pool of three PlayerGameObjects and a table of Players by key, and lends pool slots
 * to Players on demand. A Player asks through GetVideoPlayer or GetPlayerGameObject with tryAlloc,
 * AllocVideoPlayer picks a slot, and the Player is wired in; DetachPlayer, called from
 * Player.DetachVideoPlayer, frees the slot again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace DalraDor.Video
{
	public class VideoPlayerManager : SingletonMonoBehaviour<VideoPlayerManager>
	{
		public Player this[string key] {
			get
			{
				// Keys are lower-cased, so "Intro" and "INTRO" return the same Player, which is
				// created on first use.
				key = key.ToLower();
				Player player;
				if (Players.TryGetValue(key, out player) == false)
				{
					player = new Player(key);
					Players[key] = player;
				}
				return player;
			}
		}

		private const int VideoPlayerMaxCounts = 3;

		void Awake()
		{
			gameObject.transform.SetParent(SingletonMonoBehaviour<DalraDor>.Instance.gameObject.transform, false);

			// 動画プレイヤーオブジェクトを用意
			for (int count = 0; count < VideoPlayerMaxCounts; count++)
			{
				PlayerGameObject playerObject = new GameObject().AddComponent<PlayerGameObject>();
				playerObject.Initialize(count);
				PlayerObjects.Add(playerObject);
			}
		}

		private List<PlayerGameObject> PlayerObjects = new List<PlayerGameObject>();

		/// <summary>
		/// Parallel to PlayerObjects by index; a null entry is a free slot, and the list never
		/// grows past VideoPlayerMaxCounts.
		/// </summary>
		private List<Player> AllocatedPlayers = new List<Player>();

		#region Player

		private Dictionary<string, Player> Players = new Dictionary<string, Player>();

		internal PlayerGameObject GetPlayerGameObject(Player player)
		{
			int index = player.LinkedVideoPlayerIndex;
			if (index < 0)
				return null!;
			return PlayerObjects[index];
		}

		internal VideoPlayer? GetVideoPlayer(Player player, bool tryAlloc)
		{
			return GetPlayerGameObject(player, tryAlloc)?.VideoPlayer;
		}

		/// <summary>
		/// The order matters: the slot is reserved, the renderer is pointed at the owner, the
		/// object is moved under it, and only then is the Player told its index. The owner must
		/// already be set, since its gameObject is dereferenced here.
		/// </summary>
		internal PlayerGameObject GetPlayerGameObject(Player player, bool tryAlloc)
		{
			int index = player.LinkedVideoPlayerIndex;
			if (index < 0)
			{
				if (tryAlloc == false) return null!;

				index = AllocVideoPlayer(player);
				if (index < 0) return null!; // over

				var playerObject = PlayerObjects[index];

				playerObject.AttachPlayer(player);
				playerObject.SetParentGameObject(player.OwnerGameObject.gameObject);
				player.AttachVideoPlayer(index, playerObject.VideoPlayer);
			}
			return PlayerObjects[index];
		}

		#endregion

		/// <summary>
		/// Fills slots in three passes: append while fewer than three exist, then reuse a null
		/// slot, then evict the first player whose CanDetachVideoPlayer is true. For example, with
		/// [A, B, C] where only B has finished, B is detached and the caller gets 1; if no slot can
		/// be freed, -1 leaves the caller virtual.
		/// </summary>
		private int AllocVideoPlayer(Player allocPlayer)
		{
			int freeIndex = AllocatedPlayers.Count;
			if (freeIndex < VideoPlayerMaxCounts)
			{
				AllocatedPlayers.Add(allocPlayer);
				return freeIndex;
			}

			// 空きがあれば空きを返す
			for (int count = 0; count < AllocatedPlayers.Count; count++)
			{
				if (AllocatedPlayers[count] == null)
				{
					AllocatedPlayers[count] = allocPlayer;
					return count;
				}
			}

			// 空きがなければ、再生終了しているオブジェクトを探す
			for (int count = 0; count < AllocatedPlayers.Count; count++)
			{
				var cannelPlayer = AllocatedPlayers[count];
				if (cannelPlayer != null)
				{
					if (cannelPlayer.CanDetachVideoPlayer == false)
						continue;
					DalraDor.Log($"VideoPlayer {count} : Detatch from Manager");
					cannelPlayer.DetachVideoPlayer();
				}
				AllocatedPlayers[count] = allocPlayer;
				return count;
			}
			return -1;
		}


		internal void DetachPlayer(Player player)
		{
			int playerIndex = player.LinkedVideoPlayerIndex;
			if (playerIndex < 0)
				return;

			// Frees the slot and moves the object back under the manager, inactive.
			AllocatedPlayers[playerIndex] = null!;
			var playerGameObject = PlayerObjects[playerIndex];
			playerGameObject.AttachPlayer(null);
			playerGameObject.SetParentGameObject(null);
		}

		public void Initialize()
		{
			gameObject.name = "VideoPlayerManager";
		}

	}
}
