/*
 * Defines timed controls that move a visual status toward a target, plus the base status and
 * status-set types. A control records a start value with SetInitialStatus, then SetLerpStatus
 * interpolates from it by elapsed time scaled to Time, while SetStatus jumps straight to the
 * target. CsStatus carries the update flag that visual status setters raise and status sets clear.
 */
using System.Collections.Generic;
using UnityEngine;

#region StatusControl関連
namespace DalraDor.Status
{
	public class StatusControl
	{
		public float Time = 0;
		public bool IsRelative = false;

		public StatusControl()
		{
		}

		protected float NormalizeTime(float time)
		{
			// Zero duration or elapsed time past Time gives 1, tested before the zero-time case,
			// so a zero-duration control jumps straight to its target; with Time 2, time 0.5 gives
			// 0.25 and time 3 gives 1.
			if( float.Epsilon > Time || time > Time )	return 1f;
			if( float.Epsilon > time ) return 0f;
			return time / Time;
		}

		public virtual void SetStatus(CommonVisualStatus status){}
		public virtual void SetInitialStatus(CommonVisualStatus status){}
		public virtual void SetLerpStatus(CommonVisualStatus status, float time){}
		public virtual void AddLerpStatus(CommonVisualStatus status, float time){}
	}

	public class StatusControlPosition : StatusControl
	{
		public Vector3 AbsoluteValue { set { Value = value; IsRelative = false; } }
		public Vector3 RelativeValue { set { Value = value; IsRelative = true; } }

		/// <summary>
		/// Zero until SetInitialStatus runs, so SetLerpStatus called before it interpolates from
		/// the origin.
		/// </summary>
		private Vector3 InitialValue = Vector3.zero;
		private Vector3 Value = Vector3.zero;

		public StatusControlPosition()
		{
		}

		public override void SetStatus(CommonVisualStatus status)
		{
			status.Position = GetTargetValue(status.Position);
		}

		public override void SetInitialStatus(CommonVisualStatus status)
		{
			InitialValue = status.Position;
		}

		public override void SetLerpStatus(CommonVisualStatus status, float time)
		{
			status.Position = GetLerpValue(InitialValue, time);
		}
		
		public override void AddLerpStatus(CommonVisualStatus status, float time)
		{
			// Lerps from zero to the target for zero, which is Value times the fraction in both
			// modes; each call adds that amount again, so calls accumulate.
			status.Position += GetLerpValue(Vector3.zero, time);
		}

		public Vector3 GetTargetValue(Vector3 position)
		{
			// In relative mode the target is the start plus Value, e.g. (1,2,0) + (10,0,0) =
			// (11,2,0).
			return IsRelative ? position + Value : Value;
		}

		public virtual Vector3 GetLerpValue(Vector3 position, float time)
		{
			// E.g. start (0,0,0), relative Value (10,0,0), Time 2 and time 1 give (5,0,0).
			return Vector3.Lerp( position, GetTargetValue(position), NormalizeTime(time));
		}
	}
}
#endregion


namespace DalraDor.Status
{
	public class CsObjectBase
	{
		public CsObjectBase()
		{
		}
	}

	public class CsStatus
	{
		public CsStatus()
		{
		}

		public bool IsUpdate { get; protected set; }

		public void ResetUpdate()
		{
			this.IsUpdate = false;
		}

		public virtual CsStatus GetDefaultStatus()
		{
			return null;
		}

		public virtual void Copy(CsStatus sourceStatus)
		{
		}

		public void SetUpdate()
		{
			IsUpdate = true;
		}

		/// <summary>
		/// Vector3 is a struct, so the ref parameter is what lets the change reach the caller.
		/// </summary>
		public static void SetVectorX(ref Vector3 v, float x) { v = new Vector3(x, v.y, v.z); }
		public static void SetVectorY(ref Vector3 v, float y) { v = new Vector3(v.x, y, v.z); }
		public static void SetVectorZ(ref Vector3 v, float z) { v = new Vector3(v.x, v.y, z); }
	}

	public class CsStatusSet : DalraDor.File.ISaveData
	{
		public CsObjectBase OwnerObject;

		public CsStatus oldStatus = null;
		public CsStatus newStatus = null;

		public CsStatusSet()
		{
		}

		public virtual List<string> GetSavePackKeys()
		{
			var l = new List<string>();
			return l;
		}

		public virtual void OnSaveData(DalraDor.File.SaveBuffer saveBuffer)
		{
		}

		public virtual bool OnLoadData(DalraDor.File.SaveBuffer saveBuffer)
		{
			return true;
		}

		public virtual void OnDebugData(DalraDor.File.SaveBuffer saveBuffer, DalraDor.File.SaveDebugText text)
		{
		}

		/// <summary>
		/// ロード完了後に呼び出し
		/// </summary>
		/// <returns>ロードの成否</returns>
		public bool OnAfterLoad()
		{
			return true;
		}
	}
}
