/*
 * Adds Bingo behaviour to the inherited race row: a background sprite chosen per RaceViewState,
 * runner icon visibility, and an estimated-win refresh for the Bingo bet type. Awake checks the
 * serialized references and keeps the sprite set in the scene as a fallback. UpdateViewState picks
 * the mapped sprite, or that fallback when no usable mapping exists. Init stores the mediator, the
 * clock and the about-to-start duration.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;


namespace BelnoRix.Gui
{
    public class BingoRaceView : ReplacableRaceView, IBingoRaceView
    {
        /// <summary>
        /// Looked up by state in UpdateViewState, where the first matching entry wins. Awake
        /// expects one entry per enum value, each with a non-empty sprite name.
        /// </summary>
        [SerializeField] private List<RaceViewStateMapping> raceViewStateMappings = new List<RaceViewStateMapping>();  
        [SerializeField] private UISprite backgroundSprite;

        [System.Serializable]
        private class RaceViewStateMapping
        {
            public RaceViewState raceViewState = RaceViewState.Undefined;
            public string backgroundSpriteName = string.Empty;
        }


        /// <summary>
        /// Read from the sprite in Awake, before any state change, so it holds the scene's original
        /// sprite name.
        /// </summary>
        private string defauldBackgroundSpriteName = string.Empty;


        protected override void Awake()
        {
            base.Awake();

            this.Check("canBetView", canBetView != null);
            this.Check("estimatedWinView", estimatedWinView != null);
            this.Check("raceWonView", raceWonView != null);
            this.Check("undefinedView", undefinedView != null);
            this.Check("raceLostView", raceLostView != null);
            this.Check("raceCancelledView", raceCancelledView != null);
            this.Check("flagView", flagView != null);

            if (this.Check("infoButton", infoButton != null))
            {
                infoButton.Clicked += OnInfoButtonClicked;
                infoButton.SetActive(false);
            }

            if (this.Check("backgroundSprite", backgroundSprite != null))
            {
                defauldBackgroundSpriteName = backgroundSprite.spriteName;
            }

            // The count must equal the number of enum values; for example, an enum with four
            // values needs four entries.
            this.Check("raceViewStateMappings", raceViewStateMappings != null && System.Enum.GetValues(typeof(RaceViewState)).Length == raceViewStateMappings.Count
                                                && raceViewStateMappings.All(m => m != null && !string.IsNullOrEmpty(m.backgroundSpriteName)));
        }

        /// <summary>
        /// Explicit implementation, so it runs only through IRaceView. The base update runs first,
        /// then the Bingo background, icon and estimated-win refresh.
        /// </summary>
        void IRaceView.UpdateViewState(IRaceInfo raceInfo, RaceViewState newViewState)
        {
            base.UpdateViewState(raceInfo, newViewState);
        
            // FirstOrDefault yields null when no entry matches, which falls through to the default
            // sprite.
            var statusMapping = raceViewStateMappings.FirstOrDefault(m => m.raceViewState == newViewState);
            string backgroundSpriteName; 
            if (statusMapping != null && !string.IsNullOrEmpty(statusMapping.backgroundSpriteName)) 
            { 
                backgroundSpriteName = statusMapping.backgroundSpriteName; 
            } 
            else 
            { 
                backgroundSpriteName = defauldBackgroundSpriteName; 
            }

            // Visible only for EstWin, CanBet, Flag and Undefined; every other state hides the
            // icon.
            runnerIcon.SetActive(newViewState == RaceViewState.EstWin || newViewState == RaceViewState.CanBet 
                                        || newViewState == RaceViewState.Flag || newViewState == RaceViewState.Undefined);
            backgroundSprite.SetSprite(backgroundSpriteName);

            UpdateEstimatedWinView(newViewState, BetType.Bingo);
        }

        void IBingoRaceView.Init(IBingoRaceMediator mediator, IDateTimeProvider dateTimeProvider, int aboutToStartDuration)
        {
            this.mediator = mediator;
            this.dateTimeProvider = dateTimeProvider;
            this.aboutToStartDuration = aboutToStartDuration;
            
            // Only the mediator and clock decide the flag; aboutToStartDuration is stored whatever
            // its value.
            initialized = mediator != null && dateTimeProvider != null;
        }
    }
}
