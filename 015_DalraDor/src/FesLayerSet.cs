using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// フェスに於ける CsLayerSet で、処理上違うのでクラスを分けた.
    /// </summary>
    public class FesLayerSet : CsLayerSet
    {
        #region PROPATIES

        public CsMask TransitionMask { get; private set; }

        #endregion
#if true
        public FesLayerSet()
        {
            LayerSetType = LayerSetType.Visual2D;
            Name = "Fes";
        }
            
        private void Initialize()
        {
            GameObject maskObject = this.gameObject.CreateChild(null);
            TransitionMask = maskObject.AddComponent<CsMask>();
            TransitionMask.Initialize(this);
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }
        protected override void Start()
        {
            base.Start();
        }
        protected override void Update()
        {
            base.Update();
        }
#endif
    }
}
