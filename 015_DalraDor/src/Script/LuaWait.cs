/*
 * Wait conditions yielded from Lua coroutines: each LuaWait reports IsWaiting and may advance in
 * Update, and the base class never waits. Frame and second waits count down in Update, while the
 * motion wait only checks its layers.
 */
using DalraDor;
using DalraDor.UI;
using UnityEngine;
using MoonSharp.Interpreter;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Script
{
	#region LuaWaitObject
	[MoonSharpUserData]
	public class LuaWait
	{
		public LuaWait()
		{
		}

		public bool IsWaiting => _IsWaiting();
		public virtual void Update() { }
		protected virtual bool _IsWaiting() => false;
	}

	public class LuaWaitByFrame : LuaWait
	{
		int frameCount;

		public LuaWaitByFrame( int count )
		{
			frameCount = count;
		}

		public override void Update()
		{
			// A count of 3 keeps waiting through three Update calls; zero or negative counts never
			// wait.
			if( frameCount > 0 ) {
				frameCount--;
			}
		}

		protected override bool _IsWaiting() => frameCount > 0;
	}

	public class LuaWaitBySecond : LuaWait
	{

		double waitSecond;

		public LuaWaitBySecond( double second )
		{
			waitSecond = second;
		}


		public override void Update()
		{
			if( waitSecond > 0 ) {
				waitSecond -= Time.deltaTime;
				// Clamped so IsWaiting turns false once the time runs out, e.g. 0.01 minus a 0.016
				// frame gives 0.
				if( waitSecond < 0 ) {
					waitSecond = 0;
				}
			}
		}

		protected override bool _IsWaiting() => waitSecond > 0.0;
	}

	/// <summary>
	/// レイヤー1つを待つモノ
	/// </summary>
	public class LuaWaitByMotion : LuaWait
	{
		public readonly CsLayerBase[] TargetLayers;

		public LuaWaitByMotion( CsLayerBase layer )
		{
			TargetLayers = new[] { layer };
		}

		public LuaWaitByMotion( IEnumerable<CsLayerBase> layers )
		{
			TargetLayers = layers.ToArray();
		}

		public LuaWaitByMotion()
		{
			// With no layers given, waits on every layer of the UI container that owns the current
			// coroutine; outside such a coroutine the array is empty and IsWaiting is false at
			// once.
			if( LuaCoroutine.CurrentCoroutine is LuaCoroutine coro
				&& coro.Parent.Owner is LuaContainerUI luaUI ) {
				TargetLayers = luaUI.GetAllLayers().ToArray();
			} else {
				TargetLayers = new CsLayerBase[0];
			}
		}


		protected override bool _IsWaiting() => TargetLayers.Any( x => !x.IsTerminateMotion );
	}
	#endregion
}
