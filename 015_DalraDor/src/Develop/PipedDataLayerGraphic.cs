using UnityEngine;
using UnityEngine.UI;
using DalraDor.File;
using DalraDor.Utility;
using DalraDor.ImagePattern;

namespace DalraDor.Develop
{
	/// <summary>
	/// Adds no members and behaves exactly as PipedData.
	/// </summary>
	public class PipedDataLayerGraphic : PipedData
	{
	
	}
}
