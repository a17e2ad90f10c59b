// Stand-in for the Unity engine's 2D physics queries: circle and box colliders of active objects (world
// transform, layer masks), Raycast, CircleCast, OverlapPoint, OverlapCircleAll; layers; Rigidbody2D (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Each query collects the enabled colliders of active objects on the mask at call time and
	/// reads their shapes straight from the transform hierarchy, so a move is seen at once; a
	/// circle or ray is swept in each collider's own rotated frame and hits are sorted nearest
	/// first, with only circle and box colliders defined, unlike Unity, which also has polygon,
	/// edge and capsule colliders.
	/// </summary>
	public abstract class Collider2D : Behaviour {
		public Vector2 offset { get; set; }
		public bool isTrigger { get; set; }

		/// <summary>Shape in its own frame: world center, half extents (x = radius for circles), world rotation.</summary>
		internal Vector2 Center => transform.TransformPoint(offset);
		internal float Angle => transform.WorldZ * Mathf.Deg2Rad;
		/// <summary>The point of the shape nearest to p, in the shape's frame (p given in that frame).</summary>
		internal abstract Vector2 Closest(Vector2 p);
		internal abstract bool Sweep(Vector2 p, Vector2 v, float r, out float t, out Vector2 normal);

		internal Vector2 ToLocal(Vector2 w) => Rot(w - Center, -Angle);
		internal Vector2 ToWorld(Vector2 l) => Rot(l, Angle) + Center;
		internal static Vector2 Rot(Vector2 v, float a) {
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			return new Vector2(c * v.x - s * v.y, s * v.x + c * v.y);
		}
		/// <summary>Ray against a circle of radius rr centred at the origin of the frame.</summary>
		internal static bool RayCircle(Vector2 p, Vector2 v, float rr, out float t) {
			float b = Vector2.Dot(p, v), c = p.sqrMagnitude - rr * rr, disc = b * b - c;
			t = -b - (float)Math.Sqrt(Math.Max(disc, 0));
			return disc >= 0 && t >= 0;
		}
	}

	public sealed class CircleCollider2D : Collider2D {
		public float radius { get; set; } = 0.5f;
		float R { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
		internal override Vector2 Closest(Vector2 p) => p.magnitude <= R ? p : p.normalized * R;
		internal override bool Sweep(Vector2 p, Vector2 v, float r, out float t, out Vector2 normal) {
			bool hit = RayCircle(p, v, R + r, out t);
			normal = (p + v * t).normalized;
			return hit;
		}
	}

	public sealed class BoxCollider2D : Collider2D {
		public Vector2 size { get; set; } = new Vector2(1, 1);
		Vector2 H { get { Vector3 s = transform.lossyScale; return new Vector2(size.x * Math.Abs(s.x) / 2, size.y * Math.Abs(s.y) / 2); } }
		internal override Vector2 Closest(Vector2 p) { Vector2 h = H; return new Vector2(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y)); }
		/// <summary>Slabs of the box grown by r; in a corner region the corner's circle of radius r decides.</summary>
		internal override bool Sweep(Vector2 p, Vector2 v, float r, out float t, out Vector2 normal) {
			Vector2 h = H, e = new Vector2(h.x + r, h.y + r);
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			normal = default;
			for (int axis = 0; axis < 2; axis++) {
				float pa = axis == 0 ? p.x : p.y, va = axis == 0 ? v.x : v.y, ea = axis == 0 ? e.x : e.y;
				if (Math.Abs(va) < 1e-9f) { if (Math.Abs(pa) > ea) { t = 0; return false; } continue; }
				float t1 = (-ea - pa) / va, t2 = (ea - pa) / va;
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > enter) { enter = t1; normal = axis == 0 ? new Vector2(-Math.Sign(va), 0) : new Vector2(0, -Math.Sign(va)); }
				exit = Math.Min(exit, t2);
			}
			t = Math.Max(enter, 0);
			if (enter > exit || exit < 0) return false;
			Vector2 q = p + v * t;
			if (Math.Abs(q.x) > h.x && Math.Abs(q.y) > h.y) {
				Vector2 corner = new Vector2(Math.Sign(q.x) * h.x, Math.Sign(q.y) * h.y);
				if (!RayCircle(p - corner, v, r, out t)) return false;
				normal = (p + v * t - corner).normalized;
			}
			return true;
		}
	}

	/// <summary>
	/// Only holds values: nothing in this stub moves a body, checks collisionDetectionMode or
	/// reacts to isKinematic, unlike Unity, where the physics step simulates every Rigidbody2D.
	/// </summary>
	public sealed class Rigidbody2D : Component {
		public bool isKinematic { get; set; }
		public CollisionDetectionMode2D collisionDetectionMode { get; set; }
	}
	public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

	public struct RaycastHit2D {
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public Transform transform => collider ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider;
	}

	public struct ContactFilter2D {
		public bool useTriggers;
		public bool useLayerMask;
		public LayerMask layerMask;
	}

	public struct LayerMask {
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "IASO", "RASO", "LevelObjects", "RoomTrigger" };
		int mask;
		public int value { get => mask; set => mask = value; }
		public static implicit operator int(LayerMask m) => m.mask;
		public static implicit operator LayerMask(int v) => new LayerMask { mask = v };
		public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);
	}

	public static class Physics2D {
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static List<Collider2D> Colliders(int mask, bool triggers) {
			var list = new List<Collider2D>();
			foreach (GameObject g in GameObject.All)
				if (((1 << g.layer) & mask) != 0 && g.activeInHierarchy)
					foreach (Component c in g.components)
						if (c is Collider2D col && col.enabled && (triggers || !col.isTrigger)) list.Add(col);
			return list;
		}

		/// <summary>All hits of a circle of radius r (0 = ray) moving along direction, nearest first. A shape
		/// that already overlaps the start is hit at distance 0.</summary>
		static List<RaycastHit2D> Cast(Vector2 origin, float r, Vector2 direction, float distance, int mask, bool triggers) {
			var hits = new List<RaycastHit2D>();
			Vector2 d = direction.normalized;
			foreach (Collider2D c in Colliders(mask, triggers)) {
				Vector2 p = c.ToLocal(origin), v = Collider2D.Rot(d, -c.Angle), near = c.Closest(p);
				float t;
				Vector2 n;
				if ((p - near).magnitude <= r + 1e-6f) {
					t = 0;
					n = r > 0 && (p - near).sqrMagnitude > 1e-12f ? (p - near).normalized : -v;
				} else if (!c.Sweep(p, v, r, out t, out n) || t > distance) continue;
				Vector2 centre = p + v * t;
				hits.Add(new RaycastHit2D {
					collider = c, distance = t, normal = Collider2D.Rot(n, c.Angle),
					point = c.ToWorld(r > 0 ? (t > 0 ? centre - n * r : near) : centre)
				});
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			List<RaycastHit2D> hits = Cast(origin, 0, direction, distance, layerMask, true);
			return hits.Count > 0 ? hits[0] : default;
		}
		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity) {
			List<RaycastHit2D> hits = Cast(origin, 0, direction, distance, contactFilter.useLayerMask ? contactFilter.layerMask : AllLayers, contactFilter.useTriggers);
			int n = Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}
		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, layerMask, true);
			return hits.Count > 0 ? hits[0] : default;
		}
		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) {
			foreach (Collider2D c in Colliders(layerMask, true)) {
				Vector2 p = c.ToLocal(point);
				if ((p - c.Closest(p)).sqrMagnitude <= 1e-12f) return c;
			}
			return null;
		}
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) {
			return Colliders(layerMask, true).FindAll(c => { Vector2 p = c.ToLocal(point); return (p - c.Closest(p)).magnitude <= radius; }).ToArray();
		}
	}
}
