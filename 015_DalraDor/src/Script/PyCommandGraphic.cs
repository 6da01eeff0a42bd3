/*
 * Forwards script commands on numbered graphic slots to GraphicController. Each slot index becomes
 * a key made of BaseKey, a space and the number, such as "cg 2", and plane indexes become "pl n".
 */
using UnityEngine;

using DalraDor;
using DalraDor.Controller;

namespace DalraDor.Script
{
	/// <summary>
	/// Graphicに対するコマンド処理
	/// </summary>
	public class PyCommandGraphic
	{
		/// <summary>
		/// The constructor replaces the default prefix, so "cg" applies only to keys built by field
		/// initialisation.
		/// </summary>
		string BaseKey = "cg";

		int IndexLimit = 6;
		GraphicController controller = SingletonClass<GraphicController>.Instance;

		public PyCommandGraphic(string key, int indexLimit = 6)
		{
			BaseKey = key;
			IndexLimit = indexLimit;
		}

		private string GetKey(int index)
		{
			return string.Format("{0} {1}", BaseKey, index);
		}

		private string GetPlaneKey(int index)
		{
			return string.Format("{0} {1}", "pl", index);
		}

		public void load(int index, string fileName)
		{
			var key = GetKey(index);
			controller.CommandLoad(key, fileName, null);
		}

		public void clear(int index)
		{
			var key = GetKey(index);
			controller.CommandClear(key);
		}

		public void motion(int index, string motionParam)
		{
			var key = GetKey(index);
			controller.CommandMotion(key, motionParam);
		}

		public void plane(int index, int planeIndex)
		{
			var key = GetKey(index);
			var plKey = GetPlaneKey(planeIndex);
			// With the key "cg", plane(1, 3) links "cg 1" to "pl 3".
			controller.CommandPl(key, plKey);
		}

		public void mode2d(int index)
		{
			var key = GetKey(index);
			controller.CommandTargetLayer2D(key);
		}

		public void mode3d(int index)
		{
			var key = GetKey(index);
			controller.CommandTargetLayer3D(key);
		}

		public void position(int index, float x, float y)
		{
			var key = GetKey(index);
			// The two-value overload wraps x and y in a VectorMask, while the three-value overload
			// passes a full Vector3.
			controller.CommandPosition(key, new VectorMask(new Vector2(x,y)));
		}

		public void position(int index, float x, float y, float z)
		{
			var key = GetKey(index);
			controller.CommandPosition(key, new Vector3(x, y, z));
		}
	}
}
