/*
 * Maps the boot path; it returns the path unchanged, and GetCurrentDataPath passes
 * Application.dataPath through it.
 */
using DalraDor;
using DalraDor.File;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using DalraDor.Input;
using DalraDor.Save;
using UnityEngine.Serialization;

namespace DalraDor
{
	// 起動処理クラス.
	public class DalraDorBoot
	{
		public static string GetBootPath( string path ) { return path; }
	}
}
