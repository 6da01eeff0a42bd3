/*
 * Exposes the root layers of the default 2D and 3D layer sets as static PyLayers. It also creates
 * new layers, each wrapping a fresh CsLayer that is attached to a parent layer, which is VISUAL2D
 * when none is given.
 */
using DalraDor;
using UnityEngine;

namespace DalraDor.Script
{
	/// <summary>
	/// Layerのインスタンス管理クラス
	/// 各種滑らかな動作を実行する
	/// </summary>
	public class PyLayerManager : PyManagerBase<CsLayer>
	{
		public PyLayerManager()
		{
			LayerSetManager layerSetManager = KeyManager<LayerSetManager, CsLayerSet>.Instance;
			VISUAL2D = GetRootLayer(layerSetManager.DefaultVisual2DLayerSet);
			VISUAL3D = GetRootLayer(layerSetManager.DefaultVisual3DLayerSet);
		}

		/// <summary>
		/// 各LayerSetのRootLayerを取得する
		/// </summary>
		/// <param name="layerSet"></param>
		/// <returns></returns>
		private PyLayer GetRootLayer(CsLayerSet layerSet)
		{
			//静的オブジェクトのため、破棄させない
			CsLayer csLayer = layerSet.RootLayer;
			PyLayer pyLayer = new PyLayer();

			// The root layers belong to their layer sets, so they are marked static before
			// registration to keep them from being disposed.
			pyLayer.SetStatic();
			CreateObject(pyLayer, csLayer);
			return pyLayer;
		}

		public PyLayer VISUAL2D { get; private set; }
		public PyLayer VISUAL3D { get; private set; }

		public PyLayer create()
		{
			return create(VISUAL2D);
		}

		public PyLayer create(PyLayer parentLayer)
		{
			var csLayer = new CsLayer();
			var pyLayer = new PyLayer();
			CreateObject(pyLayer, csLayer);
			// The parent is linked after CreateObject, through the parent's wrapped PyObject.
			csLayer.SetParentLayer(parentLayer.PyObject);
			return pyLayer;
		}
	}
}
