/*
 * A clickable pin that is shown with a list of race entries and hidden again. Show copies the
 * given races into its own list, and Hide clears it. A click plays the optional selected effect
 * and then raises Clicked with the pin itself.
 */
using System;
using System.Collections.Generic;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Effects;

namespace BelnoRix.AroundTheWorld
{
    public class AWLocationPinWithBetView : View
    {
        [SerializeField]
        Effect selectedEffect;

        public event Action<AWLocationPinWithBetView> Clicked;

        private List<IRaceInfo> raceList = new List<IRaceInfo>();

        public void Show(IEnumerable<IRaceInfo> races)
        {
            gameObject.SetActive(true);

            // Clearing first means each Show replaces the races from an earlier call instead of
            // adding to them.
            raceList.Clear();
            raceList.AddRange(races);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            raceList.Clear();
        }

        protected override void Awake()
        {
            base.Awake();

            this.Check("selectedEffect", selectedEffect != null, LogType.Warning);
        }

        public void OnClick()
        {
            // The effect is optional, and Awake only warns when it is missing, so the click event
            // still fires without it.
            if (selectedEffect != null)
            {
                selectedEffect.Play();
            }

            Clicked.SendEvent(this);
        }
    }
}
