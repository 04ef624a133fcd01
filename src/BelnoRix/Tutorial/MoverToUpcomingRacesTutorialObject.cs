/*
 * Tutorial object that, on activation, resets the lobby view and hands FinishStep to ResetView as
 * its callback.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using BelnoRix.Gui;

    public class MoverToUpcomingRacesTutorialObject : TutorialObject
    {
        [SerializeField] private Lobby lobby;

        protected override void Awake()
        {
            base.Awake();
            this.Check("lobby", lobby != null, LogType.Warning);
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            MoveToUpcomingRaces();
        }

        private void MoveToUpcomingRaces()
        {
            // Without a lobby no FinishStep callback is handed on, so this object does not finish
            // its step itself.
            if (lobby != null)
                lobby.ResetView(FinishStep);
        }

    }
}
