/*
 * Status pair for graphic objects, using GraphicVisualStatus for old, new and default, plus load,
 * file and size data kept outside the compared status.
 */
using System;
using UnityEngine;

namespace DalraDor.Status
{
	public class GraphicVisualStatusSet : CommonVisualStatusSet
	{
		public bool IsLoaded { get; set; }
		public string FileName { get; set; }
		public bool IsCreated { get; set; }
		/// <summary>
		/// Separate from the status colour written by SetColor; nothing here ties the two.
		/// </summary>
		public Color32 Color { get; set; }
		public Vector2 BoxSize { get; set; }
		public ImageFlipAttribute Attribute { get; set; }
		public bool IsManualUpdate { get; set; }

		public GraphicVisualStatus newGraphicStatus { get { return this.newVisualStatus as GraphicVisualStatus; } }
		public GraphicVisualStatus oldGraphicStatus { get { return this.oldVisualStatus as GraphicVisualStatus; } }

		public GraphicVisualStatusSet()
		{
			statusType = StatusType.Graphic;

			oldVisualStatus = new GraphicVisualStatus();
			newVisualStatus = new GraphicVisualStatus();
			defaultVisualStatus = new GraphicVisualStatus();

			// Starts empty rather than null.
			this.FileName = "";
		}
	}
}
