/*
 * Camera visual status and its old/new pair; both only defer to CommonVisualStatus and
 * CommonVisualStatusSet, so a camera uses the same fields and change detection as other visuals.
 */
using UnityEngine;

namespace DalraDor.Status
{
	public class CameraVisualStatus : CommonVisualStatus
	{
		public override void Initialize()
		{
			base.Initialize();
		}

		public override void Copy(CsStatus sourceStatus)
		{
			base.Copy((sourceStatus));
		}
	}

	public class CameraVisualStatusSet : CommonVisualStatusSet
	{
		public CameraVisualStatus newCameraStatus { get { return this.newVisualStatus as CameraVisualStatus; } }
		public CameraVisualStatus oldCameraStatus { get { return this.oldVisualStatus as CameraVisualStatus; } }

		public CameraVisualStatusSet()
		{
			statusType = StatusType.Plane;

			// Only old and new are replaced, so defaultVisualStatus stays the plain
			// CommonVisualStatus made by the base constructor.
			oldVisualStatus = new CameraVisualStatus();
			newVisualStatus = new CameraVisualStatus();
		}
	}
}
