/*
 * Exposes the main script API to MoonSharp Lua as a userdata object: logging, exit requests,
 * loading other scripts, coroutines and events on the owning task, raw input, integer and string
 * flags, and yield requests for waiting. Calls that need the running task or script reach them
 * through the inherited Parent instance. Four graphic command groups and three object managers are
 * created per instance; Dispose releases the managers and leaves those properties null, so SetName
 * afterwards does nothing.
 */
using System;
using DalraDor;
using DalraDor.Value;
using DalraDor.File;
using DalraDor.UI;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	using global::DalraDor.Input;
	using Config;

	#region LuaAPI

	[MoonSharpUserData]
	public class LuaAPI : LuaApiBase
	{
		public LuaAPI( LuaInstance parent ) : base( parent )
		{
			// Each command group prefixes its controller keys with its own name, so index 1 of bg
			// addresses "bg 1"; each is given 6 as its index limit.
			bg = new LuaCommandGraphic( "bg", 6 );
			cg = new LuaCommandGraphic( "cg", 6 );
			eg = new LuaCommandGraphic( "eg", 6 );
			fg = new LuaCommandGraphic( "fg", 6 );
		}

		public LuaConfigAPI config { get; private set; } = new LuaConfigAPI();
		public bool IsExit { get; private set; }
		public int ExitCode { get; private set; }
		public LuaCommandGraphic bg { get; private set; }
		public LuaCommandGraphic cg { get; private set; }
		public LuaCommandGraphic eg { get; private set; }
		public LuaCommandGraphic fg { get; private set; }
		
		public LuaImageManager image { get; private set; } = new LuaImageManager();
		public LuaGraphicManager graphic { get; private set; } = new LuaGraphicManager();
		public LuaLayerManager layer { get; private set; } = new LuaLayerManager();

		public override void Dispose()
		{
			ReleaseObject();
		}

		/// <summary>
		/// Each manager is disposed once and then nulled, so a second call skips it; config is not
		/// touched.
		/// </summary>
		private void ReleaseObject()
		{
			if( image != null ) {
				image.Dispose();
				image = null;
			}
			if( graphic != null ) {
				graphic.Dispose();
				graphic = null;
			}
			if( layer != null ) {
				layer.Dispose();
				layer = null;
			}
		}

		internal void SetName( string name )
		{
			// The null-conditional call makes this a no-op once Dispose has run.
			layer?.SetName( name );
		}

		/// <summary>
		/// 文字列を出力
		/// </summary>
		public void log( DynValue value )
		{
			DalraDor.Log( value.ToString() );
		}

		/// <summary>
		/// 終了する
		/// </summary>
		public void exit( DynValue value )
		{
			// Non-numeric arguments, nil included, give 0, and numbers are truncated, so 2.9 gives
			// 2; this method only records the request in IsExit and ExitCode.
			var exitCode = value.Type == DataType.Number ? ( int )value.Number : 0;
			IsExit = true;
			ExitCode = exitCode;
		}

		/// <summary>
		/// 別のファイルを読み込む
		/// </summary>
		public void load( string fileName, string type = null )
		{
			// A null type defaults to "lua" before the call reaches the script manager.
			type = type ?? "lua";
			ScriptManager.Instance.LoadScript( type, fileName );
		}

		/// <summary>
		/// コルーチンを開始する
		/// </summary>
		public bool coroutine( DynValue value, params DynValue[] args )
		{
			// A non-function value returns false without starting anything; otherwise the result
			// reports whether the task returned a coroutine.
			var closure = value.Function;
			if( closure != null ) {
				return Parent.ParentTask.StartCoroutine( closure, args ) != null;
			}
			return false;
		}

		public void setEvent( string name, Closure func, int pri = 0 )
		{
			Parent.ParentTask.AddEvent( name, func, pri );
		}

		public DynValue call( string fileName, string functionName, params DynValue[] args )
		{
			// Cross-script calls from this API go under the "Flow" category, whereas LuaUI.call
			// uses "UI".
			return Parent.OtherCall( "Flow", fileName, functionName, args );
		}

		public float deltaTime()
		{
			return Time.deltaTime;
		}

		public float rand()
		{
			return UnityEngine.Random.value;
		}

		public double rand( double start, double end )
		{
			// The double bounds are narrowed to float, and Unity's float Range includes both ends.
			return UnityEngine.Random.Range( ( float )start, ( float )end );
		}
		#region RAW Input

		public void useRawInput( int buttonID )
		{
			// Registers the button ID as used on the owning task, as setupRawInputs also does
			// before reading each input.
			Parent.ParentTask.AddUseKey( buttonID );
		}

		public DynValue getRawInput( int buttonID )
		{
			// Nil is returned both when the task has no input for the ID and when the wrapper
			// cannot be turned into a Lua value.
			var input = Parent.ParentTask.GetRawInput( buttonID );
			DynValue value;
			if( input != null
				&& Parent.TryNewDynValue( new LuaInputState( input ), out value ) ) {
				return value;
			}

			return DynValue.NewNil();
		}

		/// <summary>
		/// Builds a Lua table keyed by button ID: setupRawInputs(3, 5) registers both and fills
		/// table[3] and table[5]; non-number arguments are skipped and IDs without input leave
		/// their key nil.
		/// </summary>
		public DynValue setupRawInputs( params DynValue[] args )
		{
			var self = DynValue.NewTable( Parent.Script );
			var table = self.Table;
			var task = Parent.ParentTask;

			foreach( var arg in args ) {
				if( arg.Type == DataType.Number ) {
					var id = ( int )arg.Number;
					task.AddUseKey( id );
					var input = task.GetRawInput( id );
					DynValue value;
					if( input != null
						&& Parent.TryNewDynValue( new LuaInputState( input ), out value ) ) {
						table[id] = value;
					}
				}
			}

			return self;
		}

		#endregion

		public int getFlag( int index )
		{
			var intVariable = VariableData.Instance.Data.IntVariable;
			// Casting to uint turns a negative index into a huge value, so -1 fails the same
			// bounds check as an index past Capacity; out-of-range reads give 0.
			if( ( uint )index >= intVariable.Capacity ) {
				return 0;
			}
			return intVariable[index];
		}

		public void setFlag( int index, int value )
		{
			var intVariable = VariableData.Instance.Data.IntVariable;
			// Out-of-range writes, negative indices included, are dropped without notice.
			if( ( uint )index >= intVariable.Capacity ) {
				return;
			}
			intVariable[index] = value;
		}

		/// <summary>
		/// The string-keyed overloads skip the range check and rely on the variable store's name
		/// indexer.
		/// </summary>
		public int getFlag( string index )
		{
			return VariableData.Instance.Data.IntVariable[index];
		}

		public void setFlag( string index, int value )
		{
			VariableData.Instance.Data.IntVariable[index] = value;
		}

		public string getStrFlag( int index )
		{
			var strVariable = VariableData.Instance.Data.StrVariable;
			// Same unsigned bounds check as getFlag; both an out-of-range index and a stored null
			// read as an empty string.
			if( ( uint )index >= strVariable.Capacity ) {
				return "";
			}
			return strVariable[index] ?? "";
		}

		public void setStrflag( int index, string value )
		{
			var strVariable = VariableData.Instance.Data.StrVariable;
			if( ( uint )index >= strVariable.Capacity ) {
				return;
			}
			strVariable[index] = value;
		}

		public string getStrflag( string index )
		{
			return VariableData.Instance.Data.StrVariable[index] ?? "";
		}

		public void setStrflag( string index, string value )
		{
			VariableData.Instance.Data.StrVariable[index] = value;
		}

		#region 待機系

		/// <summary>
		/// Wraps each argument as MoonSharp userdata and returns a yield request, which makes the
		/// calling Lua coroutine yield those objects; LuaUI.waitMotion builds its wait the same
		/// way.
		/// </summary>
		internal static DynValue CreateYieldReq( params object[] args )
		{
			var argLength = args.Length;
			var dynArgs = new DynValue[argLength];
			for( var i = 0; i < argLength; ++i ) {
				dynArgs[i] = UserData.Create( args[i] );
			}
			return DynValue.NewYieldReq( dynArgs );
		}

		public DynValue waitFrame( int count )
		{
			return CreateYieldReq( new LuaWaitByFrame( count ) );
		}

		public DynValue waitSecond( double second )
		{
			return CreateYieldReq( new LuaWaitBySecond( second ) );
		}

		public DynValue waitMotion( DynValue value )
		{
			// Delegates to the UI API held by the parent instance, where the value is resolved as
			// a UI table or name.
			return Parent.uiApi.waitMotion( value );
		}

		#endregion
	}

	#endregion
}
