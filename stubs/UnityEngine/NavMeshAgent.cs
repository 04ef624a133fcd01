// Stand-in for UnityEngine.AI's NavMeshAgent (headless: follows its straight-line path, moving its transform each frame).
using System;

namespace UnityEngine.AI
{
	/// <summary>
	/// Radius and avoidancePriority are stored but never read, so agents pass through each other,
	/// unlike Unity's agents, which steer around one another. SetDestination fills the path at
	/// once, so pathPending is always false, where Unity may compute a path over later frames.
	/// </summary>
	public class NavMeshAgent : Behaviour
	{
		public float speed { get; set; } = 3.5f;
		public float acceleration { get; set; } = 8f;
		public float angularSpeed { get; set; } = 120f;
		public float radius { get; set; } = 0.5f;
		public float stoppingDistance { get; set; }
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public int avoidancePriority { get; set; } = 50;
		public bool autoBraking { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool isStopped { get; set; }
		public Vector3 velocity { get; set; }

		// Paths are computed at once, and there are no off-mesh links.
		public bool pathPending { get { return false; } }
		public bool isPathStale { get { return false; } }
		public bool isOnOffMeshLink { get { return false; } }

		// The path's corners; corners[next] is the one the agent heads for.
		private Vector3[] corners;
		private int next;

		public bool hasPath { get { return corners != null; } }

		public float remainingDistance
		{
			get
			{
				if (corners == null)
				{
					return 0f;
				}
				float d = 0f;
				var from = transform.position;
				for (int i = next; i < corners.Length; i++)
				{
					d += Vector3.Distance(from, corners[i]);
					from = corners[i];
				}
				return d;
			}
		}

		public Vector3 desiredVelocity
		{
			get
			{
				return corners == null || next >= corners.Length || isStopped ? Vector3.zero : (corners[next] - transform.position).normalized * speed;
			}
		}

		public NavMeshPath path
		{
			get
			{
				var p = new NavMeshPath();
				if (corners != null)
				{
					var pts = new Vector3[corners.Length - next + 1];
					pts[0] = transform.position;
					Array.Copy(corners, next, pts, 1, corners.Length - next);
					p.points = pts;
					p.status = NavMeshPathStatus.PathComplete;
				}
				return p;
			}
			set
			{
				SetPath(value);
			}
		}

		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
				return false;
			}
			corners = new[] { transform.position, target };
			next = 1;
			return true;
		}

		public bool SetPath(NavMeshPath path)
		{
			var pts = path != null ? path.points : null;
			if (pts == null || pts.Length == 0)
			{
				ResetPath();
				return false;
			}
			corners = (Vector3[])pts.Clone();
			next = 1;
			return true;
		}

		public void ResetPath()
		{
			corners = null;
			velocity = Vector3.zero;
		}

		private void Update()
		{
			float dt = Time.deltaTime;
			if (corners == null || dt <= 0f)
			{
				return;
			}
			if (isStopped || next >= corners.Length)
			{
				velocity = Vector3.zero;
				return;
			}

			// Speed up (or brake toward the end of the path) at the agent's acceleration.
			float left = remainingDistance - stoppingDistance;
			float wanted = autoBraking ? Math.Min(speed, (float)Math.Sqrt(2f * Math.Max(acceleration, 0f) * Math.Max(left, 0f))) : speed;
			float current = velocity.magnitude;
			float change = Math.Max(acceleration, 0f) * dt;
			current = current < wanted ? Math.Min(wanted, current + change) : Math.Max(wanted, current - change);

			var pos = transform.position;
			var dir = Vector3.zero;
			float step = Math.Min(current * dt, Math.Max(left, 0f));
			while (step > 0f && next < corners.Length)
			{
				var to = corners[next] - pos;
				float d = to.magnitude;
				if (d > 0f)
				{
					dir = to / d;
				}
				if (d <= step)
				{
					pos = corners[next++];
					step -= d;
				}
				else
				{
					pos += dir * step;
					step = 0f;
				}
			}
			transform.position = pos;

			bool arrived = next >= corners.Length || remainingDistance <= stoppingDistance;
			velocity = arrived ? Vector3.zero : dir * current;
			if (updateRotation && !arrived)
			{
				var flat = new Vector3(dir.x, 0f, dir.z);
				if (flat.sqrMagnitude > 0f)
				{
					transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
				}
			}
		}
	}
}
