/*
 * Turns indexed Lua graphic commands into GraphicController calls by building string keys from a
 * base name and an index, such as "cg 2", and plane keys from "pl" and a plane index. The
 * controller is the singleton taken when the object is constructed.
 */
using DalraDor;
using DalraDor.Controller;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	[MoonSharpUserData]
	public class LuaCommandGraphic
	{
		string BaseKey = "cg";
		int IndexLimit = 6;
		GraphicController controller = GraphicController.Instance;

		public LuaCommandGraphic( string key, int indexLimit = 6 )
		{
			BaseKey = key;
			IndexLimit = indexLimit;
		}

		private string GetKey( int index )
		{
			return $"{BaseKey} {index}";
		}

		private string GetPlaneKey( int index )
		{
			// Plane keys share one "pl" prefix whatever BaseKey is, so every command group
			// addresses the same planes.
			return $"pl {index}";
		}

		public void load( int index, string fileName )
		{
			var key = GetKey( index );
			controller.CommandLoad( key, fileName, null );
		}

		public void clear( int index )
		{
			var key = GetKey( index );
			controller.CommandClear( key );
		}

		public void motion( int index, string motionParam )
		{
			var key = GetKey( index );
			controller.CommandMotion( key, motionParam );
		}

		public void plane( int index, int planeIndex )
		{
			var key = GetKey( index );
			var planeKey = GetPlaneKey( planeIndex );
			controller.CommandPl( key, planeKey );
		}

		public void mode2d( int index )
		{
			var key = GetKey( index );
			controller.CommandTargetLayer2D( key );
		}

		public void mode3d( int index )
		{
			var key = GetKey( index );
			controller.CommandTargetLayer3D( key );
		}

		public void position( int index, float x, float y )
		{
			var key = GetKey( index );
			// The two-coordinate overload wraps the point in a VectorMask, whereas the
			// three-coordinate one passes the Vector3 as is.
			controller.CommandPosition( key, new VectorMask( new Vector2( x, y ) ) );
		}

		public void position( int index, float x, float y, float z )
		{
			var key = GetKey( index );
			controller.CommandPosition( key, new Vector3( x, y, z ) );
		}
	}
}
