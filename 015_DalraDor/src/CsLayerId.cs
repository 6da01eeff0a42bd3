/*
 * Gives each layer a numeric ID, with its type in the upper 16 bits and a per-type number in the
 * lower 16 bits. A static sorted registry maps each ID to its layer and is shared by every
 * instance. A new ID uses either the requested number or, when none is given, the lowest free
 * number of that type. Dispose removes the entry so the number can be reused, and the static
 * lookups filter the registry by type.
 */
using System;
using System.Collections.Generic;

namespace DalraDor
{
	public class CsLayerId
	{
		public const int UnknownId = -1;
		private const int NumberBits = 16;
		/// <summary>
		/// Catches any bit above the low 16, including the sign bit, so a number such as -1 or
		/// 70000 is rejected.
		/// </summary>
		private const int TypeMask = unchecked((int)0xFFFF0000);
		private const int NumberMask = 0xFFFF;

		public int LayerId { get => layerId; }
		public LayerType LayerType => (layerId != UnknownId) ? IdToType(layerId) : LayerType.Unknown;
		public int IdNumber => (layerId != UnknownId) ? IdToNumber(layerId) : UnknownId;

		private int layerId = UnknownId;
		private static SortedDictionary<int, CsLayerBase> EntryId
			= new SortedDictionary<int, CsLayerBase>();

		public CsLayerId(CsLayerBase layer, int idNumber = UnknownId)
		{
			var layerType = (layer != null) ? layer.LayerType : LayerType.Unknown;
			if (!layerType.IsValid())
			{
				return;
			}

			// The default number -1 makes ToId fail, which sends the constructor to SetFreeId. A
			// number given by the caller that fails, such as 65536, leaves the ID unknown.
			int freeId = ToId(layerType, idNumber);
			if (freeId == UnknownId)
			{
				if (idNumber >= 0)
				{
					return;
				}

				SetFreeId(layer);
				return;
			}

			// A clash with an existing ID leaves layerId unknown and the earlier layer
			// registered.
			if (AddId(freeId, layer))
			{
				layerId = freeId;
			}
		}

		public void SetFreeId(CsLayerBase layer)
		{
			if (layerId != UnknownId)
			{
				return;
			}

			var layerType = (layer != null) ? layer.LayerType : LayerType.Unknown;
			var idNumber = GetFreeNumber(layerType);
			var freeId = ToId(layerType, idNumber);
			if (freeId == UnknownId)
			{
				return;
			}

			// The chosen number was just found free, so AddId cannot clash here.
			layerId = freeId;
			AddId(freeId, layer);
		}

		public void Dispose()
		{
			if (layerId != UnknownId)
			{
				RemoveId(layerId);
				layerId = UnknownId;
			}
		}

		public static int ToId(LayerType layerType, int idNumber)
		{
			// upper ?32?16bit has type, lower 16bit has number.
			if ((idNumber & TypeMask) != 0)
			{
				return UnknownId;
			}
			if (!layerType.IsValid())
			{
				return UnknownId;
			}
			// For example, a type with value 2 and number 5 give (2 << 16) | 5 = 131077.
			return (int)layerType << NumberBits | idNumber;
		}

		public static (LayerType, int) FromId(int id)
		{
			return (IdToType(id), IdToNumber(id));
		}

		public static LayerType IdToType(int id)
		{
			// The shift is arithmetic, so UnknownId (-1) maps to type -1; this is why the
			// properties check for UnknownId first.
			return (LayerType)(id >> NumberBits);
		}

		public static int IdToNumber(int id)
		{
			// upper ?32?16bit has type, lower 16bit has number.
			return id & NumberMask;
		}

		private int GetFreeNumber(LayerType layerType)
		{
			// get sorted number
			var idNumbers = new List<int>();

			foreach (var kvp in EntryId)
			{
				if (IdToType(kvp.Key) == layerType)
				{
					idNumbers.Add(IdToNumber(kvp.Key));
				}
			}

			idNumbers.Sort();

			// peek number that not exist
			int freeNumber = 0;
			foreach (var idNumber in idNumbers)
			{
				if (freeNumber != idNumber) { break; }
				++freeNumber;
			}

			return freeNumber;
		}

		private bool RemoveId(int id)
		{
			return EntryId.Remove(id);
		}

		private bool AddId(int id, CsLayerBase layer)
		{
			if (ContainsId(id))
			{
				return false;
			}
			EntryId[id] = layer;
			return true;
		}

		public static void ClearId()
		{
			// Empties the registry without resetting layerId in existing instances.
			EntryId.Clear();
		}

		public static bool ContainsId(LayerType layerType, int idNumber)
		{
			return ContainsId(ToId(layerType, idNumber));
		}

		public static bool ContainsId(int id)
		{
			return EntryId.ContainsKey(id);
		}


		public static CsLayerBase GetLayer(LayerType layerType, int numberId)
		{
			int id = ToId(layerType, numberId);
			CsLayerBase layer;
			if (EntryId.TryGetValue(id, out layer))
			{
				return layer;
			}
			return null;
		}

		public static IReadOnlyDictionary<int, CsLayerBase> GetLayerDictionary(LayerType layerType)
		{
			// Keyed by number only, which is unique within one type.
			var dic = new Dictionary<int, CsLayerBase>();
			foreach (var kvp in EntryId)
			{
				if (IdToType(kvp.Key) == layerType)
				{
					dic[IdToNumber(kvp.Key)] = kvp.Value;
				}
			}
			return dic;
		}

		public static IReadOnlyDictionary<int, CsLayerBase> GetLayerDictionary(LayerType[] layerTypes)
		{
			var dic = new Dictionary<int, CsLayerBase>();
			foreach (var kvp in EntryId)
			{
				if (0 <= Array.IndexOf(layerTypes, IdToType(kvp.Key)))
				{
					// Keyed by the whole ID, as the same number stands in several types.
					dic[kvp.Key] = kvp.Value;
				}
			}
			return dic;
		}

		public static IReadOnlyList<CsLayerBase> GetLayerList(LayerType layerType)
		{
			// The list comes out in ascending ID order, because the registry is sorted.
			var list = new List<CsLayerBase>();
			foreach (var kvp in EntryId)
			{
				if (IdToType(kvp.Key) == layerType)
				{
					list.Add(kvp.Value);
				}
			}
			return list;
		}

		public static IReadOnlyList<CsLayerBase> GetLayerList(LayerType[] layerTypes)
		{
			var list = new List<CsLayerBase>();
			foreach (var kvp in EntryId)
			{
				if (0 <= Array.IndexOf(layerTypes, IdToType(kvp.Key)))
				{
					list.Add(kvp.Value);
				}
			}
			return list;
		}
	}
}
