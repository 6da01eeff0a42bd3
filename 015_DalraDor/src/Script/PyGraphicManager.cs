/*
 * Creates script graphics, each paired through CreateObject with a new CsGraphicMeshPacking, using
 * IDs from BaseNumber.Graphic. load returns null when the new graphic's own load fails.
 */
using DalraDor;

namespace DalraDor.Script
{
	/// <summary>
	/// グラフィックの生成等、単一のオブジェクトに対する処理
	/// </summary>
	public class PyGraphicManager : PyManagerBase<CsGraphicMeshPacking>
	{
		public PyGraphicManager()
		{
			SetBaseID(BaseNumber.Graphic);
		}

		public PyGraphic create()
		{
			var csInstance = new CsGraphicMeshPacking();
			var pyInstance = new PyGraphic();
			CreateObject(pyInstance, csInstance);
			return pyInstance;
		}

		public PyGraphic load(string fileName, int id = 0)
		{
			var pyGraphic = create();
			if (pyGraphic != null && pyGraphic.load(fileName, id))
				return pyGraphic;

			return null;
		}

	}
}
