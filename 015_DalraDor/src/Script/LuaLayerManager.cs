/*
 * Manages Lua layer wrappers: the constructor wraps the root layers of the default 2D and 3D layer
 * sets as static VISUAL2D and VISUAL3D, and create makes new CsLayer objects parented under a
 * given layer, VISUAL2D by default. SetName labels both roots with a "Lua : " prefix, so "title"
 * becomes "Lua : title".
 */
using DalraDor;
using DalraDor.File;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	#region LuaLayerManager

	[MoonSharpUserData]
	public class LuaLayerManager : LuaManagerBase<CsLayer>
	{
		public LuaLayerManager()
		{
			var layerSetManager = LayerSetManager.Instance;

			VISUAL2D = GetRootLayer( layerSetManager.DefaultVisual2DLayerSet );
			VISUAL3D = GetRootLayer( layerSetManager.DefaultVisual3DLayerSet );
		}

		private LuaLayer GetRootLayer( CsLayerSet layerSet )
		{
			var layerObject = layerSet.RootLayer;
			var layer = new LuaLayer();
			// Marked static before registration, since these wrap existing root layers rather than
			// layers this manager creates.
			layer.SetStatic();
			CreateObject( layer, layerObject );
			return layer;
		}

		public override void Clear()
		{
			base.Clear();
		}

		internal void SetName( string name )
		{
			name = "Lua : " + name;
			VISUAL2D.LuaObject.SetName( name );
			VISUAL3D.LuaObject.SetName( name );
		}

		public LuaLayer VISUAL2D { get; private set; }
		public LuaLayer VISUAL3D { get; private set; }

		public LuaLayer create()
		{
			return create( VISUAL2D );
		}

		public LuaLayer create( LuaLayer parentLayer )
		{
			var obj = new CsLayer();
			var res = new LuaLayer();
			CreateObject( res, obj );

			// Parenting happens after registration, and the parent argument must be non-null
			// because its LuaObject is read directly.
			obj.SetParentLayer( parentLayer.LuaObject );

			return res;
		}
	}

	#endregion
}
