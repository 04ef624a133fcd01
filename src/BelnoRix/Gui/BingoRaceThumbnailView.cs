/*
 * Shows the thumbnail object mapped to a race view state, configured in the inspector as a list of
 * state-to-object pairs. Awake only checks the list, warning about repeated states, null objects
 * and fewer entries than there are states. Show activates the objects for the given state and
 * deactivates the rest.
 */
namespace BelnoRix.Gui
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using UnityLibrary.Additions;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers;

    using strange.extensions.mediation.impl;

    internal class BingoRaceThumbnailView : View
    {
        [Serializable]
        private class RaceViewStateMapping : UnityKeyValuePair<RaceViewState, GameObject>
        {
        }

        [SerializeField]
        private List<RaceViewStateMapping> raceViewStateMappings = new List<RaceViewStateMapping>();

        protected override void Awake()
        {
            base.Awake();

            var viewStates = new List<RaceViewState>(raceViewStateMappings.Count);
            bool hasDuplicatedStates = false;

            for (int i = 0; i < raceViewStateMappings.Count; i++)
            {
                var currentKey = raceViewStateMappings[i].Key;
                if (viewStates.Contains(currentKey))
                {
                    hasDuplicatedStates = true;
                }
                else
                {
                    viewStates.Add(currentKey);
                }

                var item = raceViewStateMappings[i].Value;
                this.Check("item[{0}]", item != null, LogType.Warning);
            }

            if (hasDuplicatedStates)
            {
                Debug.LogWarningFormat(this, "BingoRaceThumbnailView : field 'raceViewStateMappings' defines duplicated states");
            }

            // Only counts are compared, so a list with duplicates can pass this check while still
            // missing some states.
            int raceViewStatesCount = Enum.GetNames(typeof(RaceViewState)).Length;
            int itemCount = raceViewStateMappings.Count;
            if (raceViewStatesCount > itemCount)
            {
                Debug.LogWarningFormat(this, "BingoRaceThumbnailView : field 'raceViewStateMappings' should map all possible states");
            }
        }

        /// <summary>
        /// An object is active if its pair matches the state, or if it is the object of the first
        /// matching pair appearing again later. Example: pairs (A,x), (B,x), (C,y) with state A
        /// leave x active at both entries and hide y.
        /// </summary>
        public void Show(RaceViewState raceViewState)
        {
            GameObject firstActiveState = null;

            foreach (var pair in raceViewStateMappings)
            {
                if (firstActiveState == null && pair.Key == raceViewState)
                {
                    firstActiveState = pair.Value;
                }

                var shouldActivate = pair.Key == raceViewState || (firstActiveState != null && pair.Value == firstActiveState);
                GameObjectHelper.SetActive(pair.Value, shouldActivate);
            }
        }
    }
}
