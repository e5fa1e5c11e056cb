// Stand-in for UnityEngine's 3D physics (engine not available here), plainly: forces and impulses added to a Rigidbody
// accumulate and apply in the next fixed step; overlapping collider boxes (as turned) raise trigger and collision
// messages; a body resting on a static collider has friction; raycasts against the boxes' bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

	public class Rigidbody : Component
	{
		Vector3 force, impulse, torque, angularVelocity;
		public Vector3 velocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public float drag { get; set; }
		public Vector3 centerOfMass { get; set; }
		/// <summary>
		/// Unity computes centerOfMass and inertiaTensor from the attached colliders and the mass.
		/// This stub keeps a zero centre and a fixed (1,1,1) tensor until they are set, and it
		/// divides world-space torque by the tensor directly.
		/// </summary>
		public Vector3 inertiaTensor { get; set; } = Vector3.one;
		Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: force += f; break;
				case ForceMode.Acceleration: force += f * mass; break;
				default: impulse += f; break;
			}
		}
		public void AddTorque(Vector3 t) => torque += t;
		public void AddForceAtPosition(Vector3 f, Vector3 position) { force += f; torque += Vector3.Cross(position - worldCenterOfMass, f); }
		public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));
		static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

		internal void Integrate(float dt)
		{
			if (!isKinematic)
			{
				velocity = (velocity + impulse / mass + (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt) / (1f + drag * dt);
				// Unity exposes this as a settable angularDrag on Rigidbody. Here the 0.05 is
				// fixed and cannot be changed.
				angularVelocity = (angularVelocity + Div(torque, inertiaTensor) * dt) * (1f - 0.05f * dt); // Unity's default angular drag
				transform.position += velocity * dt;
				float w = angularVelocity.magnitude;
				if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
			}
			force = impulse = torque = Vector3.zero;
		}
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction { get; set; } = 0.6f;
		public float staticFriction { get; set; } = 0.6f;
	}

	public abstract class Collider : Component
	{
		PhysicMaterial mat;
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial material => mat ??= new PhysicMaterial();
		internal Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
		/// <summary>The world box around the collider's local box.</summary>
		public Bounds bounds
		{
			get
			{
				var local = LocalBox();
				float[] lo = { float.MaxValue, float.MaxValue, float.MaxValue }, hi = { float.MinValue, float.MinValue, float.MinValue };
				var e = local.extents;
				for (int i = 0; i < 8; i++)
				{
					var p = Physics.A(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
					for (int k = 0; k < 3; k++) { lo[k] = Math.Min(lo[k], p[k]); hi[k] = Math.Max(hi[k], p[k]); }
				}
				Vector3 min = Physics.V(lo), max = Physics.V(hi);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
		internal abstract Bounds LocalBox();
		// The collider's box in the world: its center and the three half-extent vectors along its own axes.
		internal Vector3[] WorldBox()
		{
			var local = LocalBox();
			var e = local.extents;
			return new[] { transform.TransformPoint(local.center), transform.TransformVector(new Vector3(e.x, 0, 0)),
				transform.TransformVector(new Vector3(0, e.y, 0)), transform.TransformVector(new Vector3(0, 0, e.z)) };
		}
		/// <summary>
		/// Unity returns the nearest point on the collider's real shape. This stub clamps to the
		/// world axis-aligned bounds, so for a turned box or a capsule the result can lie outside
		/// the collider.
		/// </summary>
		public Vector3 ClosestPoint(Vector3 position)
		{
			var b = bounds;
			return new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
		}
		internal bool Live => enabled && !dead && go.activeInHierarchy;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBox() => new Bounds(center, size);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>The capsule's axis: 0 = X, 1 = Y, 2 = Z.</summary>
		public int direction { get; set; } = 1;
		/// <summary>
		/// The capsule becomes its enclosing box in every test here (bounds, overlap, raycast). Its
		/// rounded ends can therefore touch and be hit where Unity's capsule would not.
		/// </summary>
		internal override Bounds LocalBox()
		{
			var s = Physics.A(Vector3.one * radius * 2);
			s[direction] = Mathf.Max(height, radius * 2);
			return new Bounds(center, Physics.V(s));
		}
	}

	public class Collider2D : Behaviour { }

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float separation { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody => collider.attachedRigidbody;
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}

	/// <summary>
	/// An empty struct here. Unity's Ray carries an origin and a direction and has a constructor
	/// taking both.
	/// </summary>
	public struct Ray { }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public struct LayerMask
	{
		static readonly List<string> names = new List<string>();
		public int value { get; set; }
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
		static List<string> Names
		{
			get
			{
				if (names.Count == 0) names.AddRange(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" });
				return names;
			}
		}
		/// <summary>The project's own layers are numbered from 8 in the order they are first named.</summary>
		public static int NameToLayer(string layerName)
		{
			int i = Names.IndexOf(layerName);
			if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
			// Unity's NameToLayer returns -1 for any name not defined in the project. This stub
			// instead adds the unknown name as the next free layer, until 32 names exist.
			if (Names.Count == 32) return -1;
			Names.Add(layerName);
			return Names.Count - 1;
		}
		public static string LayerToName(int layer) => layer >= 0 && layer < Names.Count ? Names[layer] : "";
		internal static void Reset() => names.Clear();
	}

	public static class Physics
	{
		/// <summary>
		/// In Unity, Physics.gravity is a public, settable property. Here it is internal and fixed,
		/// so scripts cannot read or change it.
		/// </summary>
		internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

		/// <summary>The layer collision matrix of the project settings.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { ignoredLayers.Add((layer1, layer2)); ignoredLayers.Add((layer2, layer1)); }
			else { ignoredLayers.Remove((layer1, layer2)); ignoredLayers.Remove((layer2, layer1)); }
		}

		/// <summary>The nearest collider box (triggers included, as Unity's default) hit within maxDistance.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			var d = direction.normalized;
			bool found = false;
			foreach (var c in colliders.ToArray())
			{
				if (!c.Live || (layerMask & (1 << c.go.layer)) == 0) continue;
				// The ray is tested against each collider's world bounds, so a turned box is hit
				// in its empty corners. A ray starting inside a collider also hits it at distance
				// 0, whereas Unity tests the real shape and does not report colliders the ray
				// starts inside.
				if (Hit(c.bounds, origin, d, out float t, out var n) && t <= maxDistance && (!found || t < hitInfo.distance))
				{
					hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
					found = true;
				}
			}
			return found;
		}

		// Ray against an axis-aligned box (slabs); a ray starting inside reports distance 0.
		internal static float[] A(Vector3 v) => new[] { v.x, v.y, v.z };
		internal static Vector3 V(float[] a) => new Vector3(a[0], a[1], a[2]);
		static Vector3 Axis(int i, float sign) { var a = new float[3]; a[i] = sign; return V(a); }
		static bool Hit(Bounds box, Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			float tmin = 0, tmax = float.PositiveInfinity;
			float[] o = A(origin), d = A(dir), min = A(box.min), max = A(box.max);
			normal = -dir;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < min[i] || o[i] > max[i]) { t = 0; return false; }
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				float sign = -1;
				if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1; }
				if (t1 > tmin) { tmin = t1; normal = Axis(i, sign); }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) { t = 0; return false; }
			}
			t = tmin;
			return true;
		}

		internal static void Step(float dt)
		{
			colliders.RemoveAll(c => c.dead);
			bodies.RemoveAll(b => b.dead);
			foreach (var b in bodies.ToArray()) if (!b.dead && b.go.activeInHierarchy) b.Integrate(dt);
			var now = new HashSet<(Collider, Collider)>();
			var live = colliders.FindAll(c => c.Live);
			var rbs = live.ConvertAll(c => c.attachedRigidbody);
			var boxes = live.ConvertAll(c => c.bounds);
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					Rigidbody ra = rbs[i], rb = rbs[j];
					if ((ra is null && rb is null) || ReferenceEquals(ra, rb) || !Overlap(boxes[i], boxes[j]) || !Touch(a, b) || !a.Live || !b.Live || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && (ra is null || ra.isKinematic) && (rb is null || rb.isKinematic)) continue;
					now.Add((a, b));
					// Rest is the only collision response in this stub: a dynamic body that meets
					// a static collider is pushed up onto it. Two dynamic bodies, a kinematic and
					// a dynamic body, or a body meeting a static collider from the side just
					// overlap and get messages, whereas Unity separates every non-trigger pair
					// involving a dynamic body.
					if (!trigger && (ra is null) != (rb is null)) Rest(ra ?? rb, ra is null ? a : b, ra is null ? b : a, ra is null ? boxes[i] : boxes[j], ra is null ? boxes[j] : boxes[i]);
					Contact(a, b, trigger, touching.Contains((a, b)) ? "Stay" : "Enter");
				}
			foreach (var p in touching)
				if (!now.Contains(p) && p.Item1.Live && p.Item2.Live) Contact(p.Item1, p.Item2, p.Item1.isTrigger || p.Item2.isTrigger, "Exit");
			touching = now;
		}
		static void Contact(Collider a, Collider b, bool trigger, string phase)
		{
			if (trigger)
			{
				Tell(a, "OnTrigger" + phase, b);
				Tell(b, "OnTrigger" + phase, a);
				return;
			}
			Tell(a, "OnCollision" + phase, MakeCollision(a, b));
			Tell(b, "OnCollision" + phase, MakeCollision(b, a));
		}
		// A body coming down onto a static collider stops on its top (the road holds a crashed car up), and friction
		// slows its sliding: the push that stopped its fall times the friction of the two materials (averaged, Unity's
		// default combine).
		static void Rest(Rigidbody body, Collider groundCollider, Collider bodyCollider, Bounds ground, Bounds box)
		{
			if (body.isKinematic || body.velocity.y > 0 || box.min.y < ground.max.y - 0.5f) return;
			body.transform.position += new Vector3(0, ground.max.y - box.min.y, 0);
			var slide = new Vector3(body.velocity.x, 0, body.velocity.z);
			float slowed = -body.velocity.y * (groundCollider.material.dynamicFriction + bodyCollider.material.dynamicFriction) * 0.5f;
			body.velocity = slide.magnitude <= slowed ? Vector3.zero : slide - slide.normalized * slowed;
		}
		// The two boxes as they are turned (separating axes): a turned car's world box is wider than the car.
		static bool Touch(Collider a, Collider b)
		{
			Vector3[] p = a.WorldBox(), q = b.WorldBox();
			var axes = new List<Vector3>();
			for (int i = 1; i < 4; i++) { axes.Add(p[i]); axes.Add(q[i]); for (int j = 1; j < 4; j++) axes.Add(Vector3.Cross(p[i], q[j])); }
			foreach (var l in axes)
			{
				if (l.sqrMagnitude < 1e-8f) continue;
				float r = 0;
				for (int i = 1; i < 4; i++) r += Math.Abs(Vector3.Dot(p[i], l)) + Math.Abs(Vector3.Dot(q[i], l));
				if (Math.Abs(Vector3.Dot(q[0] - p[0], l)) > r * 1.00001f) return false;
			}
			return true;
		}
		static bool Overlap(Bounds a, Bounds b)
			=> a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
		// One contact at the middle of the overlap; its normal points at this collider along the axis of least depth.
		static Collision MakeCollision(Collider self, Collider other)
		{
			Bounds s = self.bounds, o = other.bounds;
			float[] sc = A(s.center), oc = A(o.center), min = new float[3], max = new float[3];
			for (int i = 0; i < 3; i++) { min[i] = Math.Max(A(s.min)[i], A(o.min)[i]); max[i] = Math.Min(A(s.max)[i], A(o.max)[i]); }
			var normal = Vector3.zero;
			float depth = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
				if (max[i] - min[i] < depth) { depth = max[i] - min[i]; normal = Axis(i, sc[i] >= oc[i] ? 1 : -1); }
			Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
			var contact = new ContactPoint { point = (V(min) + V(max)) * 0.5f, normal = normal, separation = -depth };
			return new Collision
			{
				collider = other,
				relativeVelocity = (ro != null ? ro.velocity : Vector3.zero) - (rs != null ? rs.velocity : Vector3.zero),
				contacts = new[] { contact }
			};
		}
		// Sent to the collider's object and to its rigidbody's object, disabled scripts included (as Unity does).
		static void Tell(Collider c, string message, object arg)
		{
			var targets = new List<GameObject> { c.go };
			var rb = c.attachedRigidbody;
			if (rb != null && rb.go != c.go) targets.Add(rb.go);
			foreach (var g in targets)
				foreach (var comp in g.comps.ToArray())
					if (comp is Behaviour b && b.awoken && !b.dead) EngineHost.Send(b, message, new[] { arg });
		}
		internal static void Reset()
		{
			colliders.Clear();
			bodies.Clear();
			touching.Clear();
		}
	}
}
