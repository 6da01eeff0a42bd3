/*
 * Lua API for UI scripts: it loads and toggles UI containers through UIManager and resolves
 * targets inside its own container, set by SetupUI, from a name or from a UI table carrying an
 * "api" field. Resolved targets feed show, hide, motion and waitMotion, while defineObject and
 * defineButton add new objects to the container's definition and return their Lua tables.
 * setActive and the define methods use the container without a null check, so SetupUI must run
 * first.
 */
using System;
using System.Collections.Generic;
using DalraDor;
using DalraDor.UI;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	#region LuaUI

	[MoonSharpUserData]
	public class LuaUI : LuaApiBase
	{
		public LuaUI( LuaInstance parent ) : base( parent )
		{
		}

		LuaContainerUI Container;

		internal void SetupUI( LuaContainerUI container )
		{
			Container = container;
		}

		ILuaUI GetUI( string name )
		{
			// Named UI objects are tried before layers, so when an object and a layer share a name
			// the object wins.
			if( Container?.GetFromName( name ) is ILuaUI ui ) return ui;
			if( Container?.GetLayer( name ) is ILuaUI layer ) return layer;
			return null;
		}

		ILuaUI GetUI( DynValue value )
		{
			var table = value.Table;
			// A table without a LuaApiUI in its "api" field resolves to null and is not retried as
			// a name; values that are neither table nor string also give null.
			if( table != null ) {
				if( table["api"] is LuaApiUI api
					&& api.ParentUI is ILuaUI ui ) {
					return ui;
				}
				return null;
			}

			var str = value.String;
			if( str != null ) {
				return GetUI( str );
			}

			return null;
		}

		CsLayerBase GetLayer( DynValue value )
		{
			if( GetUI( value )?.Layer is CsLayerBase layer ) return layer;
			return null;
		}

		/// <summary>
		/// luaファイルでUIを読み込む
		/// </summary>
		public bool load( string name, string type = null )
		{
			type = type ?? "lua";
			var manager = UIManager.GetManager( type );
			return manager != null ? manager.Load( name ) : false;
		}

		/// <summary>
		/// 表示されているか
		/// </summary>
		public DynValue getActive( string name, string type = null )
		{
			type = type ?? "lua";
			// An unknown name or an entry that is not a UIContainer returns nil rather than false.
			if( UIManager.GetManager( type )[name] is UIContainer container ) {
				return DynValue.NewBoolean( container.IsActive );
			}
			return DynValue.NewNil();
		}

		public void setActive( bool isActive )
		{
			Container.SetActive( isActive );
		}

		public void setActive( bool isActive, string name )
		{
			// A null or empty name falls back to the container this API belongs to.
			if( string.IsNullOrEmpty( name ) ) {
				setActive( isActive );
				return;
			}

			if( UIManager.GetManager( "lua" )[name] is LuaContainerUI container ) {
				// Nothing runs when the root layer already has the requested display state, so
				// OnActive is not called for changes that would do nothing.
				if( container.RootLayer.IsDisplay == isActive ) return;
				var result = container.Task.Lua.CallFunction( "OnActive", new object[] { isActive } );
				// Only an explicit false from OnActive cancels; nil, no result or any other type
				// lets the change go through.
				if( result != null
					&& result.Type == DataType.Boolean
					&& !result.Boolean ) return; // 処理キャンセルされたら
				container.SetActive( isActive );
			}
		}

		public DynValue call( string fileName, string functionName, params DynValue[] args )
		{
			return Parent.OtherCall( "UI", fileName, functionName, args );
		}
		#region 待機系

		/// <summary>
		/// モーションが終わるまで待つ
		/// </summary>
		public DynValue waitMotion( params DynValue[] values )
		{
			var layers = new List<CsLayerBase>();
			foreach( var value in values ) {
				if( GetLayer( value ) is CsLayerBase layer ) {
					layers.Add( layer );
				}
			}

			// When no value resolves to a layer, null is returned and no wait is created.
			if( layers.Count == 0 ) return null;
			var wait = new LuaWaitByMotion( layers );
			return LuaAPI.CreateYieldReq( wait );
		}

		#endregion

		#region LuaUIContainerのAPI

		public Table get( string name )
		{
			return Container?.GetLuaTable( name );
		}

		public void show( DynValue value )
		{
			var target = GetUI( value );
			// LuaObjectUI targets are activated as well as having their layer display status set;
			// other UI kinds only get the layer status.
			if( target is LuaObjectUI obj ) {
				obj.SetActive( true );
			}
			target?.Layer?.SetStatusDisplay( true );
		}

		public void hide( DynValue value )
		{
			var target = GetUI( value );
			if( target is LuaObjectUI obj ) {
				obj.SetActive( false );
			}
			target?.Layer?.SetStatusDisplay( false );
		}

		public void motion( DynValue value, string motionString )
		{
			if( GetLayer( value ) is CsLayerBase layer ) {
				// The motion string is split on spaces with empty pieces dropped, so "move  10 20"
				// becomes three parameters.
				var motionParam = motionString.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
				layer.SetMotion( motionParam );
			}
		}

		public bool effect( DynValue value, params DynValue[] args )
		{
			var closure = value.Function;
			LuaCoroutine coro;
			// Works like LuaAPI.coroutine but marks the started coroutine as an effect; returns
			// false when value is not a function or no coroutine starts.
			if( closure != null && ( coro = Parent.ParentTask.StartCoroutine( closure, args ) ) != null ) {
				coro.SetEffect();
				return true;
			}
			return false;
		}

		public void setEvent( string name, Closure func, int pri = 0 )
		{
			Parent.ParentTask.AddEvent( name, func, pri );
		}

		public Table defineObject( string uiName, DynValue value )
		{
			return DefineUI( "object", uiName, value );
		}

		public Table defineButton( string uiName, DynValue value )
		{
			return DefineUI( "button", uiName, value );
		}

		private Table DefineUI( string uiType, string uiName, DynValue value )
		{
			if( value.Type != DataType.Table ) {
				return null;
			}

			// Parameters start as a copy of the container defaults and the Lua table overrides
			// them; a non-table value or a failed parse returns null before anything is added.
			var param = new LuaUIParam();
			param.CopyFrom( Container.DefaultParam );
			if( !param.SetFromTable( value.Table ) ) {
				return null;
			}
			var ui = AddUI( uiType, uiName, param );
			if( ui == null ) {
				return null;
			}
			Container.SetupObject( ui );
			return @get( uiName );
		}

		private IObjectUI AddUI( string uiType, string uiName, UIParam uiParam )
		{
			var define = Container.UIDefine;
			// Only "object" and "button" are recognised; any other type gives null.
			return uiType switch {
				"object" => define.AddSetupObject( uiName, uiParam ),
				"button" => define.AddSetupButton( uiName, uiParam ),
				_ => null
			};
		}
		#endregion
	}

	#endregion
}
