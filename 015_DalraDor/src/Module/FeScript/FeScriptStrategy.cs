/*
 * Holds three small state records used while a script runs: ExitStatus records why a run ended,
 * KeySkipStatus turns a skip mode plus per-frame input into a skipping flag, and WaitStatus
 * describes what the script waits on and counts elapsed time against a limit. KeySkipStatus does
 * nothing until Set picks a mode other than None, after which CheckSkip is meant to be called each
 * frame. Each WaitStatus Set variant overwrites kind, time, parameters and object list together,
 * so stale values from an earlier wait never mix with a new one. Backup and Restore build new
 * array and list containers, though the FeScriptObject entries themselves are shared references.
 */
using System;
using System.Collections.Generic;
using DalraDor.Value;
using DalraDor.Script;

namespace DalraDor.Module.FeScript
{
	public class ExitStatus
	{
		public enum StatusType
		{
			None,
			NothingScene,
		}
		public StatusType Status { get; private set; }
		public bool IsNone { get { return (Status == StatusType.None); } }
		//-------------------------------------------------------------------
		public ExitStatus()
		{
			Clear();
		}
		public ExitStatus(StatusType type)
		{
			Status = type;
		}

		public void Clear()
		{
			Status = StatusType.None;
		}
		public void Set(StatusType type)
		{
			Status = type;
		}

		/// <summary>
		/// The clone is created as a plain ExitStatus and filled through its own CopyMember, so
		/// only Status is copied even when this is called on a subclass.
		/// </summary>
		public virtual ExitStatus Clone()
		{
			ExitStatus status = new ExitStatus();
			status.CopyMember(this);
			return status;
		}

		protected virtual void CopyMember(ExitStatus src)
		{
			Status = src.Status;
		}
	}

	public class KeySkipStatus
	{
		public enum SkipMode
		{
			None,
			On,
			Ctrl,
		}

		//-------------------------------------------------------------------
		private SkipMode skipMode = SkipMode.None;

		/// <summary>
		/// Skipping is driven by input in CheckSkip, while enterSkip is raised only by EnterSkip
		/// and is left alone by CheckSkip, so IsSkipping stays true until StopSkip or Reset clears
		/// it.
		/// </summary>
		private bool Skipping = false;
		private bool enterSkip = false;

		//-------------------------------------------------------------------
		public void Set(SkipMode mode)
		{
			skipMode = mode;
			// Choosing None also clears both skip flags, so leaving skip mode ends any skip in
			// progress.
			if (skipMode == SkipMode.None) Reset();
		}

		public SkipMode Get()
		{
			return skipMode;
		}

		//-------------------------------------------------------------------
		public void EnterSkip()
		{
			enterSkip = true;
		}
		public void StopSkip()
		{
			enterSkip = false;
			Skipping = false;
		}

		//-------------------------------------------------------------------
		public bool IsSkipping()
		{
			return (Skipping || enterSkip);
		}

		//-------------------------------------------------------------------
		public void Reset()
		{
			skipMode = SkipMode.None;
			Skipping = false;
			enterSkip = false;
		}

		//-------------------------------------------------------------------
		public void CheckSkip()
		{
			if (skipMode == SkipMode.None) return;

			bool ctrl = SingletonMonoBehaviour<Cs2InputManager>.Instance.IsAction(InputTable.KEY.SkipForce);

			bool enter = SingletonMonoBehaviour<Cs2InputManager>.Instance.IsAction(InputTable.KEY.Decide);
			enter |= SingletonMonoBehaviour<Cs2InputManager>.Instance.IsAction(InputTable.KEY.DecideMouse);

			// In Ctrl mode the flag mirrors the force-skip action on every call: true while it
			// reports active, false otherwise.
			if (skipMode == SkipMode.Ctrl)
			{
				if (ctrl)
				{
					Skipping = true;
				}
				else
				{
					Skipping = false;
				}
			}
			// In On mode the decide, mouse-decide or force-skip action latches Skipping on;
			// nothing in CheckSkip clears it in this mode, so it stays on until StopSkip, Reset or
			// Set(None).
			if (skipMode == SkipMode.On && (enter | ctrl))
			{
				Skipping = true;
			}
		}
	}

	public class WaitStatus
	{
		public enum StatusType
		{
			None,
			WaitTime,
			Effect,
			Object,
			Break,
			Key,
		}
		//-------------------------------------------------------------------
		//	パブリック状態参照
		//-------------------------------------------------------------------
		public StatusType Status { get; private set; }
		public bool IsNone { get { return (Status == StatusType.None); } }
		public float WaitTime { get; private set; }
		/// <summary>
		/// PassTime is reset only by Clear, not by the Set variants, and CopyMember does not copy
		/// it, so a Backup starts at zero while Restore keeps the current count.
		/// </summary>
		public float PassTime { get; set; }
		//-------------------------------------------------------------------
		public string[] Param { get; private set; }
		//-------------------------------------------------------------------
		public List<FeScriptObject> objectList { get; private set; }

		//-------------------------------------------------------------------
		public WaitStatus()
		{
			Clear();
		}
		public WaitStatus(StatusType type, float time = 0.0f)
		{
			Set(type, time);
		}
		public WaitStatus(float time)
		{
			SetTime(time);
		}
		public WaitStatus(List<FeScriptObject> objects)
		{
			Set(StatusType.Object, objects);
		}

		public void Clear()
		{
			Status = StatusType.None;
			WaitTime = 0.0f;
			Param = null;
			objectList = null;
			PassTime = 0.0f;
		}
		public void Set(StatusType type, float time = 0.0f)
		{
			Status = type;
			WaitTime = time;
			Param = null;
			objectList = null;
		}
		public void Set(StatusType type, List<FeScriptObject> objects)
		{
			Status = type;
			WaitTime = 0.0f;
			Param = null;
			objectList = objects;
		}
		public void SetTime(float time)
		{
			Status = StatusType.WaitTime;
			WaitTime = time;
			Param = null;
			objectList = null;
		}
		/// <summary>
		/// Set and SetTime null out Param, so parameters must be attached after the wait kind is
		/// chosen.
		/// </summary>
		public void SetParam(string[] param)
		{
			Param = param;
		}

		public virtual WaitStatus Backup()
		{
			WaitStatus status = new WaitStatus();
			status.CopyMember(this);
			return status;
		}
		public virtual void Restore(WaitStatus status)
		{
			CopyMember(status);
		}

		/// <summary>
		/// New containers are built for Param and objectList so later changes to one status's array
		/// or list do not show up in the other.
		/// </summary>
		protected virtual void CopyMember(WaitStatus src)
		{
			Status = src.Status;
			WaitTime = src.WaitTime;
			if (src.Param == null)
			{
				Param = null;
			}
			else
			{
				Param = new string[src.Param.Length];
				src.Param.CopyTo(Param, 0);
			}
			if (src.objectList == null)
			{
				objectList = null;
			}
			else
			{
				objectList = new List<FeScriptObject>(src.objectList);
			}
		}

		/// <summary>
		/// Adds the frame time and reports completion once the total reaches WaitTime; with
		/// WaitTime 1.0 and steps of 0.4 it returns false, false, then true at 1.2, and a WaitTime
		/// of 0 completes on the first call.
		/// </summary>
		public bool Pass(float time)
		{
			PassTime += time;
			return (WaitTime <= PassTime)? true: false;
		}
	}
}
