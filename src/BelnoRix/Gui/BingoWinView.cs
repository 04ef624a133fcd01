/*
 * Shows a winning bingo card's payout and lets the player collect it or share it. Show checks the
 * card, fills the amount label, tracks whether the current card was already shared, and plays the
 * win effect only when a different card object arrives. Bet table changes re-run Show with the
 * stored card while the window is active, so a card that stops winning closes the window. Collect
 * dispatches the card and hides it. Sharing first logs in if needed, then publishes a screenshot
 * and tracks the share when it succeeds.
 */
using System;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Additions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Tables;
using BelnoRix.Gui;
using UnityLibrary.Effects;
using UnityLibrary.SocialService;


namespace BelnoRix.Gui
{
    public class BingoWinView : strange.extensions.mediation.impl.View, IGuiWindow
    {
        [SerializeField] private UILabel winAmountLabel;
        [SerializeField] private EventButton shareButton;
        [SerializeField] private EventButton collectButton;
        [SerializeField] private Effect winEffect;
        [SerializeField] private SocialServicePublisher socialServicePublisher;
        [Inject] public IGuiSocialService SocialService { get; set; }
        [Inject] public CollectBingoCardSignal CollectBingoCardSignal { get; private set; }
        [Inject] public Constants Constants { get; set; }
        [Inject] public IAnalyticsManager AnalyticsManager { get; set; }
        [Inject] public IHPTablesManager Tables { get; set; }


        private IBingoCard bingoCard;
        /// <summary>
        /// Reset when a card with a different Id arrives or the window hides. Set from the
        /// publisher's result, and keeps the share button disabled after a successful share.
        /// </summary>
        private bool isShared;
        private TableContainer.EventSender eventSender;

        private string shareCaption = "Racing BINGO WIN on 'BelnoRix'"; 
        /// <summary>
        /// Share puts the winning amount into this text only when it contains {0}.
        /// </summary>
        private string shareTextTemplate = "Wow!! I just won BelnoRix Racing Bingo!! Amazing!!";


        protected override void Awake()
        {
            base.Awake();
            
            this.Check("winAmountLabel", winAmountLabel != null);
            this.Check("winEffect", winEffect != null);
            this.Check("socialServicePublisher", socialServicePublisher != null);

            if (this.Check("shareButton", shareButton != null))
            {
                shareButton.Clicked += OnShareButtonClicked;
            }

            if (this.Check("collectButton", collectButton != null))
            {
                collectButton.Clicked += Collect;
            }

            this.Check("shareTextTemplate", !string.IsNullOrEmpty(shareTextTemplate));
        }

        protected override void Start()
        {
            base.Start();

            // Listens for BetTable changes. OnDataChanged is attached once the sender exists, and
            // the sender is cleared in OnDestroy.
            eventSender = Tables.CreateEventSender<IRaceInfo>().SubscribeTableChanged<BetTable>();
            eventSender += OnDataChanged;
        }

        protected override void OnDestroy()
        {
            if (shareButton != null)
            {
                shareButton.Clicked -= OnShareButtonClicked;
            }

            if (collectButton != null)
            {
                collectButton.Clicked -= Collect;
            }

            if (eventSender != null)
            {
                eventSender.Clear();
            }

            eventSender = null;

            base.OnDestroy();
        }

        private void OnDataChanged()
        {
            // Ignored while hidden, so table updates cannot reopen a closed window.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Re-showing the same card object keeps isShared and skips the effect. If the card no
            // longer wins, Show hides the window.
            Show(bingoCard);
        }

        public event System.Action Hidden; 
    
