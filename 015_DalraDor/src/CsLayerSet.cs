using UnityEngine;

namespace DalraDor
{
    public class CsLayerSet : MonoBehaviour, IKeyName
    {
        #region PROPATIES

        public string Name { get; protected set; }
        public LayerSetType LayerSetType { get; protected set; }
        public string KeyName { get; private set; }
        public CsLayer RootLayer { get { return rootLayer; } }

        #endregion

#if true
        public CsLayerSet()
        {
            LayerSetType = LayerSetType.Unknown;
        }

        protected virtual void Dispose()
        {
            rootLayer?.Dispose();
        }

        protected virtual void Awake()
        {
            rootLayer = new CsLayer();
            rootLayer.SetRootLayer(this);
        }
        protected virtual void Start()
        {

        }
        protected virtual void Update()
        {
            rootLayer?.Update();
        }
        protected virtual void OnDestroy()
        {
            Dispose();
        }

        public void UpdateKeyName(string keyName)
        {
            KeyName = keyName;
        }
#endif

#if true
        /// <summary>
        /// 世界地図操作クラスから変更
        /// </summary>
        /// <param name="area"></param>
        public virtual void OnChangeWorldMap(WorldMapArea area)
        {
            Vector3 offset = (area.Min + area.Max)/2.0f;
            offset += worldPositionOffset;
            SetWorldPosition(offset);
        }

        /// <summary>
        /// ワールド位置を設定する.
        /// </summary>
        /// <param name="pos"></param>
        private void SetWorldPosition(Vector3 pos)
        {
            if (worldPosition != pos)
            {
                TransformUtility.ChangeLocalPositionWithChildren(transform, pos);
                worldPosition = pos;
            }
        }

        /// <summary>
        /// リセット時の再生成用の処理
        /// </summary>
        public virtual void Reset()
        {
        }
#endif

#if true
        /// <summary>
        /// デフォルトの世界操作移動位置から任意にオフセットする
        /// </summary>
        /// <param name="pos"></param>
        public void SetOffsetWorldPosition(Vector3 pos)
        {
            if(worldPositionOffset == pos)
            {
                return;
            }
            Vector3 sub = pos - worldPositionOffset;

            worldPositionOffset = pos;

            pos = worldPosition + sub;
            SetWorldPosition(pos);
        }
#endif

        private Vector3 worldPositionOffset = Vector3.zero;
        private CsLayer rootLayer = null;
        private Vector3 worldPosition = new Vector2(0.0f, 0.0f);
    }
}
