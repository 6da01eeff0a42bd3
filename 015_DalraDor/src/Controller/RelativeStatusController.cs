
/*
 * Script-facing command layer over RelativeStatus objects kept in a shared KeyManager and keyed by
 * string. Commands create an entry under a key, set or stop its motions, or clear its motion and
 * visual state, while the all-entries helpers loop over the manager's values. Each per-key command
 * except CommandCreate checks the looked-up entry for null before using it.
 */
namespace DalraDor.Controller
{
	/// <summary>
	/// 相対の制御
	/// </summary>
	public class RelativeStatusController : SingletonClass<RelativeStatusController>
	{
		/// <summary>
		/// マネージャ取得
		/// </summary>
		RelativeStatusManager relativeStatusManager = KeyManager<RelativeStatusManager, RelativeStatus>.Instance;

		/// <summary>
		/// 背面をクリア
		/// </summary>
		private void ClearCamera(RelativeStatus camera)
		{
			// Clearing removes the motions and the visual status set but keeps the entry
			// registered under its key.
			camera.ClearMotion();

			camera.VisualStatusSet.Clear();
		}

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
		}

		/// <summary>
		/// キーからインスタンス取得
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private RelativeStatus GetCameraFromKey(string key)
		{
			return relativeStatusManager[key];
		}

		/// <summary>
		/// monoの動作停止
		/// </summary>
		public void TerminateOneshotMotion()
		{
			foreach (var it in relativeStatusManager.Values)
			{
				if (it.GetMotionList().Count > 0)
				{
					it.TerminateOneshotMotion();
					// Each terminate is followed by UpdateMotion(0), a zero-time step, and
					// CommandStop and TerminateContinueMotion use the same pairing.
					it.UpdateMotion(0);
				}
			}
		}

		/// <summary>
		/// 継続のmotionを終了
		/// </summary>
		public void TerminateContinueMotion()
		{
			foreach (var it in relativeStatusManager.Values)
			{
				if (!it.IsIncludeLoop)
				{
					it.TerminateMotion();
					it.UpdateMotion(0);
				}
			}
		}

		/// <summary>
		/// Returns true only when every entry without a continuation motion reports its motion
		/// terminated. Entries with a continuation are ignored, and an empty manager gives true.
		/// </summary>
		public bool IsTerminateOneshotMotion()
		{
			foreach (var it in relativeStatusManager.Values)
			{
				if (!it.IsIncludeContinuation)
				{
					if (!it.IsTerminateMotion)
						return false;
				}
			}

			return true;
		}

		public bool IsIncludeContinuationMotion()
		{
			foreach (var player in relativeStatusManager.Values)
			{
				if (player.IsIncludeContinuation)
					return true;
			}

			return false;
		}

		public void InsertDefaultParam(string key, UnityEngine.Vector3 position)
		{
			RelativeStatus target = relativeStatusManager[key];

			if (target != null)
			{
				// The position becomes a "pos" parameter with coordinates truncated toward zero,
				// passed to InsertTopMotion: (12.7, -3.4) gives "12" and "-3".
				string[] param = new string[]{
					"pos",
					((int)(position.x)).ToString(),
					((int)(position.y)).ToString()
				};

				target.InsertTopMotion(param);
			}
		}

		/// <summary>
		/// 作成
		/// </summary>
		public void CommandCreate(string key)
		{
			RelativeStatus camera = null;

			camera = new RelativeStatus();

			// Assigning by key replaces any existing entry, unlike the sound controller's
			// CommandCreate, which keeps it.
			relativeStatusManager[key] = camera;
		}

		/// <summary>
		/// 全てのキーを削除
		/// </summary>
		public void CommandClearAll()
		{
			foreach (var panel in relativeStatusManager.Values)
			{
				ClearCamera(panel);
			}
		}

		/// <summary>
		/// 指定キーを削除
		/// </summary>
		/// <param name="key"></param>
		public void CommandClear(string key)
		{
			var panel = relativeStatusManager[key];

			// Keys that were never created are skipped, as in CommandStop.
			if (panel != null)
			{
				ClearCamera(panel);
			}
		}

		/// <summary>
		/// モーションを停止
		/// </summary>
		/// <param name="key"></param>
		public void CommandStop(string key)
		{
			var camera = relativeStatusManager[key];

			if (camera != null)
			{
				camera.TerminateMotion();
				camera.UpdateMotion(0);
				camera.ClearMotion();
			}
		}

		public void CommandMotion(string key, string motionParam)
		{
			var camera = relativeStatusManager[key];

			if (camera != null)
			{
				camera.SetMotion(motionParam);
			}
		}

		public void CommandClear(string[] keys)
		{
			// The array overloads apply the single-key command to each key in order.
			foreach (var it in keys)
				CommandClear(it);
		}

		public void CommandStop(string[] keys)
		{
			foreach (var it in keys)
				CommandStop(it);
		}
	}
}
