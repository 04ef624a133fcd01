/*
 * Picks which race context view to run. Awake deactivates every mapped view. Start then
 * re-activates the single view whose SportEventType matches the current event key, falling back to
 * the inspector default, so only one race context is active in the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityLibrary.AssetBundles;
using Assets.Scripts.MVCS;
using UnityLibrary.Extensions;
using System;

namespace BelnoRix
{
	public class RaceContextViewSelector : MonoBehaviour
	{
		[Serializable]
		private class RaceContextMapping
		{
			public RaceContextViewBase	RaceContextView;
			public SportEventType		SportEventType = SportEventType.Undefined;
		}

		[SerializeField]
		private SportEventType			defaultSportEventType = SportEventType.HorseRacing;

		[SerializeField]
		private List<RaceContextMapping>	raceContextMappings = new List<RaceContextMapping>();

		protected void Awake()
		{
			// Check reports an empty list or any mapping without a view assigned.
			this.Check("raceContextMappings", raceContextMappings.Count > 0 && raceContextMappings.All(m => m.RaceContextView != null));
			foreach (var mapping in raceContextMappings)
			{
				mapping.RaceContextView.gameObject.SetActive(false);
			}
		}

		protected void Start()
		{
			// With no event key, or one whose type is Undefined, the inspector default is used
			// (HorseRacing unless changed).
			var type = (RaceContextData.eventKey != null && RaceContextData.eventKey.EventType != SportEventType.Undefined)
				? RaceContextData.eventKey.EventType
				: defaultSportEventType;

			RaceContextViewBase raceContextView = null;
			// Mappings are searched in list order and the first match wins, so a duplicate type
			// later in the list is never used.
			foreach (var mapping in raceContextMappings)
			{
				if (mapping.SportEventType == type)
				{
					raceContextView = mapping.RaceContextView;
					break;
				}
			}

			if (raceContextView != null)
			{
				raceContextView.gameObject.SetActive(true);
			}
			else
			{
				// With no match, every mapped view stays inactive.
				Debug.LogWarningFormat("RaceContextViewSelector failed to get context for {0} SportEventType", type);
			}
		}
	}
}
