/*
 * Shows a full-screen connection overlay that follows the networking client's state. It stays up
 * until the client is connected and the race tables, plus the lobby if one is assigned, are ready.
 * Client state changes, table change events and lobby initialization events all lead to
 * OnStateChanged, which picks Show or Hide. Show sets up dots, buttons, description and content
 * position for the current case, then UpdateLabel writes the message. Show and Hide only set the
 * visible flag. Update moves the fade panel toward it each frame, deactivates the view once it has
 * faded out, and steps the animated dots.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.SocialService;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class ClientView : strange.extensions.mediation.impl.View
    {
        // ##########################################################################################
        // ## Editable properties.
        // ##########################################################################################

        [SerializeField]
        float fadeDuration = 0.5f;

        /// <summary>
        /// Seconds between dot animation steps, raised to at least 0.05 in Start. With 0.8 the dots
        /// run '   ', '.  ', '.. ', '...' and repeat every 3.2 seconds.
        /// </summary>
        [SerializeField]
        float dotsAppearIntervs = 0.8f;

        /// <summary>
        /// Label template while the client is Disconnected and has never been used. {0} receives
        /// the three-character dots text, and an empty template gives an empty label.
        /// </summary>
        [SerializeField]
        string unusedMessageTemplate = "INITIALISING{0}";

        /// <summary>
        /// Label template while Connected but the tables or lobby aren't ready yet. {0} receives
        /// the dots text.
        /// </summary>
        [SerializeField]
        string loadinMessage = "DOWNLOADING{0}";

        /// <summary>
        /// Fallback label text, kept when no client is injected or the client is Disconnected after
        /// having been used.
        /// </summary>
        [SerializeField]
        string disconnectedMessage = "DISCONNECTED FROM SERVER";

        [SerializeField]
        string failedMessage = "CONNECTION TO SERVER FAILED";

        /// <summary>
        /// Label template while Connecting. {0} receives the dots text.
        /// </summary>
        [SerializeField]
        string connectingMessageTemplate = "CONNECTING TO SERVER{0}";

        [SerializeField]
        string apiConflictMessage = "PROGRAM UPDATE REQUIRED";

        /// <summary>
        /// UpdateLabel turns a literal backslash-n sequence in this text into a line break.
        /// </summary>
        [SerializeField]
        string serverUnavailableMessage = "SERVER IS TEMPORARILY UNAVAILABLE";

        [SerializeField]
        string socialConflictMessage = "FACEBOOK LOGIN EXPIRED";

        /// <summary>
        /// Replaces the description label's text only when the client failed because the server is
        /// unavailable.
        /// </summary>
        [SerializeField]
        string serverUnavailableDescription = "Please try again later";

        /// <summary>
        /// Local y given to content while the server-unavailable extras are shown. Otherwise
        /// content returns to the y read in Start.
        /// </summary>
        [SerializeField]
        float serverUnavailableContentShift = -115;

        // ##########################################################################################
        // ## UI properties.
        // ##########################################################################################

        [SerializeField]
        Collider2D terminatorCollider;

        /// <summary>
        /// Show activates this root, and Update deactivates it once the fade-out ends. Without a
        /// fade panel, Update toggles it directly.
        /// </summary>
        [SerializeField]
        GameObject view;

        [SerializeField]
        UILabel label;

        [SerializeField]
        UILabel descriptionLabel;

        /// <summary>
        /// Its alpha is moved toward the visible flag. When it is absent, the overlay appears and
        /// disappears without fading.
        /// </summary>
        [SerializeField]
        UIPanel fadePanel;

        [SerializeField]
        GameObject dots;

        [SerializeField]
        EventButton reconnectButton;

        [SerializeField]
        EventButton updateButton;

        [SerializeField]
        GameObject content;

        /// <summary>
        /// Extra object shown only for the server-unavailable failure. Start hides it.
        /// </summary>
        [SerializeField]
        GameObject showOnServerUnavailable;

        /// <summary>
        /// Optional. When assigned, the overlay also waits for it to report initialization.
        /// </summary>
        [SerializeField]
        Lobby lobby;

        // ##########################################################################################
        // ## Vars.
        // ##########################################################################################

        bool visible = true;

        /// <summary>
        /// Dot count from 0 to 3, wrapped by Update and reset by Show.
        /// </summary>
        int dotCount = 0;

        /// <summary>
        /// Time.timeSinceLevelLoad of the last dot step.
        /// </summary>
        float dotApperaTime = 0;

        /// <summary>
        /// Set by table change events and cleared by any client state other than Connected, so
        /// tables must report again after a reconnect.
        /// </summary>
        bool areTablesUpdated = false;

        /// <summary>
        /// The description label's scene text, read in Start and restored by each UpdateLabel call.
        /// </summary>
        string defaultDescription;

        /// <summary>
        /// Content's local y as read in Start.
        /// </summary>
        float defaultContentShift;

        /// <summary>
        /// Created in Start for IRaceInfo table changes and cleared in OnDestroy.
        /// </summary>
        TableContainer.EventSender eventSender;

        // ##########################################################################################
        // ## Injectables.
        // ##########################################################################################

        [Inject]
        public Networking.IBelnoRixClient BelnoRixClient { get; set; }

        [Inject]
        public IGuiSocialService SocialService { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public BelnoRix.Constants Constants { get; set; }

        [Inject]
        public InitClientSignal InitClientSignal { get; set; }

        // ##########################################################################################
        // ## Properties.
        // ##########################################################################################

        bool IsDataUpdated
        {
            get
            {
                // True only when tables have reported since the last non-Connected state and the
                // lobby, if any, is initialized.
                return areTablesUpdated && (lobby == null || lobby.IsInitialized);
            }
        }

        // ##########################################################################################
        // ## Unity functions.
        // ##########################################################################################

        protected override void Start()
        {
            base.Start();

            // Both lobby events re-run the state check, so the overlay comes back if the lobby
            // loses its initialization.
            if (this.Check("lobby", lobby != null))
            {
                lobby.Initialized += CheckLobbyInitializationChanged;
                lobby.Unitialized += CheckLobbyInitializationChanged;
            }

            this.Check("terminatorCollider", terminatorCollider != null);

            if (this.Check("content", content != null))
            {
                // Read before the OnStateChanged call further down, because Show moves content and
                // later restores this y.
                defaultContentShift = content.transform.localPosition.y;
            }

            this.Check("view", view != null);
            this.Check("fadePanel", fadePanel != null);
            this.Check("dots", dots != null);

            this.Check("label", label != null);

            this.Check("disconnectedMessage", !string.IsNullOrEmpty(disconnectedMessage));
            this.Check("failedMessage", !string.IsNullOrEmpty(failedMessage));
            this.Check("apiConflictMessage", !String.IsNullOrEmpty(apiConflictMessage));
            this.Check("socialConflictMessage", !string.IsNullOrEmpty(socialConflictMessage));
            if (this.Check("showOnServerUnavailable", showOnServerUnavailable != null))
            {
                showOnServerUnavailable.SetActive(false);
            }
            // Captured before OnStateChanged runs below, because UpdateLabel resets the
            // description to this value.
            defaultDescription = this.Check("descriptionLabel", descriptionLabel != null) ? descriptionLabel.text : String.Empty;

            if (this.Check("reconnectButton", reconnectButton != null))
            {
                reconnectButton.Clicked += Reconnect;
            }

            if (this.Check("updateButton", updateButton != null))
            {
                updateButton.Clicked += OnUpdateButtonClicked;
            }

            // Clamped so the fade step never uses a negative duration and dots step at most once
            // per 0.05 seconds.
            fadeDuration = Mathf.Max(0, fadeDuration);
            dotsAppearIntervs = Mathf.Max(0.05f, dotsAppearIntervs);

            if (this.Check("Client", BelnoRixClient != null))
            {
                BelnoRixClient.StateChanged += OnStateChanged;

                // Applies the current state right away, so the overlay matches the client before
                // any event arrives.
                OnStateChanged(BelnoRixClient.State);
            }

            if (this.Check("TablesManager", Tables != null))
            {
                // Subscribed after the first state check, so the overlay starts in waiting mode
                // until IRaceInfo tables report.
                eventSender = Tables.CreateEventSender<IRaceInfo>();
                eventSender += OnTablesChanged;
            }

            this.Check("SocialService", SocialService != null);
        }

        protected override void OnDestroy()
        {
            if (BelnoRixClient != null)
            {
                BelnoRixClient.StateChanged -= OnStateChanged;
            }

            if (reconnectButton != null)
            {
                reconnectButton.Clicked -= Reconnect;
            }

            if (updateButton != null)
            {
                updateButton.Clicked -= OnUpdateButtonClicked;
            }

            if (lobby != null)
            {
                lobby.Initialized -= CheckLobbyInitializationChanged;
                lobby.Unitialized -= CheckLobbyInitializationChanged;
            }

            if (eventSender != null)
            {
                // Releases the table event sender created in Start.
                eventSender.Clear();
            }

            base.OnDestroy();
        }

        void Reconnect()
        {
            if (InitClientSignal != null)
            {
                // Both callbacks are empty. The view reacts to the reconnect attempt only through
                // OnStateChanged.
                InitClientSignal.Dispatch(() => {}, e => {});
            }
        }

        void OnUpdateButtonClicked()
        {
            LinkCommand.Open(Constants.UpdateLink);
        }

        void Update()
        {
            // Without a fade panel, the view's active state simply follows the visible flag.
            if (fadePanel == null)
            {
                if (view != null && visible != view.gameObject.activeSelf)
                {
                    view.SetActive(visible);
                }
                return;
            }

            if (!visible && fadePanel.alpha > 0)
            {
                // Frame time is capped at 0.1 s, so one long frame removes at most
                // 0.1/fadeDuration alpha. With 0.5 s that is 0.2, and at 60 fps each frame removes
                // about 0.033.
                float delta = Mathf.Min(0.1f, Time.deltaTime);
                if (delta <= 0 || fadeDuration <= 0)
                {
                    fadePanel.alpha = 0;
                }
                else
                {
                    fadePanel.alpha = Mathf.Clamp01(fadePanel.alpha - delta / fadeDuration);
                }
            }
            else if (visible && fadePanel.alpha < 1)
            {
                float delta = Mathf.Min(0.1f, Time.deltaTime);
                // While data isn't updated the overlay snaps to full alpha. It fades in gradually
                // only when the data is already in place.
                if (!IsDataUpdated || delta <= 0 || fadeDuration <= 0)
                {
                    fadePanel.alpha = 1;
                }
                else
                {
                    fadePanel.alpha = Mathf.Clamp01(fadePanel.alpha + delta / fadeDuration);
                }
            }

            // The view is deactivated only once alpha reaches zero, so Hide never cuts the fade
            // short.
            if (!visible && fadePanel.alpha <= 0 && view != null && view.gameObject.activeSelf)
            {
                view.SetActive(false);
            }

            if (visible && IsDotsVisible)
            {
                // Steps once per interval. With 0.8 s, a step at 10.0 s is followed by one on the
                // first frame at or after 10.8 s.
                if (Time.timeSinceLevelLoad - dotApperaTime >= dotsAppearIntervs)
                {
                    dotCount++;
                    // Wraps 3 back to 0, giving four dot states.
                    if (dotCount > 3) dotCount = 0;

                    dotApperaTime = Time.timeSinceLevelLoad;

                    UpdateLabel();
                }
            }
            else if (dots != null && dots.gameObject.activeSelf)
            {
                // Dots are switched off once they no longer apply. Only Show turns them back on.
                dots.SetActive(false);
            }
        }

        /// <summary>
        /// Loaded tables stay counted as updated, so a lobby that initializes again hides the
        /// overlay at once; only a state other than Connected clears them.
        /// </summary>
        void Hide()
        {
            // Disabled while the overlay is hidden and enabled again by Show.
            if (terminatorCollider != null)
            {
                terminatorCollider.enabled = false;
            }

            // Update fades the panel out from here and deactivates the view when alpha reaches 0.
            visible = false;

            if (reconnectButton != null)
            {
                reconnectButton.gameObject.SetActive(false);
            }

            if (updateButton != null)
            {
                updateButton.gameObject.SetActive(false);
            }
        }

        bool IsDotsVisible
        {
            get
            {
                // Dots mark a wait in progress: connecting, connected while tables or lobby are
                // pending, or disconnected before the client was ever used.
                return BelnoRixClient != null
                    && (BelnoRixClient.State == ClientState.Connecting
                        || (BelnoRixClient.State == ClientState.Connected && !IsDataUpdated)
                        || (BelnoRixClient.State == ClientState.Disconnected && !BelnoRixClient.IsUsed));
            }
        }

        void Show()
        {
            // Activated first, so a view deactivated after a fade-out is back before the alpha is
            // reset.
            if (view != null)
            {
                view.SetActive(true);
            }

            // Only when coming from hidden does alpha restart at 0. If data isn't updated, Update
            // then lifts it straight to 1.
            if (!visible && fadePanel != null)
            {
                fadePanel.alpha = 0;
                dotCount = 0;
            }

            // Waiting mode hides every button and extra and puts content back at its Start
            // position.
            if (IsDotsVisible)
            {
                if (dots != null)
                {
                    dots.SetActive(true);
                }
                dotCount = 0;

                if (reconnectButton != null)
                {
                    reconnectButton.gameObject.SetActive(false);
                }

                if (updateButton != null)
                {
                    updateButton.gameObject.SetActive(false);
                }

                if (descriptionLabel != null)
                {
                    descriptionLabel.gameObject.SetActive(false);
                }

                if (showOnServerUnavailable != null)
                {
                    showOnServerUnavailable.gameObject.SetActive(false);
                }

                if (content != null)
                {
                    content.transform.localPosition = new Vector3(content.transform.localPosition.x, defaultContentShift,
                        content.transform.localPosition.z);
                }
            }
            else
            {
                // Result mode: what shows depends on whether the client has an API conflict and
                // why it failed.
                if (dots != null)
                {
                    dots.SetActive(false);
                }

                if (reconnectButton != null)
                {
                    // Reconnect is offered only without an API conflict and once the client has
                    // been used.
                    reconnectButton.gameObject.SetActive(IsReconnectRequired && BelnoRixClient.IsUsed);
                }

                if (updateButton != null)
                {
                    // Update is offered only on an API conflict. With a client present, this is
                    // the exact opposite of IsReconnectRequired.
                    updateButton.gameObject.SetActive(BelnoRixClient.HasApiConflict && !IsReconnectRequired);
                }

                if (descriptionLabel != null)
                {
                    // The description shows for states other than Disconnected when there is no
                    // API conflict, for example Failed.
                    descriptionLabel.gameObject.SetActive(IsReconnectRequired && BelnoRixClient.State != ClientState.Disconnected);
                }

                // Server unavailable counts only for a Failed client with no API conflict. It
                // shows the extra object and moves content to serverUnavailableContentShift, -115
                // by default, instead of the Start y.
                var isServerUnavailableConflict = IsReconnectRequired
                    && (BelnoRixClient.State == ClientState.Failed)
                    && (BelnoRixClient.IsServeUnavailable);

                if (showOnServerUnavailable != null)
                {
                    showOnServerUnavailable.gameObject.SetActive(isServerUnavailableConflict);
                }

                if (content != null)
                {
                    float targetShift = isServerUnavailableConflict ? serverUnavailableContentShift : defaultContentShift;
                    content.transform.localPosition = new Vector3(content.transform.localPosition.x, targetShift,
                        content.transform.localPosition.z);
                }
            }

            // Re-enabled on every Show, matching the disable in Hide.
            if (terminatorCollider != null)
            {
                terminatorCollider.enabled = true;
            }

            // Update fades in toward this flag from the next frame.
            visible = true;

            UpdateLabel();
        }

        bool IsReconnectRequired
        {
            get
            {
                // True whenever a client exists without an API conflict, whatever its state.
                return BelnoRixClient != null
                    && !BelnoRixClient.HasApiConflict;
            }
        }

        void UpdateLabel()
        {
            // Kept when no client is injected or the client is Disconnected after having been
            // used.
            String newText = disconnectedMessage;

            if (BelnoRixClient != null)
            {
                // Always three characters, so the label keeps the same width. For example,
                // dotCount 2 gives two dots and a space.
                string dotsText = dotCount <= 0 ? "   " :
                                    dotCount == 1 ? ".  " :
                                    dotCount == 2 ? ".. " :
                                    "...";

                // Reset on every call. Only the server-unavailable case below replaces it.
                NGUIHelper.SetLabel(descriptionLabel, defaultDescription);

                switch (BelnoRixClient.State)
                {
                    case ClientState.Disconnected:
                        if (!BelnoRixClient.IsUsed)
                        {
                            newText = !string.IsNullOrEmpty(unusedMessageTemplate) ?
                                string.Format(unusedMessageTemplate, dotsText) :
                                string.Empty;
                        }
                        break;
                    case ClientState.Connecting:
                        newText = !string.IsNullOrEmpty(connectingMessageTemplate) ? string.Format(connectingMessageTemplate, dotsText) : String.Empty;
                        break;
                    case ClientState.Failed:
                        // Failure reasons are checked in order: server unavailable, API conflict,
                        // expired social token, then the generic failure.
                        if (BelnoRixClient.IsServeUnavailable)
                        {
                            // Turns literal backslash-n pairs from the inspector into line breaks.
                            newText = !string.IsNullOrEmpty(serverUnavailableMessage) ?
                                serverUnavailableMessage.Replace("\\n", Environment.NewLine) :
                                string.Empty;

                            NGUIHelper.SetLabel(descriptionLabel, serverUnavailableDescription);
                        }
                        else if (BelnoRixClient.HasApiConflict)
                        {
                            newText = apiConflictMessage;
                        }
                        else if (SocialService != null && SocialService.IsAccessTokenExpired)
                        {
                            newText = socialConflictMessage;
                        }
                        else
                        {
                            newText = failedMessage;
                        }
                        break;
                    case ClientState.Connected:
                        // Connected here means the overlay is still waiting for data, so the
                        // loading template is used.
                        newText = !string.IsNullOrEmpty(loadinMessage) ? string.Format(loadinMessage, dotsText) : String.Empty;
                        break;
                }
            }

            NGUIHelper.SetLabel(label, newText);
        }

        // ##########################################################################################
        // ## Event handling functions.
        // ##########################################################################################

        void OnStateChanged(ClientState clientState)
        {
            // Any state other than Connected invalidates loaded tables, so Hide needs a fresh
            // table event.
            if (clientState != ClientState.Connected)
            {
                areTablesUpdated = false;
            }

            // Hidden only when connected with all data ready. Every other case calls Show, which
            // also refreshes buttons and label.
            if (clientState == ClientState.Connected && IsDataUpdated)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        void OnTablesChanged()
        {
            // Set before re-evaluating, so OnStateChanged sees the tables as ready.
            areTablesUpdated = true;

            // Reuses the lobby check to run OnStateChanged with the current client state.
            CheckLobbyInitializationChanged();
        }

        void CheckLobbyInitializationChanged()
        {
            if (BelnoRixClient != null)
            {
                // Re-evaluates with the current state. Without a client, nothing changes.
                OnStateChanged(BelnoRixClient.State);
            }
        }
    }
}
