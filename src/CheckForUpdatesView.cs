/*
 * Shows an update dialog that compares the newest app version from Constants with the running
 * Application.version. Show activates the object and shows either the update-available label with
 * the update button or the up-to-date label. It fills both labels from their templates. Close
 * raises Closed with the newest version recorded by Show, then hides. OpenUpdate closes first and
 * then opens the update link. Hide clears the recorded version, so a Close after Hide sends null.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

public class CheckForUpdatesView : strange.extensions.mediation.impl.View
{
    // ##########################################################################################
    // ## Events.
    // ##########################################################################################

    public event Action<string> Closed;

    // ##########################################################################################
    // ## UI properties.
    // ##########################################################################################

    [SerializeField]
    UILabel updatesAvalibleLabel;

    [SerializeField]
    UILabel upToDateLabel;

    [SerializeField]
    UIButton updateButton;

    // ##########################################################################################
    // ## Vars.
    // ##########################################################################################

    string newestAppVersion;

    /// <summary>
    /// {0} receives the newest version and {1} the running version.
    /// </summary>
    string updatesAvalibleTextTemplate = "{0} version is now available - you have {1}";

    /// <summary>
    /// {0} receives the running version.
    /// </summary>
    string upToDateTextTemplate = "{0} is currently the newest version available";

    // ##########################################################################################
    // ## Injectables.
    // ##########################################################################################

    [Inject]
    public BelnoRix.Constants Constants { get; set; }

    // ##########################################################################################
    // ## Unity functions.
    // ##########################################################################################

    protected override void Start()
    {
        base.Start();

        this.Check("updatesAvalibleLabel", updatesAvalibleLabel != null);
        this.Check("upToDateLabel", upToDateLabel != null);
        this.Check("updateButton", updateButton != null);

        this.Check("updatesAvalibleTextTemplate", !string.IsNullOrEmpty(updatesAvalibleTextTemplate));
        this.Check("upToDateTextTemplate", !string.IsNullOrEmpty(upToDateTextTemplate));
    }

    // ##########################################################################################
    // ## Functions for mediator.
    // ##########################################################################################

    public void Show()
    {
        gameObject.SetActive(true);

        // IsAppVersionNewer decides whether the newest version counts as newer than the running
        // one. That result picks which label shows and whether the button shows.
        var hasUpdates = BelnoRix.Constants.IsAppVersionNewer(Constants.NewestAppVersion, Application.version);

        // Kept for the Closed event. Hide clears it.
        newestAppVersion = Constants.NewestAppVersion;

        GameObjectHelper.SetActive(updatesAvalibleLabel, hasUpdates);
        GameObjectHelper.SetActive(upToDateLabel, !hasUpdates);
        GameObjectHelper.SetActive(updateButton, hasUpdates);

        // Both labels are filled, though only one is active.
        NGUIHelper.SetLabel(updatesAvalibleLabel, string.Format(updatesAvalibleTextTemplate, Constants.NewestAppVersion, Application.version));
        NGUIHelper.SetLabel(upToDateLabel, string.Format(upToDateTextTemplate, Application.version));
    }

    public void Hide()
    {
        newestAppVersion = null;
        gameObject.SetActive(false);
    }

    // ##########################################################################################
    // ## Functions for callbacks.
    // ##########################################################################################

    public void Close()
    {
        // Sent before Hide, which would otherwise null the version passed to listeners.
        EventSender.SendEvent(Closed, newestAppVersion);
        Hide();
    }

    public void OpenUpdate()
    {
        // Closing first raises Closed with the version, and only then does the link open.
        Close();

        LinkCommand.Open(Constants.UpdateLink);
    }
}
