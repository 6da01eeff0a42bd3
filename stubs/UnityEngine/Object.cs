// Plain stand-in for the Unity engine API (which cannot run here): objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model on plain lists: each constructed GameObject joins a global
	/// list, and each Transform sits either in the static roots list or in its parent's children.
	/// Find, FindObjectsOfType and the active-in-hierarchy checks walk those lists. Destroyed
	/// objects compare equal to null through the overloaded operators. Changes to activity or
	/// enabling, added or removed behaviours, queued destruction and coroutine starts are handed to
	/// PlayerLoop, and the Coroutine and wait classes only carry state for it.
	/// </summary>
	public class Object
	{
		static int s_nextId;
		int m_id = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed, m_destroyQueued;

		public virtual string name { get => m_name; set => m_name = value; }

		internal static bool IsDead(Object o) => o is null || o.m_destroyed;
		public static bool operator ==(Object a, Object b) => IsDead(a) ? IsDead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsDead(o);
		public override bool Equals(object o) => o is Object other ? this == other : o is null && IsDead(this);
		public override int GetHashCode() => m_id;
		public override string ToString() => $"{name} ({GetType().FullName})";

		/// <summary>Marks the object for destruction at the end of the frame (or after t seconds).</summary>
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsDead(obj) || obj.m_destroyQueued) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
			PlayerLoop.QueueDestroy(obj, t);
		}

		/// <summary>
		/// Unlike Destroy, this has no Transform check: DestroyImmediate on a Transform removes it
		/// from its game object's components, where Unity refuses with an error.
		/// </summary>
		public static void DestroyImmediate(Object obj) { if (!IsDead(obj)) obj.DestroyNow(); }

		/// <summary>Destroys at once: components get OnDisable/OnDestroy, children go too.</summary>
		internal virtual void DestroyNow() { m_destroyed = true; }

		internal virtual Object Clone()
		{
			var c = (Object)MemberwiseClone();
			c.m_id = ++s_nextId;
			c.m_destroyQueued = false;
			return c;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var c = (T)original.Clone();
			c.name = original.name + "(Clone)";
			return c;
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var go in GameObject.s_all.ToArray())
			{
				if (IsDead(go) || !go.activeInHierarchy) continue;
				if (go is T g) found.Add(g);
				foreach (var c in go.m_components) if (c is T t && !IsDead(c)) found.Add(t);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();
		internal readonly List<Component> m_components = new List<Component>();
		Transform m_transform;
		bool m_active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			Attach(m_transform);
			Transform.s_roots.Add(m_transform);
			s_all.Add(this);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => m_active;
		public bool activeInHierarchy => m_active && !m_destroyed && (m_transform.parent is null || m_transform.parent.gameObject.activeInHierarchy);

		void Attach(Component c) { c.m_gameObject = this; m_components.Add(c); }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is Transform t)
			{
				// A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
				m_transform.MoveTo(t);
				m_components.Remove(m_transform);
				m_transform = t;
				m_components.Insert(0, t);
				t.m_gameObject = this;
				return t;
			}
			Attach(c);
			if (c is Behaviour b) PlayerLoop.Added(b);
			return c;
		}

		public T GetComponent<T>() => (T)(object)m_components.FirstOrDefault(c => c is T && !IsDead(c));
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy) return default;
			var own = GetComponent<T>();
			if (own != null) return own;
			foreach (Transform child in m_transform)
			{
				var found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default;
		}
		internal IEnumerable<Component> Components => m_components.ToArray();

		public void SetActive(bool value)
		{
			if (m_active == value) return;
			bool was = activeInHierarchy;
			m_active = value;
			if (was != activeInHierarchy) PlayerLoop.ActiveChanged(this, !was);
		}

		/// <summary>Finds an active game object by name, or by a path such as "a/b".</summary>
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			foreach (var root in Transform.s_roots.ToArray())
			{
				if (IsDead(root) || !root.gameObject.activeInHierarchy) continue;
				if (parts.Length > 1)
				{
					if (root.name != parts[0]) continue;
					var t = root.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					continue;
				}
				var hit = Search(root, name);
				if (hit != null) return hit;
			}
			return null;
		}
		static GameObject Search(Transform t, string name)
		{
			if (!t.gameObject.activeInHierarchy) return null;
			if (t.name == name) return t.gameObject;
			foreach (Transform c in t) { var g = Search(c, name); if (g != null) return g; }
			return null;
		}

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			foreach (Transform child in m_transform.Children.ToArray()) child.gameObject.DestroyNow();
			bool active = activeInHierarchy;
			foreach (var c in m_components.ToArray()) c.Remove(active);
			m_transform.SetParent(null, false);
			Transform.s_roots.Remove(m_transform);
			s_all.Remove(this);
			m_destroyed = true;
		}

		internal override Object Clone() => throw new NotSupportedException("Instantiate of a GameObject is not part of this stand-in.");
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;
		public override string name { get => m_gameObject?.name; set { if (m_gameObject != null) m_gameObject.name = value; } }
		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
		public T AddComponent<T>() where T : Component => m_gameObject.AddComponent<T>();

		internal override Object Clone() => throw new NotSupportedException("Instantiate of a component is not part of this stand-in.");

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			Remove(m_gameObject.activeInHierarchy);
		}
		internal void Remove(bool active)
		{
			if (this is Behaviour b) PlayerLoop.Removed(b, active);
			m_gameObject.m_components.Remove(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;
		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_gameObject != null && m_gameObject.activeInHierarchy) PlayerLoop.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
	}

	public class Transform : Component, IEnumerable
	{
		internal static readonly List<Transform> s_roots = new List<Transform>();
		Transform m_parent;
		readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_pos, m_scale = Vector3.one;
		Quaternion m_rot = Quaternion.identity;

		internal List<Transform> Children => m_children;
		List<Transform> Siblings => m_parent is null ? s_roots : m_parent.m_children;

		internal void MoveTo(Transform t)
		{
			t.m_pos = m_pos; t.m_rot = m_rot; t.m_scale = m_scale; t.m_parent = m_parent;
			var sib = Siblings; sib[sib.IndexOf(this)] = t;
			foreach (var c in m_children) { c.m_parent = t; t.m_children.Add(c); }
			m_children.Clear();
		}

		public Vector3 localPosition { get => m_pos; set => m_pos = value; }
		public Quaternion localRotation { get => m_rot; set => m_rot = value; }
		public Vector3 localScale { get => m_scale; set => m_scale = value; }
		/// <summary>
		/// This property has only a setter here, while Unity's localEulerAngles can also be read.
		/// </summary>
		public Vector3 localEulerAngles { set => m_rot = Quaternion.Euler(value); }

		public Matrix4x4 localToWorldMatrix => (m_parent is null ? Matrix4x4.identity : m_parent.localToWorldMatrix) * Matrix4x4.TRS(m_pos, m_rot, m_scale);
		/// <summary>
		/// This multiplies scales axis by axis and ignores rotation, while Unity derives lossyScale
		/// from the world matrix. For example, a child rotated 90° about z under a parent scaled
		/// (2, 1, 1) gives (2, 1, 1) here, but in Unity it gives about (1, 2, 1).
		/// </summary>
		public Vector3 lossyScale => m_parent is null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);

		public Vector3 position
		{
			get => m_parent is null ? m_pos : m_parent.localToWorldMatrix.MultiplyPoint(m_pos);
			set
			{
				if (m_parent is null) { m_pos = value; return; }
				var s = m_parent.lossyScale;
				var p = Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
				m_pos = new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
			}
		}
		public Quaternion rotation
		{
			get => m_parent is null ? m_rot : m_parent.rotation * m_rot;
			set => m_rot = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Transform parent { get => m_parent; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (IsDead(p)) p = null;
			if (ReferenceEquals(p, m_parent)) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			bool wasActive = m_gameObject != null && m_gameObject.activeInHierarchy;
			Siblings.Remove(this);
			m_parent = p;
			Siblings.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				var ps = p is null ? Vector3.one : p.lossyScale;
				m_scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (m_gameObject != null && wasActive != m_gameObject.activeInHierarchy) PlayerLoop.ActiveChanged(m_gameObject, !wasActive);
		}

		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public void SetSiblingIndex(int index)
		{
			var sib = Siblings; sib.Remove(this);
			sib.Insert(Math.Max(0, Math.Min(index, sib.Count)), this);
		}

		/// <summary>Finds a child by name, or a descendant by a path such as "a/b".</summary>
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (var part in n.Split('/'))
			{
				cur = cur.m_children.FirstOrDefault(c => c.name == part);
				if (cur is null) return null;
			}
			return cur;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent is not null) p = m_parent.InverseTransformPoint(p);
			var l = Quaternion.Inverse(m_rot) * (p - m_pos);
			return new Vector3(Div(l.x, m_scale.x), Div(l.y, m_scale.y), Div(l.z, m_scale.z));
		}
		public Vector3 InverseTransformVector(Vector3 v)
		{
			if (m_parent is not null) v = m_parent.InverseTransformVector(v);
			var l = Quaternion.Inverse(m_rot) * v;
			return new Vector3(Div(l.x, m_scale.x), Div(l.y, m_scale.y), Div(l.z, m_scale.z));
		}

		public void Rotate(Vector3 axis, float angle) => m_rot = m_rot * Quaternion.AngleAxis(angle, axis);

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName)
		{
			var m = PlayerLoop.FindMessage(GetType(), methodName);
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool stopped, done;
		internal object wait;
		internal float resumeAt;
		internal int frame;
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class SerializeField : Attribute { }

	public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType { get; }
		public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}
}
