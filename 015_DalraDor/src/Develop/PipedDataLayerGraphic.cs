/*
 * Declares a PipedData subtype that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using DalraDor.File;
using DalraDor.Utility;

namespace DalraDor.Develop
{
	public class PipedDataLayerGraphic : PipedData
	{
	
	}
}
