/*
 * Runs a two-cell slot-style spin that cycles through a list of competitors and lands on one
 * chosen competitor. Show builds the two cells, StartSpin starts the looping position animation,
 * and SetSlotResult picks the winner. Each time OnCycleFinished runs, both cells move one
 * competitor along. After the spin is marked finished, the view spins SpinCountBeforeFinish more
 * times, then steers the winner into the top cell and stops. Views can be chained through
 * Previous, so each one finishes only after the one before it has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;

using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

public class RandomCompetitorView : MonoBehaviour
{
    [SerializeField]
    private Animation positionAnimation;

    [SerializeField]
    private Animation springAnimator;

    [SerializeField]
    private List<InplayCompetitorViewMapping> inplayCompetorViewMap = new List<InplayCompetitorViewMapping>();

    [SerializeField] private Transform runnerContainer;

    [SerializeField]
    private float heightOfCell;

    [SerializeField]
    private Effect spinEffect;

    [SerializeField]
    private Effect spinFinishedEffect;

    [SerializeField] private int SpinCountBeforeFinish = 8;

    /// <summary>
    /// The winner to land on, found by key in SetSlotResult; it stays null until then.
    /// </summary>
    private BelnoRix.ICompetitorInfo slotResult;

    private List<InplayCompetitorViewBase> cells = new List<InplayCompetitorViewBase>();

    private List<BelnoRix.ICompetitorInfo> competitors = new List<BelnoRix.ICompetitorInfo>();

    /// <summary>
    /// Index of the competitor in the lower cell; it starts at 1 because Show puts competitors[1]
    /// there.
    /// </summary>
    private int currentNumber = 1;

    /// <summary>
    /// Cycles counted after finished became true; it gates how soon the winner is forced in.
    /// </summary>
    private int spinsAfterCounter = 0;

    private float timeToSpin = 0f;

    private bool finished = false;

    private float timeStartedSpin = 0;

    /// <summary>
    /// If set, this view takes its finish signal from that view's OnFinished instead of from its
    /// own delay.
    /// </summary>
    public RandomCompetitorView Previous = null;

    public Action OnFinished = null;

    private void Awake()
    {
        this.Check("cellLabel", inplayCompetorViewMap != null, LogType.Error);
        this.Check("runnerContainer", runnerContainer != null, LogType.Error);
        // The position animation is disabled only when the check passes, and it stays off until
        // StartSpin enables it.
        if (this.Check("positionTween", positionAnimation != null, LogType.Error))
        {
            positionAnimation.enabled = false;
        }
    }

    /// <summary>
    /// Does nothing unless Show has already created both cells.
    /// </summary>
    public void StartSpin(IEnumerable<BelnoRix.ICompetitorInfo> competitors, float dellay)
    {
        if (positionAnimation == null || cells.Count < 2)
        {
            return;
        }

        positionAnimation.enabled = true;
        positionAnimation.Play();
        this.timeToSpin = dellay;
        this.timeStartedSpin = Time.timeSinceLevelLoad;
        
        // With a chain, the delay timer is not used; SetSlotResult skips EndRotation when Previous
        // is set.
        if (Previous != null)
        {
            Previous.OnFinished += OnPrevFinished;
        }
    }

    private void OnPrevFinished()
    {
        this.finished = true;
    }

    /// <summary>
    /// At least two competitors are needed because both cells are filled from the first two
    /// entries.
    /// </summary>
    public void Show(IEnumerable<BelnoRix.ICompetitorInfo> competitors)
    {
        if (competitors == null || competitors.Count() < 2)
        {
            Debug.LogWarningFormat("RandomCompetitorView reicived wrong competitors set");
            return;
        }

        this.competitors = competitors.ToList();

        InstatiateInfo(competitors.ElementAt(0), 0);
        InstatiateInfo(competitors.ElementAt(1), 1);
        this.cells[0].Show(null);
    }

    public void SetSlotResult(BelnoRix.ISportEventItemKey slotResultKey)
    {
        this.slotResult = this.competitors.FirstOrDefault(b => b.Key.Equals(slotResultKey));
       
        if (slotResult == null)
        {
            Debug.LogWarningFormat(
                "RandomCompetitorView reicived request to show '{0}' event key as winner, but this key isn't listed in competitors list ",
                slotResultKey);
            return;
        }

        if (Previous == null)
        {
            // The wait is the part of the delay left since StartSpin, clamped to 0..timeToSpin. With a delay
            // of 3, 1.5 s elapsed gives a wait of 1.5 and 5 s elapsed gives 0.
            float remainingSpinTime =
                Mathf.Clamp(this.timeToSpin - (Time.timeSinceLevelLoad - this.timeStartedSpin), 0, this.timeToSpin);
            StartCoroutine(EndRotation(remainingSpinTime));
        }
    }

    private void OnCycleFinished()
    {
        currentNumber++;
        // The index wraps around: with 3 competitors, going from 2 to 3 gives 0.
        if (currentNumber > competitors.Count - 1)
        {
            currentNumber = 0;
        }
        // The top cell takes over the lower cell's competitor, and the lower cell shows the next
        // one, so the list scrolls upward.
        cells[0].Show(cells[1].MyCompetitorInfo);
        cells[1].Show(competitors[currentNumber]);
        if (!finished)
        {
            positionAnimation.Play();
            spinEffect.Play();
        }
        else
        {
            // The spin stops only once the winner has reached the top cell after the minimum
            // number of extra spins.
            if (this.cells[0].MyCompetitorInfo == this.slotResult && this.spinsAfterCounter >= SpinCountBeforeFinish)
            {
                OnSpinFinished();
                return;
            }
            // Writes the winner into the next list slot so the lower cell shows it on the next
            // cycle and the top cell on the one after; this replaces the competitor stored there.
            if (this.spinsAfterCounter >= SpinCountBeforeFinish)
            {
                if (currentNumber < competitors.Count - 1)
                {
                    competitors[currentNumber + 1] = this.slotResult;
                }
                else
                {
                    competitors[0] = this.slotResult;
                }
            }
            this.spinsAfterCounter++;
            positionAnimation.Play();
            spinEffect.Play();
        }
    }

    /// <summary>
    /// Swaps the loop for the spring animation and notifies any view chained behind this one.
    /// </summary>
    private void OnSpinFinished()
    {
        this.springAnimator.enabled = true;
        this.springAnimator.Play();
        positionAnimation.Stop();
        this.positionAnimation.enabled = false;
        this.positionAnimation.playAutomatically = false;
        spinFinishedEffect.Play();
        this.OnFinished.SendEvent();
    }

    /// <summary>
    /// Waits for the rest of the delay, then lets OnCycleFinished begin counting the extra spins.
    /// </summary>
    private System.Collections.IEnumerator EndRotation(float time)
    {
        yield return new WaitForSeconds(time);
        this.finished = true;
    }

    void InstatiateInfo(BelnoRix.ICompetitorInfo competitor, int i)
    {
        if (competitor == null)
        {
            return;
        }

        // Uses the first mapping for the competitor's sport event type that has a prefab; with no
        // such mapping, no cell is created.
        var temp = inplayCompetorViewMap.FirstOrDefault(m => m.Key == competitor.SportEventType && m.Value != null);
        if (temp == null)
            return;

        // Cells are stacked vertically: with heightOfCell 100, cell 1 sits at y = 100.
        var vector3 = new Vector3(0f, i * heightOfCell, 0f);
        var viewObj = Instantiate(temp.Value, vector3, Quaternion.identity);
        viewObj.transform.SetParent(this.runnerContainer);
        // SetParent keeps the world position, so the local transform is set again afterwards to
        // place the cell inside the container.
        viewObj.transform.localPosition = vector3;
        viewObj.transform.localScale = Vector3.one;
        viewObj.transform.localRotation = Quaternion.identity;
        viewObj.Show(competitor);
        this.cells.Add(viewObj);
    }

    /// <summary>
    /// Unsubscribes from the previous view so it does not call into this view after it is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (Previous != null)
        {
            Previous.OnFinished -= OnPrevFinished;
        }
    }

    /// <summary>
    /// A serializable pair that links a sport event type to the cell prefab used to show it.
    /// </summary>
    [Serializable]
    class InplayCompetitorViewMapping : UnityKeyValuePair<BelnoRix.SportEventType, InplayCompetitorViewBase>
    {
    }
}
