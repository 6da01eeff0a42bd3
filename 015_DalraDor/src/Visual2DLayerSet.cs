/*
 * Sets up the 2D layer set. On Awake, it adds a child object holding a CsMask initialized with
 * this set, which is exposed as TransitionMask.
 */
using UnityEngine;

#nullable enable

namespace DalraDor
{
	public class Visual2DLayerSet : CsLayerSet
	{
		public CsMask TransitionMask { get; private set; }

		public Visual2DLayerSet()
		{
			LayerSetType = LayerSetType.Visual2D;
			Name = "2D";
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

		private void Initialize()
		{
			var maskTarget = gameObject.CreateChild();
			TransitionMask = maskTarget.AddComponent<CsMask>();
			TransitionMask.Initialize(this);
		}
	}
}
