/*
 * Holds planes by key ("pl N") and swaps a key's plane for another implementation while carrying
 * over its status, motions and child links. PushStatus and PopStatus snapshot every plane's
 * current status and restore it later. Saving writes one entry per plane named "key:type". Loading
 * reads that type, converts the existing plane to it, and then loads its data.
 */
using System.Collections.Generic;
using System.Linq;
using DalraDor.File;
using DalraDor.Status;

#nullable enable

namespace DalraDor
{
	public class PlaneManager : KeyManager<PlaneManager, CsPlaneBase>, ISaveData
	{
		private Dictionary<string, CommonVisualStatus> statusBuffer;

		private readonly Dictionary<LayerType, string> PlaneTypes = new Dictionary<LayerType, string>
		{
			{LayerType.Plane, "plane"},
			{LayerType.ColorPlane, "color"},
			{LayerType.VideoPlane, "video"},
            {LayerType.RenderTexturePlane, "render"},
            {LayerType.CapturePlane, "capture"},

			{LayerType.PlaneBase, "base"},
		};

		/// <summary>
		/// Runs before a key is overwritten. It gives the new plane the old plane's status and
		/// disposes the old one, and does nothing when the same instance is stored again.
		/// </summary>
		public override void BeforeOverWrite(string key, CsPlaneBase newPlane)
		{
			var oldPlane = this[key];

			if(oldPlane == newPlane)
			{
				return;
			}

			if(oldPlane != null)
			{
				newPlane.CopyStatus(oldPlane);

				oldPlane.Dispose();
			}
		}

		public string GetKeyString(int index)
		{
			if(index < 0)
			{
				// A negative index yields only the prefix, with a trailing space.
				return "pl ";
			}

			return $"pl {index}";
		}

		public void Invalidate()
		{
			foreach (var item in objectList)
			{
                if (item.Value is CsPlane plane)
                {
					plane.Invalidate();
				}
			}
		}

		public void PushStatus()
		{
			// The snapshot copies values, so later changes to the planes do not alter it.
			statusBuffer = new Dictionary<string, CommonVisualStatus>();

			foreach (var item in objectList)
			{
				string keyName = item.Key;
				CsPlaneBase visual = item.Value;

				CommonVisualStatus status = new CommonVisualStatus();
				status.Copy(visual.VisualStatusSet.Now);
				statusBuffer[keyName] = status;
			}
		}

		public void PopStatus()
		{
			// Without a prior PushStatus there is nothing to restore.
			if(statusBuffer == null)
			{
				return;
			}

			foreach (var item in objectList)
			{
				string keyName = item.Key;
				CsPlaneBase visual = item.Value;

				// Planes added after PushStatus have no snapshot and keep their status.
				if(statusBuffer.TryGetValue(keyName, out var statusBase) == false)
				{
					continue;
				}

				CsStatus status = visual.VisualStatusSet.Now;
				status.Copy(statusBase);
				// Marks the status changed so the restored values are applied.
				status.SetUpdate();
			}

			// Clearing the buffer makes a second PopStatus do nothing.
			statusBuffer = null;
		}

		public void ReplacePlane(string key, CsPlaneBase newPlane)
		{
			CsLayerBase[]? innerLayers = null;
			List<global::DalraDor.Motion.CsMotion>? motions = null;
			var oldPlane = this[key];
			if(oldPlane != null)
			{
				// Children are copied into an array first, so they can still be reached after the
				// old plane leaves the manager.
				if (oldPlane.InnerLayers.Count > 0)
				{
					innerLayers = new CsLayerBase[oldPlane.InnerLayers.Count];
					oldPlane.InnerLayers.CopyTo(innerLayers);
				}

				motions = oldPlane.GetMotionList();
				// The old plane's list is emptied, so the moved motions now belong only to the new
				// plane.
				oldPlane.EmptyMotionList();
			}

			if (motions != null)
			{
				newPlane.InsertMotionList(motions);
				newPlane.ClearMotionTerminate();
			}

			Remove(oldPlane);

			newPlane.UpdateKeyName(key);
			this[key] = newPlane;

			CsLayer root = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;
			// The new plane is attached to the default 2D root layer, not to the old plane's
			// parent.
			newPlane.SetParentLayer(root);

			if (innerLayers != null)
			{
				foreach (var child in innerLayers)
				{
					// Only CsGraphic children are relinked to the new plane.
					if (child is CsGraphic visual)
					{
						visual.SetLinkPlane(newPlane);
					}
				}
			}

			// Disposal comes last, after the motions and children have been taken over.
			oldPlane?.Dispose();
		}

