/*
 * Assigns world-space rectangles to layer sets and Vrams. Each kind is registered in a slot list
 * through its own manager, and Add computes the area and hands it to the object's
 * OnChangeWorldMap. Layer sets get a screen-sized area centred on the origin with y pointing up.
 * Vrams get an area offset from the system Vram base position by their own position and size.
 */
using System.Collections.Generic;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor
{
    public struct WorldMapArea
    {
        public Vector3 Min;
        public Vector3 Max;
        public WorldMapArea(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }
    }
    public class WorldMapManager : SingletonClass<WorldMapManager>
    {
        public class WorldMapLayerSetManager : WorldMapManagerBase<CsLayerSet>
        {
            public override void UpdateMapping(CsLayerSet layerSet)
            {
                // Objects that were not registered through Add are ignored.
                var index = objectList.IndexOf(layerSet);
                if (index < 0)
                {
                    return;
                }
                var area = new WorldMapArea();
                // Example: a 1920x1080 screen gives Min (-960, 540, 0) and Max (960, -540, 0), so
                // Min is the top-left corner.
                var size = ConfigData.Instance.SystemSetting.ScreenSize / 2;
                area.Min = new Vector3(-size.x, size.y, 0.0f);
                area.Max = new Vector3(size.x, -size.y, 0.0f);
                layerSet.OnChangeWorldMap(area);
            }
        }
        public class WorldMapVramManager : WorldMapManagerBase<CsVram>
        {
            public override void UpdateMapping(CsVram vram)
            {
                var index = objectList.IndexOf(vram);
                if (index < 0)
                {
                    return;
                }

                var area = new WorldMapArea();
                var vramPosition = vram.VramPosition;
                // Example: base (0, 0), position (100, 50) and size (256, 128, 0) give Min (100,
                // -50, 0) and Max (356, -178, 0).
                area.Min = new Vector3(SystemData.Instance.VramBasePosition.x + vramPosition.x, 
                    SystemData.Instance.VramBasePosition.y - vramPosition.y, 0);
                // The size is converted through Vector3Int, so any fraction is dropped before
                // being applied to Min; the height extends downward like the Vram position.
                var vramSize = (Vector3)(Vector3Int)vram.VramSize;
                area.Max = new Vector3(area.Min.x + vramSize.x, area.Min.y - vramSize.y, area.Min.z + vramSize.z);

                vram.OnChangeWorldMap(area);
            }
        }
        public WorldMapLayerSetManager LayerSet { get; private set; } = new WorldMapLayerSetManager();
        public WorldMapVramManager Vram { get; private set; } = new WorldMapVramManager();
    }

    public class WorldMapManagerBase<T> where T : class
    {
        protected LockIndexedList<T> objectList = new LockIndexedList<T>();

        /// <summary>
        /// The mapping is computed once on Add; later changes need an explicit UpdateMapping call.
        /// </summary>
        public int Add(T obj)
        {
            var index = objectList.Set(obj);
            UpdateMapping(obj);
            return index;
        }

        public bool Remove(T obj)
        {
            return objectList.Remove(obj);
        }
        public virtual void UpdateMapping(T obj)
        {
        }
    }

    public class LockIndexedList<T> where T : class
    {
        List<T> objectList = new List<T>();
        public T this[int index]
        {
            get
            {
                try
                {
                    // Any out-of-range index yields null instead of throwing.
                    return objectList[index];
                }
                catch
                {
                }
                return null;
            }
        }

        public int IndexOf(T obj)
        {
            return objectList.IndexOf(obj);
        }

        public int Set(T obj)
        {
            // An object already present keeps its index; otherwise the first null slot is reused,
            // and only then is the list extended.
            var index = objectList.IndexOf(obj);
            if (index >= 0)
            {
                return index;
            }
            index = objectList.IndexOf(null);
            if (index >= 0)
            {
                objectList[index] = obj;
                return index;
            }

            index = objectList.Count;
            objectList.Add(obj);
            return index;
        }

        public bool Remove(T obj)
        {
            // List.Remove shifts later items down, so indices returned earlier by Set can change
            // after a removal.
            return objectList.Remove(obj);
        }
    }
}
