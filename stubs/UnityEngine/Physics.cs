// Stand-in for Unity's engine: colliders, rigidbodies and Physics, in their plainest form. In each fixed
// step (after FixedUpdate) a Rigidbody that is not kinematic moves by its velocity, gains Physics.gravity
// when useGravity, keeps its constraints' frozen axes. Colliders are axis-aligned boxes (BoxCollider
// center/size, CapsuleCollider radius/height, with the transform's position and scale; rotation is
// ignored); those below a Camera (the UI's, a layer of their own in Unity) take no part. When a moving
// body's box comes to touch another enabled collider's, both colliders' objects get OnTriggerEnter (either
// one a trigger) or OnCollisionEnter with a contact point, once until they part. A body falling onto a solid
// box stops on its top (velocity.y 0). Raycast finds the nearest box the ray enters within the distance.
// Nothing more: no solver, no other shapes, no layers, no Stay/Exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		internal Bounds Box(Vector3 center, Vector3 size) => new Bounds(transform.position + Vector3.Scale(transform.lossyScale, center), Vector3.Scale(transform.lossyScale, size));
		internal virtual Bounds Box() => Box(Vector3.zero, Vector3.one);
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds Box() => Box(center, size);
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2;
		internal override Bounds Box() => Box(center, new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius));
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16,
		FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}
	public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float drag { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public void WakeUp() { }
		// mass 1
		public void AddForce(Vector3 force, ForceMode mode)
		{
			velocity += mode == ForceMode.Impulse ? force : force * Time.FixedDelta;
		}
	}

	public class Collision
	{
		public Collider collider { get; set; }
		public GameObject gameObject => collider?.gameObject;
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.GetComponentInParent<Rigidbody>();
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
	}
	public struct ContactPoint
	{
		public Vector3 point { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; set; }
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		const float Touch = 0.01f;      // a body this little inside a box's top still lands on it
		static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			hit = default;
			Vector3 d = direction.normalized;
			float best = maxDistance;
			foreach (Collider c in Colliders())
			{
				Bounds b = c.Box();
				float near = 0, far = float.MaxValue;
				for (int i = 0; i < 3 && near <= far; i++)
				{
					if (Math.Abs(d[i]) < 1e-6f)
					{
						if (origin[i] < b.min[i] || origin[i] > b.max[i]) near = float.MaxValue;
						continue;
					}
					float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				// a ray starting inside a box does not hit it
				if (near > 0 && near <= far && near <= best)
				{
					best = near;
					hit = new RaycastHit { point = origin + d * near, collider = c };
				}
			}
			return hit.collider != null;
		}

		// The fixed step's simulation (EngineHost calls it after FixedUpdate).
		internal static void Simulate(float dt)
		{
			Rigidbody[] bodies = EngineHost.AllObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Rigidbody>())
				.Where(rb => rb != null && !rb.isKinematic).ToArray();
			Collider[] all = bodies.Length > 0 ? Colliders().ToArray() : new Collider[0];
			var touching = new HashSet<(Collider, Collider)>();
			var enters = new List<(Collider, Collider, Vector3)>();
			foreach (Rigidbody body in bodies)
			{
				Collider[] own = all.Where(c => c.GetComponentInParent<Rigidbody>() == body).ToArray();
				var standing = Move(body, dt, own, all);
				foreach (Collider a in own)
					foreach (Collider b in all)
					{
						if (own.Contains(b) || touching.Contains((a, b)) || !standing.Contains((a, b)) && !Overlap(a.Box(), b.Box())) continue;
						touching.Add((a, b)); touching.Add((b, a));
						if (!s_touching.Contains((a, b))) enters.Add((a, b, Closest(b.Box(), a.Box().center)));
					}
			}
			s_touching = touching;
			foreach ((Collider a, Collider b, Vector3 point) in enters)
			{
				Send(a, b, point);
				Send(b, a, point);
			}
		}

		// Moves the body; returns the pairs (own collider, solid box) it stands on.
		static List<(Collider, Collider)> Move(Rigidbody body, float dt, Collider[] own, Collider[] all)
		{
			var standing = new List<(Collider, Collider)>();
			Vector3 v = body.velocity;
			if (body.useGravity) v += gravity * dt;
			if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
			if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
			if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
			Vector3 move = v * dt;
			// falling onto a solid box from above: stop on its top
			foreach (Collider a in own.Where(c => !c.isTrigger && v.y < 0))
				foreach (Collider b in all.Where(c => !c.isTrigger && !own.Contains(c)))
				{
					Bounds from = a.Box(), to = from, box = b.Box();
					to.center += new Vector3(move.x, 0, move.z);
					if (from.min.y >= box.max.y - Touch && from.min.y + move.y < box.max.y && Overlap(to, box, true))
					{
						move.y = box.max.y - from.min.y;
						v.y = 0;
						standing.Add((a, b));
					}
				}
			body.velocity = v;
			body.transform.position += move;
			return standing;
		}

		static bool Overlap(Bounds a, Bounds b, bool xzOnly = false)
		{
			for (int i = 0; i < 3; i++)
				if ((!xzOnly || i != 1) && (a.min[i] >= b.max[i] || b.min[i] >= a.max[i])) return false;
			return true;
		}

		static Vector3 Closest(Bounds b, Vector3 p) =>
			new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z));

		static void Send(Collider to, Collider other, Vector3 point)
		{
			if (Object.IsNull(to) || !to.gameObject.activeInHierarchy) return;
			if (to.isTrigger || other.isTrigger) to.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
			else to.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = other, contacts = new[] { new ContactPoint { point = point } } },
				SendMessageOptions.DontRequireReceiver);
		}

		// The enabled colliders of active objects, but not the UI's (below a Camera).
		static IEnumerable<Collider> Colliders() =>
			EngineHost.AllObjects().Where(go => go.activeInHierarchy && go.GetComponentInParent<Camera>() == null)
				.SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled);
	}
}
