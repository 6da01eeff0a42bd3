/*
 * Plane object that drives a CsEmotePlane rather than csPlane. Initialize selects bank 0, attaches
 * the plane to the root layer, makes it csObject and applies priority. Load reads the given diff,
 * and Dispose releases the emote plane before the base cleanup.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectM2Plane : FeScriptObjectCPlane
	{
		private CsEmotePlane emotePlane = new CsEmotePlane();

		public FeScriptObjectM2Plane(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.M2PLANE;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
		}

		public override void Initialize()
		{
			emotePlane.SetBank(0);
			emotePlane.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			csObject = emotePlane;
			SetPriority();
			ApplyStatus();
		}

		public override void Dispose()
		{
			if (emotePlane != null)
			{
				emotePlane.Dispose();
				emotePlane = null;
			}
			base.Dispose();
		}

		public bool Load(string diff)
		{
			bool result = emotePlane.Load(diff);
			// The key name is taken from diff even when Load returns false.
			emotePlane.UpdateKeyName(diff);
			return result;
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}
	}
}
