/*
 * Holds a set of layers keyed by layer ID and saves or loads them by layer name. GetLayers drops
 * layers that report IsDispose, then returns a snapshot array that ClearMotion and Cleanup
 * iterate. Saving writes each named layer into its own SaveBuffer, stored as bytes under the
 * layer's name. Loading and debug output match each saved key back to a current layer by name.
 * LayerTypeExtend decides which layer types are valid and which parent types may hold which
 * children, and creates layer instances by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalraDor
{
	using File;
	using MessagePack;

	public class LayerGroup : ISaveData
	{
		private Dictionary<CsLayerId, CsLayerBase> Layers = new Dictionary<CsLayerId, CsLayerBase>();

		public LayerGroup() { }

		//============================================================
		// Layer管理
		//============================================================
		public void Add(CsLayerBase layer)
		{
			// Adding a layer whose ID is already present replaces the earlier entry.
			Layers[layer.LayerId] = layer;
		}

		public void Remove(CsLayerBase layer)
		{
			// Layers without an ID are ignored.
			if (layer.LayerId != null)
			{
				Layers.Remove(layer.LayerId);
			}
		}

		public IList<CsLayerBase> GetLayers()
		{
			List<CsLayerId> disposeKeys = null;
			// Disposed keys are collected first and removed afterwards, because a Dictionary
			// cannot be changed while its keys are being enumerated.
			foreach (var key in Layers.Keys.Where(key => Layers[key].IsDispose))
			{
				if (disposeKeys == null)
				{
					disposeKeys = new List<CsLayerId>();
				}
				disposeKeys.Add(key);
			}
			if (disposeKeys != null)
			{
				foreach (var key in disposeKeys)
				{
					Layers.Remove(key);
				}
			}
			// Returns an array copy, so callers can dispose or remove layers while looping over
			// it.
			return Layers.Values.ToArray();
		}

		//============================================================
		// Motion
		//============================================================
		public void ClearMotion()
		{
			foreach (var layer in GetLayers())
			{
				layer.ClearMotion();
			}
		}

		//============================================================
		// 破棄
		//============================================================
		public void Cleanup()
		{
			foreach (var layer in GetLayers())
			{
				layer.Dispose();
			}
			// Each surviving layer has been disposed before the dictionary is emptied.
			Layers.Clear();
		}

		//============================================================
		// セーブ.ロード
		//============================================================
		public void OnSaveData(SaveBuffer saveBuffer)
		{
			foreach (var pair in Layers)
			{
				var layer = pair.Value;
				var name = layer.LayerName;
				// Unnamed layers are not saved. When two layers share a name, only the one written
				// last remains.
				if (string.IsNullOrEmpty(name) == false)
				{
					var bf = new SaveBuffer();
					bf.OnSaveDataProcess(layer, false);
					saveBuffer[name] = bf.ToByteArray();
				}
			}
		}

		public bool OnLoadData(SaveBuffer saveBuffer)
		{
			var result = true;
			foreach (var key in saveBuffer.Keys)
			{
				// The first layer with a matching name is used. Keys with no matching layer are
				// skipped and do not count as a failure.
				var layer = Layers.FirstOrDefault(x => x.Value.LayerName == key).Value;
				if (layer == null) { continue; }
				var bf = SaveBuffer.FromByteArray(saveBuffer[key]);
				if (bf == null)
				{
					// A buffer that cannot be decoded marks the load as failed, but the remaining
					// keys are still loaded.
					result = false;
					continue;
				}
				if (!bf.OnLoadDataProcess(layer))
				{
					result = false;
				}
			}
			return result;
		}

		public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			foreach (var key in saveBuffer.Keys)
			{
				var layer = Layers.FirstOrDefault(x => x.Value.LayerName == key).Value;
				if (layer == null) { continue; }
				var bf = SaveBuffer.FromByteArray(saveBuffer[key]);
				if (bf == null) { continue; }
				text.Add(key + ":");
				bf.OnDebugDataProcess(layer, text);
			}
		}

		public List<string> GetSavePackKeys()
		{
			return null;
		}

		public bool OnAfterLoad()
		{
			return true;
		}
	}
}

namespace DalraDor
{
	using File;

	public class LayerSetting
	{
		public string name { get; set; }

		public Vector3 position { get; set; }

		public float scale { get; set; }
	}

	public static class LayerTypeExtend
	{
		/// <summary>
		/// Child types accepted under plane-type parents; TextLayers plays the same role for
		/// NovelLayer parents.
		/// </summary>
		private static LayerType[] GraphicLayers = new LayerType[]
		{
			LayerType.Graphic,
		};

		private static LayerType[] TextLayers = new LayerType[]
		{
			LayerType.Text,
		};

		public static bool IsValid(this LayerType layerType)
		{
			switch (layerType)
			{
				case LayerType.Layer:
				case LayerType.Plane:
				case LayerType.ColorPlane:
				case LayerType.CapturePlane:
				case LayerType.Text:
				case LayerType.Graphic:
				case LayerType.Mask:
				case LayerType.Model:
				case LayerType.Camera:
					return true;
			}
			return false;
		}
		// 親になることが可能なLayerタイプ
		public static bool IsValidParent(this LayerType layerType, LayerType parentLayerType)
		{
			// Decides by the parent's type: plane-type parents take Graphic or NovelLayer
			// children, NovelLayer takes Text, Layer takes any child, and every other parent takes
			// none. A Text layer under a Plane is rejected, but under a NovelLayer it is allowed.
			switch (parentLayerType)
			{
				case LayerType.Plane:
				case LayerType.ColorPlane:
				case LayerType.CapturePlane:
				case LayerType.VideoPlane:
				case LayerType.RenderTexturePlane:
					if (Array.IndexOf(GraphicLayers, layerType) >= 0) { return true; }
					if (layerType == LayerType.NovelLayer) { return true; }
					return false;
				case LayerType.NovelLayer:
					if (Array.IndexOf(TextLayers, layerType) >= 0) { return true; }
					return false;
				case LayerType.Layer:
					return true;
			}
			return false;
		}

		public static CsLayerBase Create(this LayerType layerType)
		{
			switch (layerType)
			{
				case LayerType.Layer:
					return new CsLayer();
				case LayerType.NovelLayer:
					return new NovelLayer();
				case LayerType.Plane:
					return new CsPlane();
				case LayerType.ColorPlane:
					return new CsColorPlane();
				case LayerType.PlaneBase:
					return new CsPlaneBase();
				case LayerType.CapturePlane:
					return new CsCapturePlane();
				case LayerType.VideoPlane:
					return new CsVideoPlane();
				case LayerType.Graphic:
					return new CsGraphic();

				case LayerType.AtxGraphic:
					return new CsGraphicAtrasTexture();
				case LayerType.Camera:
				// Camera and every type without a case, including Text, Mask and Model, return
				// null, so callers must handle null.
				default:
					return null;
			}
		}
	}
}
