/*
 * Status pair for planes, using PlaneVisualStatus for old, new and default, with typed accessors
 * that return null if those are replaced by another type.
 */
using UnityEngine;

namespace DalraDor.Status
{
	public class PlaneVisualStatusSet : CommonVisualStatusSet
	{
		public PlaneVisualStatus newPlaneStatus { get { return this.newVisualStatus as PlaneVisualStatus; } }
		public PlaneVisualStatus oldPlaneStatus { get { return this.oldVisualStatus as PlaneVisualStatus; } }

		public PlaneVisualStatusSet()
		{
			statusType = StatusType.Plane;

			oldVisualStatus = new PlaneVisualStatus();
			newVisualStatus = new PlaneVisualStatus();
			defaultVisualStatus = new PlaneVisualStatus();
		}
	}
}
