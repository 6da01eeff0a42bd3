/*
 * A layer set of the Novel type named "NovelLayerSet". Its Awake calls an Initialize with an empty
 * body, and its Start and Update only call the base.
 */
using UnityEngine;

namespace DalraDor
{
    public class NovelLayerSet : CsLayerSet
    {
        public NovelLayerSet()
        {
            LayerSetType = LayerSetType.Novel;

            this.Name = "NovelLayerSet";
        }

        protected override void Awake()
        {
            base.Awake();

            Initialize();
        }

        protected  override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        [SerializeField]
        string LayerSetName;

        void Initialize()
        {
        }
    }
}