		private void ChangePlane(string key, LayerType type)
		{
			var oldPlane = this[key];
			if(oldPlane == null)
			{
				return;
			}

			if(oldPlane.LayerType == type)
			{
				return;
			}

			// Conversion happens only when the old plane's status set is a PlaneVisualStatusSet,
			// and a type without a case leaves the key unchanged.
			if(oldPlane.VisualStatusSet is PlaneVisualStatusSet statusSet)
			{
				CsPlaneBase? newPlane = null;
				switch (type)
				{
					case LayerType.Plane: newPlane = new CsPlane(); break;
					case LayerType.ColorPlane: newPlane = new CsColorPlane(); break;
					case LayerType.VideoPlane: newPlane = new CsVideoPlane(); break;
					case LayerType.RenderTexturePlane: newPlane = new CsRenderTexturePlane(); break;
					case LayerType.CapturePlane: newPlane = new CsCapturePlane(); break;
                    case LayerType.PlaneBase: newPlane = new CsPlaneBase(); break;
				}

				if(newPlane == null)
				{
					return;
				}

				newPlane.UpdateKeyName(key);
				newPlane.VisualStatusSet.Copy(oldPlane.VisualStatusSet);
				newPlane.SetParentLayer(oldPlane.ParentLayer);

				this[key] = newPlane;

				oldPlane.Dispose();
			}
		}

		public void OnSaveData(SaveBuffer saveBuffer)
		{
			foreach(var key in this.Keys)
			{
				var childBuffer = new SaveBuffer();
				var plane = this[key];

				// Produces keys such as "pl 3:color".
				string str = PlaneTypes[plane.LayerType];

				childBuffer.OnSaveDataProcess(plane, false);
				saveBuffer[key + ":" + str] = childBuffer.ToByteArray();
			}
		}

		public bool OnLoadData(SaveBuffer saveBuffer)
		{
			bool result = true;

			foreach (var item in saveBuffer.DataBuffer)
			{
				var keys = item.Key.Split(':');
				// Keys with no colon or more than one colon are skipped.
				if (keys.Length != 2)
				{
					continue;
				}

				var key = keys[0];
				var type = keys[1];

				// Unknown type text falls back to the enum's default value.
				LayerType layerType = PlaneTypes.FirstOrDefault(pair => pair.Value == type).Key;

				// Only keys that already hold a plane are converted, so loading never creates
				// planes.
				ChangePlane(key, layerType);//変更。

				var targetPlane = this[key];
				if (targetPlane == null)
				{
					continue;
				}

				var childBuffer = SaveBuffer.FromByteArray(item.Value);
				if(childBuffer == null) { continue; }

				// The result is true only if every plane that was loaded succeeded.
				result &= childBuffer.OnLoadDataProcess(targetPlane);
			}

			return result;
		}

		public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			List<string> list = new List<string>(saveBuffer.DataBuffer.Keys);
			list.Sort();

			text.Add($"[PlaneManager]");
			foreach (var item in saveBuffer.DataBuffer)
			{
				var keys = item.Key.Split(':');
				if(keys.Length != 2)
				{
					continue;
				}

				var key = keys[0];
				var target = this[key];
				if(target == null)
				{
					continue;
				}

				var childBuffer = SaveBuffer.FromByteArray(item.Value);
				if(childBuffer == null) { continue; }

				text.Add(item.Key);
				childBuffer.OnDebugDataProcess(target!, text);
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
