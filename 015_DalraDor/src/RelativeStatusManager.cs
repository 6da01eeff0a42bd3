/*
 * Holds RelativeStatus objects by key ("cam N"), updates each of them every frame, and can
 * snapshot and restore their current statuses. Save and load write one nested buffer per key. In
 * debug mode, errors are listed under a bracketed key header.
 */
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
	public class RelativeStatusManager : KeyManager<RelativeStatusManager, RelativeStatus>, ISaveData
	{
		private Dictionary<string, CommonVisualStatus> statusBuffer;
		/// <summary>
		/// 更新。
		/// </summary>
		public void Update()
		{
			foreach (var item in objectList)
			{
				item.Value.Update();
			}
		}

		public string GetKeyString(int index)
		{
			if(index < 0)
			{
				// A negative index yields only the prefix, with a trailing space.
				return "cam ";
			}

			return $"cam {index}";
		}

		public void PushStatus()
		{
			statusBuffer = new Dictionary<string, CommonVisualStatus>();

			foreach (var item in objectList)
			{
				string keyName = item.Key;
				RelativeStatus visual = item.Value;
				
				CommonVisualStatus status = new CommonVisualStatus();
				status.Copy(visual.VisualStatusSet.Now);
				statusBuffer[keyName] = status;
			}
		}

		public void PopStatus()
		{
			// Restores the statuses from the last PushStatus. Keys without a snapshot are skipped,
			// and the buffer is then discarded, so a second call does nothing.
			if(statusBuffer == null)
			{
				return;
			}

			foreach (var item in objectList)
			{
				string keyName = item.Key;
				RelativeStatus visual = item.Value;

				if(statusBuffer.TryGetValue(keyName, out var statusBase) == false)
				{
					continue;
				}

				CsStatus status = visual.VisualStatusSet.Now;
				status.Copy(statusBase);
				status.SetUpdate();
			}

			statusBuffer = null;
		}

		public void OnSaveData(SaveBuffer saveBuffer)
		{
			foreach(var key in this.Keys)
			{
				if (saveBuffer.isDebug)
				{
					saveBuffer.AddError("[" + key + "]");
				}
				var childBuffer = new SaveBuffer();
				childBuffer.OnSaveDataProcess(this[key], false);
				saveBuffer[key] = childBuffer.ToByteArray();
				// A child's errors are copied, indented, under its key header.
				if(saveBuffer.isDebug && childBuffer.IsError)
				{
					saveBuffer.AddErrorWithIndent(childBuffer.Errors);
				}
			}
		}

		public bool OnLoadData(SaveBuffer saveBuffer)
		{
			bool result = true;

			// Only keys already in the manager are loaded. A key whose saved data is missing is
			// skipped.
			foreach(var key in this.Keys)
			{
				saveBuffer.DebugKey(key);
				var childBuffer = SaveBuffer.FromByteArray(saveBuffer[key]);

				if(childBuffer != null)
				{
					var target = this[key];
					target.GetSavePackKeys();
					result &= childBuffer.OnLoadDataProcess(target);
					saveBuffer.DebugError(childBuffer);
				}
			}

			return result;
		}

		public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			List<string> list = new List<string>(this.Keys);
			list.Sort();

			text.Add($"[RelativeStatusManager]");
			foreach(var key in list)
			{
				var childBuffer = SaveBuffer.FromByteArray(saveBuffer[key]);
				if(childBuffer != null)
				{
					text.Add($"{key}:");
					childBuffer.OnDebugDataProcess(this[key], text);
				}
			}
		}

		public List<string>? GetSavePackKeys()
		{
			//何もしない。
			return null;
		}

		public bool OnAfterLoad()
		{
			//読み込み終了。
			return true;
		}
	}
}
