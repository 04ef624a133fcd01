// The game's own Around the World location table (missing from the sources): globe positions of racecourses and country flags.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoRix.AroundTheWorld
{
	/// <summary>
	/// Maps a racecourse (country id and race name) or a country to a point on the globe, from
	/// latitude and longitude set on the globe object.
	/// </summary>
	public class AWLocationGetter : MonoBehaviour
	{
		[Serializable]
		public class Location
		{
			public string CountryId;
			/// <summary>
			/// Racecourse name; a race matches when its name starts with it. Empty for a country flag.
			/// </summary>
			public string Name;
			public float Latitude;
			public float Longitude;
		}

		/// <summary>
		/// The globe; positions are on its surface, in its local space. This object when unset.
		/// </summary>
		[SerializeField]
		private Transform globe;

		[SerializeField]
		private float radius = 0.5f;

		/// <summary>
		/// Flags stand above the surface by this factor of the radius.
		/// </summary>
		[SerializeField]
		private float flagAltitude = 1.05f;

		/// <summary>
		/// Longitude of the globe's local forward axis, to match the texture.
		/// </summary>
		[SerializeField]
		private float longitudeOffset;

		[SerializeField]
		private List<Location> locations = new List<Location>();

		[SerializeField]
		private List<Location> countryFlags = new List<Location>();

		public bool TryGetPosition(string countryId, string raceName, out Vector3 position)
		{
			var location = raceName == null ? null : locations.Find(l => l.CountryId == countryId
				&& !string.IsNullOrEmpty(l.Name) && raceName.StartsWith(l.Name, StringComparison.OrdinalIgnoreCase));
			position = location != null ? ToWorld(location, radius) : Vector3.zero;
			return location != null;
		}

		public bool TryGetFlagPosition(string countryId, out Vector3 position)
		{
			var location = countryFlags.Find(l => l.CountryId == countryId);
			position = location != null ? ToWorld(location, radius * flagAltitude) : Vector3.zero;
			return location != null;
		}

		/// <summary>
		/// North is the globe's up axis; east turns from its forward axis about up.
		/// </summary>
		private Vector3 ToWorld(Location location, float distance)
		{
			var direction = Quaternion.Euler(-location.Latitude, longitudeOffset - location.Longitude, 0f) * Vector3.forward;
			return (globe != null ? globe : transform).TransformPoint(direction * distance);
		}
	}
}
