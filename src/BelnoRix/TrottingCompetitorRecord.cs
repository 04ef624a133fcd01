/*
 * Trotting competitor: a HorseCompetitorRecord tagged with SportEventType.Trotting, with all other
 * behaviour inherited from the base record.
 */
using UnityEngine;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	public sealed class TrottingCompetitorRecord : HorseCompetitorRecord
	{
		#region [Public methods]

		public TrottingCompetitorRecord() : base() {}

		#endregion

		#region [Private methods]
		#endregion

		#region [Serializations]

		protected override SportEventType SportEventType
		{
			get
			{
				return SportEventType.Trotting;
			}
		}

		#endregion
	
		#region [Nested types]

		#endregion

	}
}
