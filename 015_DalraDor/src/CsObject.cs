using System;
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Motion;
using DalraDor.Status;

namespace DalraDor
{
	/// <summary>
	/// Base of the objects that own a status and run motions on it (layers, sounds, relative
	/// status). The derived class says which status a motion works on; here only the motion list
	/// is kept, run and saved.
	/// </summary>
	public class CsObject : CsObjectBase, ISaveData, IDisposable
	{
		public MotionPlayer MotionPlayer { get; } = new MotionPlayer();

		protected bool isDispose = false;
		public bool IsDispose => isDispose;

		public bool IsTerminateMotion => MotionPlayer.IsTerminate;
		public bool IsTerminateOneshotMotion => MotionPlayer.IsTerminateOneshot;
		public bool IsIncludeLoop => MotionPlayer.IsIncludeLoop;
		public bool IsIncludeContinuation => MotionPlayer.IsIncludeContinuation;

		private static readonly char[] separator = { ' ' };

		public virtual void Reset()
		{
		}

		public virtual void Dispose()
		{
			// The motions end with the object; a caller that hands them on empties the list first.
			if (!isDispose)
			{
				ClearMotion();
				isDispose = true;
			}
		}

		//----- モーション -----
		public virtual bool SetMotion(string[] param)
		{
			return false;
		}

		/// <summary>
		/// Motion text such as "move 60 100 200": the name, then its parameters, split at spaces.
		/// </summary>
		public bool SetMotion(string param)
		{
			return SetMotion(param.Split(separator, StringSplitOptions.RemoveEmptyEntries));
		}

		public virtual bool InsertTopMotion(string[] param)
		{
			return false;
		}

		public virtual void InsertMotionList(List<CsMotion> list)
		{
			MotionPlayer.AddRange(list);
		}

		/// <summary>
		/// A copy, so it stays filled when this object's list is emptied or cleared.
		/// </summary>
		public List<CsMotion> GetMotionList()
		{
			return new List<CsMotion>(MotionPlayer.MotionList);
		}

		/// <summary>
		/// Drops the motions without ending them, for motions handed on to another object.
		/// </summary>
		public void EmptyMotionList()
		{
			MotionPlayer.MotionList.Clear();
		}

		/// <summary>
		/// True while there were motions to run this step.
		/// </summary>
		public virtual bool UpdateMotion(float deltaTime)
		{
			return MotionPlayer.Update(deltaTime);
		}

		public void TerminateMotion()
		{
			MotionPlayer.Terminate();
		}

		public void TerminateOneshotMotion()
		{
			MotionPlayer.TerminateOneshot();
		}

		public void ClearMotion()
		{
			MotionPlayer.Clear();
		}

		public void ClearMotionTerminate()
		{
			MotionPlayer.ClearTerminateFlag();
		}

		//----- セーブ -----
		private const string strMotion = "motion";
		private const string strType = "type";

		/// <summary>
		/// Every motion that can name its target is kept under its index with its class name
		/// beside it; the others cannot be bound again on load and are left out.
		/// </summary>
		public virtual void OnSaveData(SaveBuffer saveBuffer)
		{
			var work = new SaveBuffer();
			int index = 0;
			foreach (var motion in MotionPlayer.MotionList)
			{
				var data = motion.Serialize();
				if (data == null) continue;

				work.SetString(strType + index, motion.GetType().FullName);
				work[index++] = data;
			}
			saveBuffer[strMotion] = work.ToByteArray();
		}

		/// <summary>
		/// Replaces the running motions with the saved ones, each bound again to its target by
		/// key. False when a motion could not be restored.
		/// </summary>
		public virtual bool OnLoadData(SaveBuffer saveBuffer)
		{
			ClearMotion();

			bool result = true;
			var work = SaveBuffer.FromByteArray(saveBuffer[strMotion]);
			for (int i = 0; work?[i] != null; i++)
			{
				var motion = (Activator.CreateInstance(Type.GetType(work.GetString(strType + i))) as CsMotion)?.Deserialize(work[i]);
				if (motion == null)
				{
					result = false;
					continue;
				}
				MotionPlayer.Add(motion);
			}
			return result;
		}

		public virtual void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			text.Add("[CsObject]");
			var work = SaveBuffer.FromByteArray(saveBuffer[strMotion]);
			for (int i = 0; work?[i] != null; i++)
			{
				string name = work.GetString(strType + i);
				text.Add("motion : " + name);
				(Activator.CreateInstance(Type.GetType(name)) as CsMotion)?.DebugDeserialize(work[i], text);
			}
		}

		public virtual List<string> GetSavePackKeys()
		{
			return new List<string> { strMotion };
		}

		public virtual bool OnAfterLoad()
		{
			return true;
		}
	}
}
