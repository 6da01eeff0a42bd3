/*
 * Plane visual status that copies only base fields and returns one shared static default.
 */
using UnityEngine;

namespace DalraDor.Status
{
	public class PlaneVisualStatus : CommonVisualStatus
	{
		public override void Initialize()
		{
			base.Initialize();
		}

		public override void Copy(CsStatus sourceStatus)
		{
			base.Copy((sourceStatus));

			var source = sourceStatus as PlaneVisualStatus;
			if(source != null)
			{
			}
		}
		
		/// <summary>
		/// One instance is shared by every caller of GetDefaultStatus, so changing the returned
		/// object changes the default for all planes.
		/// </summary>
		private static PlaneVisualStatus DefaultPlaneVisualStatus = new PlaneVisualStatus();
		/// <summary>
		/// デフォルトのステータス
		/// </summary>
		public override CsStatus GetDefaultStatus()
		{
			return PlaneVisualStatus.DefaultPlaneVisualStatus;
		}
	}
}