        public void Show(IBingoCard bingoCard)
        {
            // A null card, a non-winning summary, or a zero or negative amount closes the window
            // instead of showing it.
            if (bingoCard == null || !bingoCard.Summary.IsWinning || bingoCard.Winning <= 0)
            {
                Hide();
                return;
            }

            gameObject.SetActive(true);

            winAmountLabel.text = OddsHelper.CoinsToString(bingoCard.Winning);

            // Compared by Id, so a refreshed object for the same card keeps its shared state while
            // a new card re-enables sharing.
            if (this.bingoCard == null || !this.bingoCard.Id.Equals(bingoCard.Id))
            {
                isShared = false;
            }

            // Reference comparison: a new object with the same Id still replays the effect, while
            // the same object does not.
            var updateImmediately = this.bingoCard != bingoCard;
            this.bingoCard = bingoCard;

            if (shareButton != null)
            {
                // IsWinning is true here, since the guard above returned otherwise. The share
                // button's final state is set from isShared below.
                shareButton.IsEnabled = bingoCard.Summary.IsWinning;
            }

            if (collectButton != null)
            {
                collectButton.IsEnabled = bingoCard.Summary.IsWinning;
            }

            if (shareButton != null)
            {
                shareButton.IsEnabled = !isShared;
            }

            if (updateImmediately && winEffect != null)
            {
                winEffect.Play();
            }
        }

        public void Hide()
        {
            // Clearing the card and flag lets the next Show start with sharing enabled and replay
            // the effect.
            isShared = false;
            bingoCard = null;
            Hidden.SendEvent();
            gameObject.SetActive(false);
        }

        public void Collect()
        {
            // The dispatch must come first, because Hide clears bingoCard.
            CollectBingoCardSignal.Dispatch(bingoCard);
            Hide();
        }

        public void OnShareButtonClicked()
        {
            // When the player is not logged in, this only starts login, and the player must press
            // share again afterwards.
            if (SocialService == null || !SocialService.IsInitialized)
            {
                return;
            }

            if (SocialService.IsLoggedIn)
            {
                Share(bingoCard);
            }
            else
            {
                SocialService.Login();
            }
        }

        private void Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)
        {
            // Without a publisher, it reports failure and publishes nothing.
            if (socialServicePublisher == null)
            {
                onFinish.SendEvent(false);
                return;
            }

            socialServicePublisher.ShareScreenshot(pictureUrl, linkUrl, textureName, caption, linkText, null, ok =>
                {
                    // The publish result drives both the share button and the flag that later Show
                    // calls read.
                    isShared = ok;

                    if (shareButton != null)
                    { 
                        shareButton.IsEnabled = !isShared;
                    }
                    
                    onFinish.SendEvent(ok);
                });
        }

        public void Share(IBingoCard bingoCard)
        {
            if (socialServicePublisher == null)
            {
                Debug.LogWarning("RaceResultsView failed to share due to SocialServicePublisher is null"); 
                return;
            }

            if (bingoCard == null)
            {
                Debug.LogWarning("RaceResultsView failed to share due to IBingoCard is null");
                return;
            }

            // The picture path is the data URL plus a fixed sharing folder and file name.
            var pictureUrl = Constants.DataUrl + "/icons/sharing/";
            string caption, text;
            // For example, a template of "Won {0}!" gets the OddsHelper coin string for
            // bingoCard.Winning.
            text = shareTextTemplate.Contains("{0}")
                       ? string.Format(shareTextTemplate, OddsHelper.CoinsToString(bingoCard.Winning))
                       : shareTextTemplate;
            caption = shareCaption;
            pictureUrl += "bingowin.jpg";

            // The link carries the social user id, or -1 when no service is injected, and
            // TrackSharing receives the publish result.
            Share(pictureUrl,
                  string.Format("http://apps.racing-game.example/launch/game?betType=2&pid=fb_share&fb_uid={0}",
                                SocialService != null ? SocialService.UserId : "-1"),
                  "bingowin",
                  caption,
                  text,
                  TrackSharing);
        }

        private void TrackSharing(bool shared)
        {
            // Tracks only successful shares, and only when both analytics and the social service
            // are present.
            if (!shared || AnalyticsManager == null || SocialService == null)
            {
                return;
            }

            AnalyticsManager.TrackShareBingoWinEvent(SocialService.UserId);
        }
    }
}
