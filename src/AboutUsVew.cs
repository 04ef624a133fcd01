/*
 * Fills an about panel with a shortened player id and the app version when it starts, and builds a
 * support mailto link carrying the same id, version and platform, then hides the panel. Player and
 * Constants are injected and must be set before Start or SendMail runs.
 */
using BelnoRix;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;

public class AboutUsVew : View
{
    [SerializeField]
    private UILabel playetIdLabel;
    [SerializeField]
    private UILabel versionLabel;

    private const string PlayerIdDefaultText = "UserID: ";
    private const string VersionDefaultText = "Version: ";

    /// <summary>
    /// Number of hyphens after which OperateUserId cuts the id.
    /// </summary>
    private int countOfMinusesToCut = 4;

    [Inject]
    public IPlayer Player { get; set; }
    [Inject]
    public Constants Constants { get; set; }

    protected override void Start()
    {

        base.Start();

        if (this.Check("playetIdLabel", playetIdLabel != null, LogType.Warning))
        {
            playetIdLabel.text = PlayerIdDefaultText + this.OperateUserId(Player.Id);
        }

        if (this.Check("versionLabel", versionLabel != null, LogType.Warning))
        {
            versionLabel.text = VersionDefaultText + Application.version;
        }
    }

    public void SendMail()
    {
        // The subject text is already percent-encoded; Format fills only the id, version and
        // platform placeholders.
        string mailString = string.Format("mailto:" + Constants.SupportMail + "?subject='BelnoRix'%20Support%20(%20UserID%3A%20{0}%2C%20Version%3A%20{1}%2C%20Platform%3A%20{2}%20)", this.OperateUserId(Player.Id), Application.version, Constants.PlatformName);
        UnityLibrary.Additions.LinkCommand.Open(mailString);
        Hide();
    }

    //Operate user id to string with less count of symbols
    private string OperateUserId(string userId)
    {
        // Example: "a-b-c-d-e" becomes "a-b-c-d"; an id with fewer than four hyphens is returned
        // whole.
        int count = 0;
        int result = userId.Length;

        for(int i = 0; i < userId.Length; i++)
        {
            if(userId[i] == '-')
            {
                count++;
            }
            if(count == this.countOfMinusesToCut)
            {
                // Index of the fourth hyphen, so Substring drops it and everything after it.
                result = i;
                break;
            }
        }

        return userId.Substring(0, result);
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
