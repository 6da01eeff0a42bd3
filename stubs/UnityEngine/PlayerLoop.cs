// Plain stand-in for the Unity engine API (which cannot run here): the player loop Unity would run, driven by a host or test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Runs what Unity's player loop runs: Awake/OnEnable on AddComponent, Start before a component's first Update,
	/// FixedUpdate / Update / coroutines / LateUpdate each frame, Destroy at the end of the frame, and Application.Quit.
	/// </summary>
	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> s_awoken = new HashSet<MonoBehaviour>(), s_started = new HashSet<MonoBehaviour>();
		static readonly List<(Object obj, float due)> s_destroy = new List<(Object, float)>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
		static bool s_quitRequested;

		// The player's runtime carries the legacy code pages (Shift-JIS is 932); .NET has them from this provider.
		static PlayerLoop() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

		/// <summary>Called at the start of each frame before any message (input devices hook in here).</summary>
		internal static event Action BeforeFrame;
		/// <summary>Called after LateUpdate where Unity would render (camera callbacks hook in here).</summary>
		internal static event Action Render;

		/// <summary>True once Application.Quit has ended the loop.</summary>
		public static bool IsQuitting { get; private set; }
		/// <summary>Exceptions thrown by messages and coroutines; Unity logs them and carries on, and so does this loop.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>Runs one frame; returns false once the application has quit.</summary>
		public static bool RunFrame(float deltaTime = 1f / 60f)
		{
			if (IsQuitting) return false;
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			BeforeFrame?.Invoke();
			while (s_posted.TryDequeue(out var posted)) try { posted(); } catch (Exception ex) { Fail(ex); }

			for (int i = 0; i < s_behaviours.Count; i++)
			{
				var b = s_behaviours[i];
				if (b.isActiveAndEnabled && s_started.Add(b) && Send(b, "Start") is IEnumerator e) b.StartCoroutine(e);
			}
			var live = s_behaviours.Where(s_started.Contains).ToArray();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "FixedUpdate");
			}
			foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "Update");
			StepCoroutines(false);
			foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "LateUpdate");
			Render?.Invoke();
			foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "OnRenderObject");
			StepCoroutines(true);

			foreach (var d in s_destroy.Where(d => d.due <= Time.time).ToArray())
			{
				s_destroy.Remove(d);
				d.obj.DestroyNow();
			}
			if (s_quitRequested)
			{
				s_quitRequested = false;
				if (Application.AllowQuit())
				{
					Broadcast("OnApplicationQuit");
					foreach (var root in Transform.s_roots.ToArray()) root.gameObject.DestroyNow();
					IsQuitting = true;
				}
			}
			return !IsQuitting;
		}

		/// <summary>Runs an action on the main loop at the start of the next frame (async completions).</summary>
		internal static void Post(Action a) => s_posted.Enqueue(a);

		internal static void RequestQuit() => s_quitRequested = true;

		/// <summary>Sends a message (e.g. OnApplicationFocus, OnApplicationPause) to every active behaviour.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (var b in s_behaviours.ToArray()) if (b.isActiveAndEnabled) Send(b, message, args);
		}

		/// <summary>Destroys every object and clears the loop's state, as a fresh scene would start.</summary>
		public static void Reset()
		{
			foreach (var root in Transform.s_roots.ToArray()) root.gameObject.DestroyNow();
			s_destroy.Clear(); s_coroutines.Clear(); s_posted.Clear(); s_behaviours.Clear(); s_awoken.Clear(); s_started.Clear();
			s_quitRequested = IsQuitting = false;
			Time.frameCount = 0; Time.time = Time.fixedTime = Time.deltaTime = 0;
		}

		/// <summary>
		/// Runs the [RuntimeInitializeOnLoadMethod] static methods of the given assemblies (all loaded ones when none are
		/// given), BeforeSceneLoad ones first; a host calls this before it builds the scene.
		/// </summary>
		public static void RunInitializeOnLoadMethods(params Assembly[] assemblies)
		{
			if (assemblies.Length == 0) assemblies = AppDomain.CurrentDomain.GetAssemblies();
			var methods = assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); } })
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.attr != null)
				.OrderByDescending(x => x.attr.loadType == RuntimeInitializeLoadType.BeforeSceneLoad);
			foreach (var (m, _) in methods.ToArray()) m.Invoke(null, null);
		}

		/// <summary>Finds a message method (any visibility) on the type or its bases.</summary>
		internal static MethodInfo FindMessage(Type type, string name)
		{
			if (s_messages.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
			return s_messages[(type, name)] = m;
		}

		static object Send(MonoBehaviour b, string name, params object[] args)
		{
			var m = FindMessage(b.GetType(), name);
			int n = m?.GetParameters().Length ?? -1;
			if (n != 0 && n != args.Length) return null;
			try { return m.Invoke(b, n == 0 ? null : args); }
			catch (TargetInvocationException ex) { Fail(ex.InnerException); return null; }
		}

		static void Fail(Exception ex) { Errors.Add(ex); Debug.LogException(ex); }

		internal static void SendToObject(GameObject go, string message)
		{
			foreach (var c in go.Components) if (c is MonoBehaviour b && b.isActiveAndEnabled) Send(b, message);
		}

		internal static void Added(Behaviour c)
		{
			if (c is not MonoBehaviour b) return;
			s_behaviours.Add(b);
			if (!b.gameObject.activeInHierarchy) return;
			s_awoken.Add(b);
			Send(b, "Awake");
			if (b.enabled && !Object.IsDead(b)) Send(b, "OnEnable");
		}

		internal static void Removed(Behaviour c, bool active)
		{
			if (c is not MonoBehaviour b) return;
			if (active && b.enabled) Send(b, "OnDisable");
			if (s_awoken.Remove(b)) Send(b, "OnDestroy");
			s_behaviours.Remove(b); s_started.Remove(b);
			StopCoroutines(b);
		}

		internal static void EnabledChanged(Behaviour c, bool enabled)
		{
			if (c is MonoBehaviour b) Send(b, enabled ? "OnEnable" : "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (var c in go.Components)
			{
				if (c is not MonoBehaviour b) continue;
				if (nowActive)
				{
					if (s_awoken.Add(b)) Send(b, "Awake");
					if (b.enabled) Send(b, "OnEnable");
				}
				else
				{
					if (b.enabled) Send(b, "OnDisable");
					StopCoroutines(b);
				}
			}
			foreach (Transform child in go.transform.Children.ToArray())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			obj.m_destroyQueued = true;
			s_destroy.Add((obj, Time.time + t));
		}

		// Coroutines: yield null (or any value) waits a frame, WaitForSeconds waits game time, WaitForEndOfFrame runs
		// after rendering, an AsyncOperation or Coroutine waits until done, a nested IEnumerator runs in place.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			if (Step(co)) s_coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var co in s_coroutines) if (co.owner == (object)owner) co.stopped = true;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (var co in s_coroutines.ToArray())
			{
				bool ready = !co.stopped && (endOfFrame || co.frame != Time.frameCount) && (co.wait is WaitForEndOfFrame) == endOfFrame && co.wait switch
				{
					WaitForSeconds => Time.time >= co.resumeAt,
					AsyncOperation op => op.isDone,
					Coroutine other => other.done || other.stopped,
					_ => true
				};
				if (co.stopped || Object.IsDead(co.owner)) { co.done = true; s_coroutines.Remove(co); }
				else if (ready && !Step(co)) s_coroutines.Remove(co);
			}
		}

		static bool Step(Coroutine co)
		{
			co.frame = Time.frameCount;
			while (co.stack.Count > 0 && !co.stopped)
			{
				var e = co.stack.Peek();
				try { if (!e.MoveNext()) { co.stack.Pop(); continue; } }
				catch (Exception ex) { Fail(ex); break; }
				if (e.Current is IEnumerator sub) { co.stack.Push(sub); continue; }
				co.wait = e.Current;
				if (co.wait is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				return true;
			}
			co.done = true;
			return false;
		}
	}
}
