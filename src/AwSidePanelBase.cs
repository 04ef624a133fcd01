/*
 * Drives a side panel that slides in and out with a position tween and lists race entries. Show
 * caches a snapshot of the races so that Toggle and UpdateView can show them again without new
 * data. Null or empty input hides the panel and its toggle button instead. When the tween
 * finishes, OnPositionChanged refreshes the content and grid if the panel is active, and
 * subclasses override Show, Hide and UpdateView to build the entries.
 */
using BelnoRix;
using BelnoRix.Gui;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

public class AwSidePanelBase : strange.extensions.mediation.impl.View
{
    [SerializeField]
    protected UIGrid grid;

    [SerializeField]
    protected TweenPosition positionTweener;

    [SerializeField]
    protected UISprite buttonSprite;

    [SerializeField]
    protected UIScrollView scroll;

    [SerializeField]
    private UIWidget content;

    protected int awRaceViewPrefabInstanceId;

    protected bool active;

    /// <summary>
    /// Last list passed to Show, which Toggle and UpdateView show again; it may be null or empty,
    /// and showing it again then hides the panel.
    /// </summary>
    protected IEnumerable<IRaceInfo> cachedRaceInfos = null;

    [Inject]
    public IAWData AWData { get; set; }

    protected override void Awake()
    {
        base.Awake();
        this.Check("buttSprite", this.buttonSprite != null, LogType.Warning);
        this.Check("grid", this.grid != null, LogType.Warning);
        this.Check("scroll", this.scroll != null, LogType.Warning);
        this.Check("content", this.content != null, LogType.Warning);
        // The tween stays disabled until Hide or a subclass plays it, and every finished run ends
        // in OnPositionChanged.
        if (this.Check("positionTweener", this.positionTweener != null, LogType.Warning))
        {
            this.positionTweener.enabled = false;
            this.positionTweener.AddOnFinished(this.OnPositionChanged);
        }
    }

    public virtual void UpdateView()
    {
        if (this.active == true)
            Show(cachedRaceInfos, false);
    }

    protected virtual void OnPositionChanged()
    {
        if (this.active)
        {
            // Switching the widget and the grid's GameObject off and on makes Unity run their
            // OnDisable and OnEnable handlers again once the panel has stopped moving.
            if(this.content != null)
            {
                this.content.enabled = false;
                this.content.enabled = true;
            }

            if (this.grid != null)
            {
                this.grid.gameObject.SetActive(false);
                this.grid.gameObject.SetActive(true);
            }
        }
    }

    public void Toggle()
    {
        if (this.active)
        {
            this.Hide();
        }
        else
        {
            Show(cachedRaceInfos, false);
        }
    }

    public virtual void Hide()
    {
        if (!this.active)
        {
            return;
        }

        // Plays the slide backwards; the finished callback still runs at its end but does nothing,
        // because active is already false by then.
        this.positionTweener.PlayReverse();
        this.active = false;
    }

    protected void HideAndDisableButton()
    {
        this.Hide();
        this.buttonSprite.gameObject.SetActive(false);
    }

    public virtual bool Show(IEnumerable<IRaceInfo> raceInfos, bool reset)
    {
        // With nothing to list, the panel hides and its button is removed, and the false result
        // tells overrides not to build entries.
        if (raceInfos == null || !raceInfos.Any())
        {
            HideAndDisableButton();
            cachedRaceInfos = raceInfos;
            return false;
        }

        this.gameObject.SetActive(true);

        // ToList takes a snapshot, so a lazy query or a later change to the caller's collection
        // does not alter what UpdateView shows again.
        cachedRaceInfos = raceInfos.ToList();
        buttonSprite.gameObject.SetActive(true);
        return true;
    }

}
