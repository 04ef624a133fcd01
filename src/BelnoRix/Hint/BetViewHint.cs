/*
 * Points the tutorial at a competitor in the race betting view, with text such as "Select dog"
 * picked from the race's sport type. Awake hooks SendRequestToShow to the betting view's Shown
 * event. Activate takes any competitor view's TargetHint as target, or re-hooks Shown and refuses
 * when none exists. A successful activation listens for RunnerSelected, and Finish drops the
 * handlers before the base bookkeeping. The runner word is a static field shared by every instance
 * and set by the static OnRaceSelected overloads.
 */
using System;
using BelnoRix.Gui;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.Hint
{
    public class BetViewHint : HintBase
    {
        [SerializeField]
        BettingSlipView bettingSlipView;
        [SerializeField]
        RaceBettingView raceBettingView;

        [SerializeField]
        RegularGame regularGame;

        /// <summary>
        /// Shared by all instances and left unchanged by sport types the switches don't list;
        /// before any match it is null, and string.Format then renders "Select " with nothing after
        /// it.
        /// </summary>
        static string currentRunnerText;
        Vector3 position;

        const string HorseRunnerText = "horse";
        const string DogRunnerText = "dog";
        const string TrotingRunnerText = "horse";
        const string JumpingRunnerText = "horse";

        #region HintBase implementation
        protected override void Awake()
        {
            base.Awake();
            // The Shown handler is added only when Check reports bettingSlipView as assigned;
            // OnDestroy removes it under the same condition.
            if (this.Check("bettingSlipView", bettingSlipView != null, LogType.Warning))
            {
                raceBettingView.Shown += SendRequestToShow;
            }
        }

        protected override void OnDestroy()
        {
            if (bettingSlipView != null)
            {
                raceBettingView.Shown -= SendRequestToShow;
            }
            base.OnDestroy();
        }

        protected override void ResetHint()
        {
            base.ResetHint();
        }

        public static void OnRaceSelected(IRaceInfo raceInfo)
        {
            switch (raceInfo.SportEventType)
            {
                case SportEventType.Greyhounds:
			currentRunnerText = DogRunnerText;
			break;
                case SportEventType.HorseRacing:
			currentRunnerText = HorseRunnerText;
			break;
                case SportEventType.Jumping:
                    currentRunnerText = JumpingRunnerText;
                    break;
                case SportEventType.Trotting:
                    currentRunnerText = TrotingRunnerText;
                    break;
            }
        }

        public static void OnRaceSelected(SportEventType raceType)
        {
            switch (raceType)
            {
                case SportEventType.Greyhounds:
                	currentRunnerText = DogRunnerText;
                	break;
                case SportEventType.HorseRacing:
                	currentRunnerText = HorseRunnerText;
                	break;
                case SportEventType.Jumping:
                    currentRunnerText = JumpingRunnerText;
                    break;
                case SportEventType.Trotting:
                    currentRunnerText = TrotingRunnerText;
                    break;
            }
        }

        protected override bool Activate(Action onFinish)
        {
            // bettingSlipView is read below for the event key, so activation is refused without
            // it.
            if (isActivated || bettingSlipView == null)
                return false;
            CompetitorViewCommon anyCompetitorView = raceBettingView.GetAnyCompetitorViews();
            if (anyCompetitorView == null)
            {
                // The subscription is replaced rather than added on each failed attempt, so
                // SendRequestToShow runs once when Shown fires.
                raceBettingView.Shown -= SendRequestToShow;
                raceBettingView.Shown += SendRequestToShow;
                return false;
            }
                // The event key's type is applied first, and the race info's type overrides it
                // when present; for example a Greyhounds key with a HorseRacing race info yields
                // "Select horse".
                if (bettingSlipView.RaceContextData.EventKey != null)
                    OnRaceSelected(bettingSlipView.RaceContextData.EventKey.EventType);
                target = anyCompetitorView.TargetHint;
                if (raceBettingView.RaceInfo != null)
                    OnRaceSelected(raceBettingView.RaceInfo);
                text = string.Format("Select {0}", currentRunnerText);
            // Finish removes this handler, so selecting a runner completes the hint once.
            raceBettingView.RunnerSelected += Finish;
            return base.Activate(onFinish);
        }

        protected override bool Deactivate()
        {
            if (!base.Deactivate())
                return false;
            target = null;
            return true;
        }

        protected override void TryToShow()
        {
            base.TryToShow();
        }

        public override void SendRequestToShow()
        {
            base.SendRequestToShow();
        }

        protected override void Finish()
        {
            raceBettingView.RunnerSelected -= Finish;
            raceBettingView.Shown -= SendRequestToShow;
            regularGame.RaceSelected -= OnRaceSelected;
            base.Finish();
        }
        #endregion
    }
}
