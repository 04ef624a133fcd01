using System.Collections.Generic;
using UnityEngine;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// Null-safe activation, and averages over groups of transforms (e.g. a pack of runners).
	/// </summary>
	public static class GameObjectHelper
	{
		public static void SetActive(GameObject obj, bool active)
		{
			if (obj != null)
			{
				obj.SetActive(active);
			}
		}

		public static void SetActive(Component component, bool active)
		{
			if (component != null)
			{
				component.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Mean position of the transforms (zero for none).
		/// </summary>
		public static Vector3 GetAveragePosition(IEnumerable<Transform> transforms)
		{
			Vector3 position, direction;
			GetAvgPositionDirection(transforms, out position, out direction);
			return position;
		}

		/// <summary>
		/// Mean position and normalized mean forward direction of the transforms; missing ones are
		/// skipped.
		/// </summary>
		public static void GetAvgPositionDirection(IEnumerable<Transform> transforms, out Vector3 position, out Vector3 direction)
		{
			position = Vector3.zero;
			direction = Vector3.zero;
			int count = 0;
			if (transforms != null)
			{
				foreach (var t in transforms)
				{
					if (t != null)
					{
						position += t.position;
						direction += t.forward;
						count++;
					}
				}
			}
			if (count > 0)
			{
				position /= count;
				direction = direction.normalized;
			}
		}

		/// <summary>
		/// How far subject is behind reference along vector (negative when ahead): the herd's distances behind its leader.
		/// </summary>
		public static float CalcProjectDistance(Transform subject, Transform reference, Vector3 vector)
		{
			return Vector3.Dot(reference.position - subject.position, vector.normalized);
		}
	}
}
