/*
 * Manages Lua graphic wrappers over CsGraphicMeshPacking objects, with IDs drawn from the Graphic
 * base number.
 */
using DalraDor;
using DalraDor.File;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	#region LuaGraphicManager

	[MoonSharpUserData]
	public class LuaGraphicManager : LuaManagerBase<CsGraphicMeshPacking>
	{
		public LuaGraphicManager()
		{
			SetBaseID( BaseNumber.Graphic );
		}

		public LuaGraphic create()
		{
			var obj = new CsGraphicMeshPacking();
			var res = new LuaGraphic();
			CreateObject( res, obj );
			return res;
		}

		public LuaGraphic load( string fileName, int id = 0 )
		{
			// A failed load returns null instead of the wrapper made by create, so scripts must
			// check the result for nil.
			if( create() is LuaGraphic graphic
				&& graphic.load( fileName, id ) ) {
				return graphic;
			}
			return null;
		}
	}
	#endregion
}
