// Plain stand-in for the Unity engine API (which cannot run here): colliders and ray casts, computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Casts rays by mapping each ray into every enabled collider's local space. Boxes use slab
	/// tests and meshes test each triangle.
	/// </summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>Distance along the ray (local space equals world distance, the direction being mapped as a vector), or null.</summary>
		internal virtual float? Hit(Vector3 origin, Vector3 dir) => null;
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override float? Hit(Vector3 o, Vector3 d)
		{
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float tmin = 0, tmax = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < lo[i] || o[i] > hi[i]) return null; continue; }
				float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
				tmin = Math.Max(tmin, Math.Min(a, b)); tmax = Math.Min(tmax, Math.Max(a, b));
				if (tmin > tmax) return null;
			}
			// A ray that starts inside the box hits at distance 0 here, while Unity's ray casts
			// don't report colliders that contain the origin.
			return tmin;
		}
	}

	public sealed class MeshCollider : Collider
	{
		public bool convex { get; set; }
		public Mesh sharedMesh { get; set; }
		internal override float? Hit(Vector3 o, Vector3 d)
		{
			if (sharedMesh == null) return null;
			var v = sharedMesh.vertices;
			var idx = sharedMesh.AllIndices.ToArray();
			float? best = null;
			for (int i = 0; i + 2 < idx.Length; i += 3)
			{
				Vector3 a = v[idx[i]], e1 = v[idx[i + 1]] - a, e2 = v[idx[i + 2]] - a, p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f) continue;
				Vector3 s = o - a, q = Vector3.Cross(s, e1);
				float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
				if (u >= 0 && w >= 0 && u + w <= 1 && t >= 0 && (best == null || t < best)) best = t;
			}
			return best;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform => collider?.transform;
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			var hits = RaycastAll(ray);
			hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			var hits = new List<RaycastHit>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled) continue;
				var t = c.transform;
				var t0 = c.Hit(t.InverseTransformPoint(ray.origin), t.InverseTransformVector(ray.direction));
				if (t0 != null) hits.Add(new RaycastHit { collider = c, distance = t0.Value, point = ray.GetPoint(t0.Value) });
			}
			return hits.ToArray();
		}
	}
}
