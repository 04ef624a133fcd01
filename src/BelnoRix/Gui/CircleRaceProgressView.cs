/*
 * Shows a race timer, a distance label and a circular fill that grows with elapsed race time.
 * Start subscribes to the runner controller's RaceStarted and ReplayStarted events. OnRaceStarted
 * records the start time and duration, tints the fill from the ground type's table record, sets
 * the distance text and shows the content. From then on, Update refreshes the timer text and the
 * fill each frame while raceInProgress is set and startTime is non-negative. ReplayStarted stops
 * these updates and hides the content.
 */
using System;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityEngine;
using strange.extensions.mediation.impl;
using UnityLibrary.Tables;

namespace BelnoRix.Gui {
  public class CircleRaceProgressView : View {
    [SerializeField]
    private UISprite raceProgressFillLight;
    [SerializeField]
    private UISprite raceProgressFillDark;
    [SerializeField]
    private UILabel raceTimeLabel;
    [SerializeField]
    private UILabel raceDistanceLabel;
    [SerializeField]
    private GameObject content;
     public CircleRaceProgressView()
    {
    }


    [Inject]
    public RaceController RaceController { get; set; }
    [Inject]
    public GameSettings GameSettings { get; set; }
    [Inject]
    public IHPTablesManager Tables { get; set; }

    protected override void Awake()
    {
      base.Awake();

      this.Check("raceProgressFillLight", raceProgressFillLight != null);
      this.Check("raceProgressFillDark", raceProgressFillDark != null);
      this.Check("raceTimeLabel", raceTimeLabel != null);
      this.Check("raceDistanceLabel", raceDistanceLabel != null);

      // Content stays hidden from Awake until OnRaceStarted calls Show.
      if (this.Check("content", content != null))
      {
        content.SetActive(false);
      }
    }

    protected override void Start()
    {
      base.Start();

      if (this.Check("RaceController", RaceController != null) && RaceController.RunnerController != null)
      {
        RaceController.RunnerController.RaceStarted += OnRaceStarted;
        RaceController.RunnerController.ReplayStarted += OnFirstRunnerFinished;

        // If the race started before this view's Start ran, the event has already fired, so the
        // handler is called directly to catch up.
        if (RaceController.RunnerController.IsRaceStarted)
        {
          OnRaceStarted();
        }
      }
    }

    private void OnRaceStarted()
    {
      if (RaceController == null)
      {
        return;
      }
      
      if (!this.Check("IHPTablesManager", Tables != null))
      {
        return;
      }

      // Setting these values turns on the per-frame timer and fill updates in Update.
      raceInProgress = true;
      startTime = RaceController.RunnerController.RaceStartTime;
      raceDuration = RaceController.RaceDuration;

      if (raceProgressFillLight != null && raceProgressFillDark != null &&
            RaceController != null && RaceController.RaceInfo != null)
      {
        int groundTypeId = RaceController.RaceInfo.GroundTypeId;
        var rec = Tables.GetRecord<GroundRecord.Info>(groundTypeId);
        if (rec != null)
        {
          raceProgressFillLight.color = rec.Color;

          const float val = 0.33f;
          // The dark track is the ground color scaled to a third, e.g. (0.9, 0.6, 0.3) becomes
          // about (0.30, 0.20, 0.10); alpha takes Unity's default of 1.
          raceProgressFillDark.color = new UnityEngine.Color(rec.Color.r * val, rec.Color.g * val, rec.Color.b * val);
        }
        else
        {
          Debug.LogWarningFormat("CircleRaceProgressView failed to get GroundRecord with ID={0}", groundTypeId);
        }

        // The last argument is true only for greyhound events and is passed to the metric
        // formatting along with the configured metric system.
        NGUIHelper.SetLabel(raceDistanceLabel, MetricsHelper.GetMetrics(RaceController.RaceInfo.Distance, GameSettings.GameMetricSystemType, RaceController.RaceInfo != null && RaceController.RaceInfo.SportEventType == SportEventType.Greyhounds));

        
      }
      
      Show();
    }

    protected override void OnDestroy()
    {
      // Unsubscribing stops the runner controller from calling handlers on a destroyed view.
      if (RaceController != null && RaceController.RunnerController != null)
      {
        RaceController.RunnerController.RaceStarted -= OnRaceStarted;
        RaceController.RunnerController.ReplayStarted -= OnFirstRunnerFinished;
      }

      base.OnDestroy();
    }

    private void Update()
    {
      // startTime starts at -1, so nothing updates until OnRaceStarted has stored a real start
      // time.
      if (raceInProgress && startTime >= 0)
      {
        UpdateTimer();
        UpdateCircleSlider();
      }
    }

    private const int minutsPerHour = 60;
    private float dt;
    private int mins;
    private int secs;
    private int msecs;

    /// <summary>
    /// Elapsed seconds dt are split into whole minutes, the remaining whole seconds and tenths;
    /// e.g. dt = 75.37 gives 1, 15 and 3, shown as "01:15.3".
    /// </summary>
    private void UpdateTimer()
    {
      dt = Time.timeSinceLevelLoad - startTime;
      mins = Mathf.FloorToInt(dt / minutsPerHour);
      secs = Mathf.FloorToInt(dt - (mins * minutsPerHour));
      msecs = Mathf.FloorToInt((dt - Mathf.FloorToInt(dt)) * 10);
      raceTimeLabel.text = String.Format("{0:00}:{1:00}.{2:0}", mins, secs, msecs);
    }

    private void UpdateCircleSlider()
    {
      if (raceDuration > 0)
      {
        // The fill is elapsed time over duration, clamped to 0..1; e.g. 30 s into a 120 s race
        // gives 0.25. A zero or negative duration leaves the fill unchanged.
        raceProgressFillLight.fillAmount = Mathf.Clamp01((Time.timeSinceLevelLoad - startTime) / raceDuration);
      }
    }

    private void OnFirstRunnerFinished()
    {
      raceInProgress = false;      
      Hide();
    }

    public void Show()
    {
      GameObjectHelper.SetActive(content, true);
    }

    public void Hide()
    {
      GameObjectHelper.SetActive(content, false);
    }

    private bool raceInProgress;
    private float raceDuration;
    /// <summary>
    /// A value of -1 means no race start has been recorded yet.
    /// </summary>
    private float startTime = -1f;    
  }
}
