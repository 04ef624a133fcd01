// Stand-in for UnityEngine.AI's NavMesh queries (headless: the whole world is walkable, paths are straight lines).
using System;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public float distance { get; set; }
		public bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] points = new Vector3[0];

		// Like the engine, corners hands out a copy.
		public Vector3[] corners { get { return (Vector3[])points.Clone(); } }

		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		public void ClearCorners()
		{
			points = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		// The project's navigation areas (NavMeshAreas): the built-in three plus the game's track and hole areas.
		private static readonly string[] areas = new string[32];

		static NavMesh()
		{
			areas[0] = "Walkable";
			areas[1] = "Not Walkable";
			areas[2] = "Jump";
			areas[3] = "PurpleHole";
			areas[4] = "GreenHole";
			areas[11] = "OffMeshLink";
			areas[20] = "HurdleTrack";
			areas[21] = "ChaseTrack";
			areas[22] = "FlatTrack";
			areas[29] = "OffMeshCutOff";
		}

		public static int GetAreaFromName(string areaName)
		{
			return string.IsNullOrEmpty(areaName) ? -1 : Array.IndexOf(areas, areaName);
		}

		// Every point lies on the mesh: the nearest mesh point is the point itself.
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.points = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}

		// No mesh edge anywhere: the ray reaches its target without a hit.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition), hit = false };
			return false;
		}
	}
}
