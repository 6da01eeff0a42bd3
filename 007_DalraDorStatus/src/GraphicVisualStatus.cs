/*
 * Extends the visual status with a rectangle list and two flags raised when the list is assigned;
 * Copy passes the list on only when the source flagged a change, then clears that flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Status
{
	public class GraphicVisualStatus : CommonVisualStatus
	{
		/// <summary>
		/// VRAMのアップデートちぇっく
		/// </summary>
		public bool		isUpdateVram;
		/// <summary>
		/// rectangleListのアップデートちぇっく
		/// </summary>
		public bool		isUpdateRectangleList { get; protected set; } = false;
		/// <summary>
		/// 反転属性などを含んだ矩形リスト
		/// </summary>
		private List<RectInt> rectangleList;
		public List<RectInt>	RectangleList
		{
			get { return this.rectangleList; }
			set { this.isUpdateVram = true; this.isUpdateRectangleList = true; this.rectangleList = value; }
		}

		public override void Initialize()
		{
			base.Initialize();
			// Because the base constructor calls Initialize, a new instance starts with both flags
			// true.
			this.RectangleList = new List<RectInt>();
		}
		
		public override void Copy(CsStatus sourceStatus)
		{
			base.Copy((sourceStatus));

			var source = sourceStatus as GraphicVisualStatus;
			if(source != null)
			{
				if(source.isUpdateRectangleList == true)
				{
					// Copies into a new list so later edits to the source list do not show up
					// here; assigning through the setter raises this status's own flags.
					this.RectangleList = new List<RectInt>(source.RectangleList);
					source.isUpdateRectangleList = false;
				}
			}
		}
	}
}
