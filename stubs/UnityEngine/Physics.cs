// Stand-in for UnityEngine's physics API (colliders, rigidbody, raycasts, layers; headless: nothing to hit, no simulation
// but the trigger messages of colliders that overlap a trigger).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// Axis-aligned, rotation left out.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }

		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);
	}

	public class Rigidbody : Component
	{
	}

	public class Collision
	{
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// The physics step's trigger messages: a collider that comes to overlap an enabled trigger collider (one of the two
		// with a Rigidbody) sends OnTriggerEnter to both objects, each with the other's collider; OnTriggerExit when apart.
		internal static void RunTriggers()
		{
			var live = Lifecycle.LiveComponents().OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
			var now = new HashSet<(Collider, Collider)>();
			foreach (var trigger in live.Where(c => c.isTrigger))
				foreach (var other in live)
					if (other.gameObject != trigger.gameObject && (trigger.GetComponentInParent<Rigidbody>() != null || other.GetComponentInParent<Rigidbody>() != null)
						&& Overlap(trigger.bounds, other.bounds))
						now.Add((trigger, other));
			foreach (var pair in now.Where(p => !touching.Contains(p)).ToList())
				Message(pair, "OnTriggerEnter");
			foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
				Message(pair, "OnTriggerExit");
			touching = now;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
		}

		static void Message((Collider trigger, Collider other) pair, string name)
		{
			if (!pair.trigger.destroyed && !pair.other.destroyed)
			{
				Lifecycle.Send(pair.trigger.gameObject, name, pair.other);
				Lifecycle.Send(pair.other.gameObject, name, pair.trigger);
			}
		}

		// No physics scene headless: a ray hits nothing.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return new RaycastHit[0];
		}
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point)
		{
			return null;
		}
	}

	public struct LayerMask
	{
		// The project's layer table (TagManager): Unity's built-in layers plus the game's "GUI" layer.
		private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "GUI" };

		private int mask;

		public static implicit operator int(LayerMask mask) { return mask.mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
		}
	}
}
