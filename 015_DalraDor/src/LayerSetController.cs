/*
 * Singleton for layer-set commands. It caches LayerSetManager.Instance when constructed, and its
 * redraw and wipe commands take an optional time that defaults to -1.
 */
using UnityEngine.Serialization;
using DalraDor.File;

namespace DalraDor
{
	// LayerSet制御クラス
	public class LayerSetController : SingletonClass<LayerSetController>
	{
		LayerSetManager layerSetManager = LayerSetManager.Instance;

		public void Initialize() { }

		public void CommandRdraw( float time = -1 )
		{
		}

		public void CommandWipe( string wipeFileName, float time = -1 )
		{
		}
	}
}
