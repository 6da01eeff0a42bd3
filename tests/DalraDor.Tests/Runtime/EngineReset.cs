using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DalraDor.Tests.Runtime
{
	/// <summary>
	/// The engine starts once per process and its singletons keep what it set up: drop them, as a new process has none.
	/// Finalizers of the dropped layers run here, not during the next engine's frames (they remove their ids from the
	/// static layer registry). The develop server each boot starts is stopped first: the next boot listens on its port.
	/// </summary>
	static class EngineReset
	{
		public static void Fresh()
		{
			DevelopManager.Instance.End();
			// The develop events are static: an earlier boot's ScriptFlow would take a scene chosen in this one.
			new global::DalraDor.Develop.DevelopBase().EndDebug();
			PlayerLoop.Reset();
			PlayerLoop.Errors.Clear();
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.Contains("DalraDor")).SelectMany(a => a.GetTypes()))
				for (var t = type.BaseType; t != null; t = t.BaseType)
					if (t.IsGenericType && !t.ContainsGenericParameters)
						t.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
			// The UI managers and their UIProcess (bound to the LuaEventManager of its time) are statics: made anew.
			global::DalraDor.UI.UIManager.Managers.Clear();
			typeof(global::DalraDor.UI.UIManager).GetProperty("Process").SetValue(null, new global::DalraDor.UI.UIProcess());
			GC.Collect();
			GC.WaitForPendingFinalizers();
			CsLayerId.ClearId();
		}
	}
}
