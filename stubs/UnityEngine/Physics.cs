// Stand-in for the Unity engine: 2D colliders with triggers and CircleCastAll, 3D box colliders and Rigidbody, LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		[SerializeField]
		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator LayerMask(int value)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = value;
			return mask;
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		public abstract Bounds bounds { get; }

		internal abstract float DistanceTo(Vector2 p);

		internal bool Overlaps(Collider2D other)
		{
			CircleCollider2D circle = other as CircleCollider2D;
			if (circle != null)
			{
				return DistanceTo(circle.Center) < circle.WorldRadius;
			}
			circle = this as CircleCollider2D;
			if (circle != null)
			{
				return other.DistanceTo(circle.Center) < circle.WorldRadius;
			}
			return bounds.Intersects(other.bounds);
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal Vector2 Center
		{
			get { return transform.TransformPoint(offset); }
		}

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		public override Bounds bounds
		{
			get
			{
				float d = WorldRadius * 2f;
				return new Bounds(Center, new Vector3(d, d, 0));
			}
		}

		internal override float DistanceTo(Vector2 p)
		{
			return Math.Max(0f, (p - Center).magnitude - WorldRadius);
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);

		public override Bounds bounds
		{
			get { return Box.Around(transform, offset, new Vector3(size.x, size.y, 0)); }
		}

		internal override float DistanceTo(Vector2 p)
		{
			Vector3 local = transform.InverseTransformPoint(p);
			Vector2 near = new Vector2(Mathf.Clamp(local.x, offset.x - size.x / 2, offset.x + size.x / 2), Mathf.Clamp(local.y, offset.y - size.y / 2, offset.y + size.y / 2));
			return ((Vector2)transform.TransformPoint(near) - p).magnitude;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
	}

	public static class Physics2D
	{
		/// <summary>
		/// Unlike Unity, which sweeps the circle along the path, this stub tests sample points
		/// spaced half the radius apart (at least 0.01) and caps the distance at 1000. A thin
		/// collider between two samples can therefore be missed. Each hit holds only the collider,
		/// with no point, normal or distance as Unity gives.
		/// </summary>
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			int steps = distance > 0 && direction != Vector2.zero ? (int)Math.Ceiling(Math.Min(distance, 1000f) / Math.Max(radius * 0.5f, 0.01f)) : 0;
			foreach (Collider2D c in Colliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				for (int i = 0; i <= steps; i++)
				{
					float along = steps == 0 ? 0 : Math.Min(distance, 1000f) * i / steps;
					Vector2 at = origin + (Vector2)(((Vector3)direction).normalized * along);
					if (c.DistanceTo(at) < radius)
					{
						RaycastHit2D hit = new RaycastHit2D();
						hit.collider = c;
						hits.Add(hit);
						break;
					}
				}
			}
			return hits.ToArray();
		}

		static List<Collider2D> Colliders()
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Component c in Engine.components)
			{
				if (c is Collider2D && Engine.IsOn(c))
				{
					list.Add((Collider2D)c);
				}
			}
			return list;
		}

		/// <summary>
		/// Trigger pairs here need no Rigidbody2D, unlike Unity. A pair that stops overlapping just
		/// drops out of the set, so no OnTriggerExit2D is ever sent, where Unity would send one.
		/// </summary>
		internal static void Step(HashSet<(Collider2D, Collider2D)> touching)
		{
			List<Collider2D> all = Colliders();
			List<(Collider2D, Collider2D)> now = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < all.Count; i++)
			{
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider2D a = all[i], b = all[j];
					if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b))
					{
						now.Add((a, b));
					}
				}
			}
			foreach ((Collider2D a, Collider2D b) in now)
			{
				string message = touching.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
				if (Engine.IsOn(a) && Engine.IsOn(b))
				{
					Engine.SendToObject(a.gameObject, message, b);
				}
				if (Engine.IsOn(a) && Engine.IsOn(b))
				{
					Engine.SendToObject(b.gameObject, message, a);
				}
			}
			touching.Clear();
			touching.UnionWith(now);
		}
	}

	static class Box
	{
		internal static Bounds Around(Transform t, Vector3 center, Vector3 size)
		{
			Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
				b.Encapsulate(t.TransformPoint(center + Vector3.Scale(corner, size)));
			}
			return b;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);

		public override Bounds bounds
		{
			get { return Box.Around(transform, center, size); }
		}
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public sealed class Rigidbody : Component
	{
		public bool useGravity = true;
		Vector3 m_Velocity;

		/// <summary>
		/// This Rigidbody has no mass, so Force and Impulse act as if the mass were 1, while Unity
		/// divides them by the body's mass.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			float dt = Engine.FixedStep;
			m_Velocity = m_Velocity + (mode == ForceMode.Force || mode == ForceMode.Acceleration ? force * dt : force);
		}

		internal static void Step()
		{
			foreach (Component c in Engine.components)
			{
				Rigidbody r = c as Rigidbody;
				if (r != null && Engine.IsOn(r))
				{
					if (r.useGravity)
					{
						r.m_Velocity = r.m_Velocity + new Vector3(0, -9.81f * Engine.FixedStep, 0);
					}
					r.transform.position = r.transform.position + r.m_Velocity * Engine.FixedStep;
				}
			}
		}
	}
}
