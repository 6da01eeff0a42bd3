/*
 * Holds an ordered list of motions that animate a shared visual status and sound status each
 * frame. The Set and InsertTop methods build a motion through the MotionTable singleton. When the
 * list is still empty, they snapshot the status the motion will drive as the start state and bind
 * it as the target. Update resets each bound target to that start snapshot and then lets every
 * motion add its effect on top, so motions combine within one frame. Once every motion reports
 * that it has finished, Clear restores the targets, disposes the motions, folds the result back
 * into the start snapshot and unbinds the targets.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Status;

namespace DalraDor.Motion
{
	public class MotionPlayer
	{
		/// <summary>
		/// Termination request passed to every motion on Update. It is not what the IsTerminate
		/// property returns: that getter reports whether all motions have finished.
		/// </summary>
		private bool isTerminate = false;
		/// <summary>
		/// Status objects the motions write into. They are set by the first Set or InsertTop call
		/// on an empty list, or by SetTargetStatus, and are null after Clear; Update and Clear skip
		/// them while null.
		/// </summary>
		private CommonVisualStatusSet targetVisualStatus;
		private SoundStatusSet targetSoundStatus;

		public List<CsMotion> MotionList = new List<CsMotion>();

		public bool IsReset { get; private set; }
		/// <summary>
		/// Reading gives CheckTerminate, which is true for an empty list; writing sets only the
		/// request field.
		/// </summary>
		public bool IsTerminate { get { return CheckTerminate(); } private set { isTerminate = value; } }
		public bool IsTerminateOneshot { get { return CheckTerminateOneshot(); } }
		public bool IsIncludeContinuation { get { return CheckIncludeContinuation(); } }
		public bool IsIncludeLoop { get { return CheckIncludeLoop(); } }

		public int MotionCount { get { return MotionList.Count; } }

		/// <summary>
		/// Base values the targets are reset to before each frame's motions add their offsets.
		/// </summary>
		public CommonVisualStatusSet startVisualStatus { get; private set; } = new CommonVisualStatusSet();
		public SoundStatusSet startSoundStatus { get; private set; } = new SoundStatusSet();

		public MotionPlayer()
		{
			IsReset = true;
			IsTerminate = false;
		}

		// -------------------------------------------------
		// モーションセット
		// -------------------------------------------------
		public bool SetGraphicMotion(CommonVisualStatusSet visualStatus, string[] param)
		{
			// Returns false and changes nothing when the table cannot build a motion. Otherwise
			// the start snapshot is taken before Add, while the list may still be empty.
			var motion = SingletonClass<MotionTable>.Instance.CreateGraphicMotion(visualStatus, param);

			if (motion == null) return false;

			SetStartStatus(visualStatus);

			Add(motion);
			return true;
		}

		public bool SetPlaneMotion(CommonVisualStatusSet visualStatus, string[] param)
		{
			CsMotion motion = SingletonClass<MotionTable>.Instance.CreatePlaneMotion(visualStatus, param);

			if (motion == null) return false;

			SetStartStatus(visualStatus);

			Add(motion);
			return true;
		}

		public bool SetCameraMotion(CommonVisualStatusSet visualStatus, string[] param)
		{
			CsMotion motion = SingletonClass<MotionTable>.Instance.CreatePlaneMotion(visualStatus, param);

			if (motion == null) return false;

			SetStartStatus(visualStatus);

			Add(motion);
			return true;
		}

		public bool SetSoundMotion(SoundStatusSet soundStatus, string[] param)
		{
			CsMotion motion = SingletonClass<MotionTable>.Instance.CreateSoundMotion(soundStatus, param);

			if (motion == null) return false;

			// Adding a fade disposes each fade already in the list; those entries stay in
			// MotionList until they are removed.
			if (motion is SoundMotion_fade)
			{
				foreach (var m in MotionList)
				{
					if (m is SoundMotion_fade) m.Dispose();
				}
			}

			SetStartStatus(soundStatus);

			Add(motion);
			return true;
		}

		public bool InsertTopGraphicMotion(CommonVisualStatusSet visualStatus, string[] param)
		{
			var motion = SingletonClass<MotionTable>.Instance.CreateGraphicMotion(visualStatus, param);

			if (motion == null) return false;

			SetStartStatus(visualStatus);

			// Placed at index 0, so it is updated before the existing motions each frame.
			InsertTop(motion);
			return true;
		}

		public bool InsertTopPlaneMotion(CommonVisualStatusSet visualStatus, string[] param)
		{
			CsMotion motion = SingletonClass<MotionTable>.Instance.CreatePlaneMotion(visualStatus, param);

			if (motion == null) return false;

			SetStartStatus(visualStatus);

			InsertTop(motion);
			return true;
		}

		public bool InsertTopSoundMotion(SoundStatusSet soundStatus, string[] param)
		{
			CsMotion motion = SingletonClass<MotionTable>.Instance.CreateSoundMotion(soundStatus, param);

			if (motion == null) return false;

			SetStartStatus(soundStatus);

			InsertTop(motion);
			return true;
		}

		// -------------------------------------------------
		// モーションリストメソッド
		// -------------------------------------------------
		public void Add(CsMotion motion)
		{
			MotionList.Add(motion);
		}
		public void AddRange(IList<CsMotion> motions)
		{
			MotionList.AddRange(motions);
		}

		private void InsertTop(CsMotion motion)
		{
			MotionList.Insert(0, motion);
		}

		public void Clear()
		{
			// Iterates over a copy because Remove changes MotionList.
			CsMotion[] motions = MotionList.ToArray();

			// Targets are first reset to the start snapshot, undoing the offsets applied by the
			// last Update.
			if (targetVisualStatus != null) targetVisualStatus.Copy(startVisualStatus);
			if (targetSoundStatus != null) targetSoundStatus.Copy(startSoundStatus);

			foreach (CsMotion motion in motions)
			{
				Remove(motion);
			}

			// The snapshot is taken after the motions are disposed, so any change disposal makes
			// to the targets becomes the new start state.
			if (targetVisualStatus != null) startVisualStatus.Copy(targetVisualStatus);
			if (targetSoundStatus != null) startSoundStatus.Copy(targetSoundStatus);

			targetVisualStatus = null;
			targetSoundStatus = null;


			IsReset = true;
			IsTerminate = false;
		}
		/// <summary>
		/// Disposes and drops only motions already in the list; other motions are ignored.
		/// </summary>
		public void Remove(CsMotion motion)
		{
			if (MotionList.Contains(motion))
			{
				motion.Dispose();
				MotionList.Remove(motion);
			}
		}

		// -------------------------------------------------
		// 終了条件メソッド
		// -------------------------------------------------
		// 全モーションの終了条件を設定
		public void Terminate()
		{
			// Does nothing on an empty list; the flag reaches the motions through the next Update.
			if (MotionList.Count > 0) IsTerminate = true;
		}
		// Autoとループを除いたモーションの終了条件を設定
		public void TerminateOneshot()
		{
			// If any Continue or Loop motion is present, nothing is terminated; otherwise each Fix
			// and OneShot motion is told to end.
			if (CheckIncludeContinuation()) return;

			foreach (CsMotion motion in MotionList)
			{
				if (motion.Type == CsMotion.MotionType.Fix || motion.Type == CsMotion.MotionType.OneShot) motion.Terminate();
			}
		}

		// -------------------------------------------------
		// 終了状態取得メソッド
		// -------------------------------------------------
		// 全モーションが終了条件を満たしているか
		private bool CheckTerminate()
		{
			foreach (CsMotion motion in MotionList)
			{
				if (!motion.IsTerminate) return false;
			}

			return true;
		}
		// Autoとループを除いたモーションが終了条件を満たしているか
		private bool CheckTerminateOneshot()
		{
			// Continue and Loop motions are skipped, so a list holding only those, or an empty
			// list, counts as finished.
			foreach (CsMotion motion in MotionList)
			{
				if (motion.Type == CsMotion.MotionType.Fix || motion.Type == CsMotion.MotionType.OneShot)
				{
					if (!motion.IsTerminate) return false;
				}
			}

			return true;
		}

		// -------------------------------------------------
		// 入力された条件に当てはまるモーションが含まれているかどうかの取得メソッド
		// -------------------------------------------------
		// 継続モーション（ループとAuto）を含んでいるか
		private bool CheckIncludeContinuation()
		{
			foreach (CsMotion motion in MotionList)
			{
				if (motion.Type == CsMotion.MotionType.Continue || motion.Type == CsMotion.MotionType.Loop) return true;
			}

			return false;
		}
		// Auto以外のループモーションを含んでいるか
		private bool CheckIncludeLoop()
		{
			foreach (CsMotion motion in MotionList)
			{
				if (motion.Type == CsMotion.MotionType.Loop) return true;
			}

			return false;
		}

		private void SetStartStatus(CommonVisualStatusSet visualStatus)
		{
			// Only the first motion on an empty list records the snapshot and binds the target.
			// Later calls keep the existing start state, even when they pass a different status
			// object.
			if (MotionList.Count == 0)
			{
				startVisualStatus.Copy(visualStatus);

				targetVisualStatus = visualStatus;
			}
		}

		private void SetStartStatus(SoundStatusSet soundStatus)
		{
			if (MotionList.Count == 0)
			{
				startSoundStatus.Copy(soundStatus);

				targetSoundStatus = soundStatus;
			}
		}

		/// <summary>
		/// Overwrites the start snapshots without binding targets; a null argument leaves that
		/// snapshot unchanged.
		/// </summary>
		public void LoadStartStatus(CommonVisualStatusSet visualStatus, SoundStatusSet soundStatus)
		{
			if (visualStatus != null)
			{
				startVisualStatus.Copy(visualStatus);
			}

			if (soundStatus != null)
			{
				startSoundStatus.Copy(soundStatus);
			}
		}

		public void SetTargetStatus(CommonVisualStatusSet visualStatus, SoundStatusSet soundStatus)
		{
			targetVisualStatus = visualStatus;
			targetSoundStatus = soundStatus;
		}

		// -------------------------------------------------
		// モーションリストアップデート
		// -------------------------------------------------
		public bool Update(float timeSecond)
		{
			// An empty list returns false and leaves the targets untouched.
			if (MotionList.Count == 0) return false;

			// The tone is read from the target before the snapshot overwrites it, so the tone
			// GetUpdateTone reports survives the reset. With no visual target, it stays white.
			Color tone = Color.white;
			targetVisualStatus?.GetUpdateTone(out tone);

			startVisualStatus.SetTone(tone);
			targetVisualStatus?.Copy(startVisualStatus);
			targetSoundStatus?.Copy(startSoundStatus);

			foreach (CsMotion motion in MotionList)
			{
				// Each motion receives the request flag, not the finished state.
				motion.Update(timeSecond, isTerminate);
			}

			// When every motion has finished, Clear runs inside this same call, and the call still
			// returns true.
			if (CheckTerminate()) Clear();

			return true;
		}

		public void Copy(MotionPlayer src)
		{
			// Current motions are disposed first, then the source's list entries are appended. The
			// start snapshots and targets are not copied.
			foreach (CsMotion motion in MotionList.ToArray()) Remove(motion);
			MotionList.AddRange(src.MotionList);

			IsReset = src.IsReset;
			isTerminate = src.isTerminate;
		}

		public void ClearTerminateFlag()
		{
			// Marks the player as no longer freshly reset and withdraws any termination request,
			// both here and in each motion.
			IsReset = false;
			isTerminate = false;

			foreach (CsMotion motion in MotionList) motion.ClearTerminateFlag();
		}
	}
}
