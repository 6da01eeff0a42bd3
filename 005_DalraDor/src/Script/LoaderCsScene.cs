/*
 * Script loader that reads from the "SCENE" file tag, with a LabelManager over the same tag.
 */
using DalraDor.File;

using UnityEngine;

using DalraDor.Utility;

namespace DalraDor.Script
{
	public class LoaderCsScene : ScriptLoader
	{
		protected override void Initialize()
		{
			this.FileTag = new FileTag("SCENE", "");
			this.LabelManager = new LabelManager(FileTag);
		}
	}
}
