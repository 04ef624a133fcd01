/*
 * Runs a slot-machine overlay that picks random competitors for bets. Show builds one
 * RandomCompetitorView cell per allowed bet and starts a ten-second countdown. Pulling the lever
 * sets launched, which stops the countdown, and starts every cell spinning. The first cell's
 * finish raises SpinFinished and, after a delay, slides the machine out, ending with Hidden. If
 * the countdown runs out first, the same hide path also raises BackToLobbyRequest. SetWiners feeds
 * the chosen competitors to the cells in order and can rebuild them when the count differs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using strange.extensions.mediation.impl;

using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Effects;
using UnityLibrary.Helpers.NGUI;

using BelnoRix;

public class RandomCompetitorBetView : View
{
    public System.Action SpinFinished;
    public System.Action Hidden;
    public System.Action SpinStarted;
    public System.Action BackToLobbyRequest;
    public System.Action Error;

    [SerializeField]
    private RandomCompetitorView randomCompetitorPrefab;

    [SerializeField]
    private UIWidget background;

    [SerializeField]
    private Transform container;

    [SerializeField]
    private EventButton button;

    [SerializeField]
    private List<GameObject> hideOnDisabled = new List<GameObject>();

    [SerializeField]
    private UILabel countdownLabel;

    [SerializeField]
    private UITweener slotMachineTweenPosition;

    [SerializeField]
    private Effect leverPressedEffect;

    [SerializeField]
    private Effect hideEffect;

    [SerializeField]
    private Effect noTimeEffect;

    [SerializeField]
    private Effect countdownEffect;

    [SerializeField]
    private Effect allSlotsEffect;

    [SerializeField]
    private GameObject spinHint;

    private DPIController dpiController;

    [SerializeField]
    private int widthOfCell = 326;

    [SerializeField]
    private int offsetFromCenter = 125;

    [SerializeField]
    private float delayAfterSpinFinished = 3f;

    [SerializeField]
    private float minDelay = 4f;

    [SerializeField]
    private float maxDelay = 5f;

    /// <summary>
    /// PlayerPrefsManager key that records the first lever pull, so the spin hint appears only
    /// until then, across sessions.
    /// </summary>
    private const string SpinHintShownName = "spinHintShown";

    [Inject]
    public IHPTablesManager Tables { get; set; }

    [Inject]
    public Constants Constants { get; set; }

    private List<RandomCompetitorView> randomCompetitors = new List<RandomCompetitorView>();
    private List<ICompetitorInfo> competitors = new List<ICompetitorInfo>();
    /// <summary>
    /// Set by the lever click; it ends the countdown loop and blocks its timeout branch.
    /// </summary>
    private bool launched;
    /// <summary>
    /// Set only when the countdown expires, so OnFadeFinish asks for the lobby in that case and
    /// just reports Hidden after a spin.
    /// </summary>
    private bool backToLobby;
    private int betsAmount;
    private bool isSpinHintShown;

    protected override void Awake()
    {
        base.Awake();

        this.Check("slotMachineTweenPosition",slotMachineTweenPosition != null);
        this.Check("randomCompetitorPrefab", randomCompetitorPrefab != null);
        this.Check("countdownLabel", countdownLabel != null);
        this.Check("background", background != null);
        this.Check("button", button != null);
        this.Check("spinHint", spinHint != null);

        isSpinHintShown = PlayerPrefsManager.GetBool(SpinHintShownName);
        GameObjectHelper.SetActive(spinHint, false);

        // Picks the first UIRoot whose tag matches this object's tag. Without one, the view keeps
        // its authored scale.
        UIRoot uiRoot = UIRoot.list != null ?  UIRoot.list.FirstOrDefault(r => r.tag == gameObject.tag) : null;

        if (uiRoot != null)
        {
            dpiController = uiRoot.GetComponent<DPIController>();
        
            if (dpiController == null)
                Debug.LogWarning("InplayBettingController failed to get DPIController component on UiRoot object");
            else if (dpiController.CurrentDpiScale > 0f)
            {
                // Dividing the hint's scale by the same factor cancels the enlargement for the
                // hint when it sits under this view.
                transform.localScale *= dpiController.CurrentDpiScale;

                if (spinHint != null)
                    spinHint.transform.localScale /= dpiController.CurrentDpiScale;
            }
        }
        else
            Debug.LogWarning("InplayBettingController failed to get UiRoot object");
    }

    /// <summary>
    /// Counts in real seconds, so a zero timeScale does not stall it. The label shows 10, 9 … 1,
    /// one per second, and the loop exits early once launched is set. After ten ticks with no
    /// click, the machine hides with backToLobby set.
    /// </summary>
    IEnumerator StartCountDown()
    {
        int counter = 10;

        while (counter > 0 && !launched)
        {
            NGUIHelper.SetLabel(countdownLabel, counter);

            if (countdownEffect != null)
                countdownEffect.Play();

            yield return new WaitForSecondsRealtime(1);

            counter--;
        }

        if (!launched)
        {
            backToLobby = true;
            Hide();

            if (noTimeEffect != null)
                noTimeEffect.Play();
        }
    }

    internal void Show(IRaceInfo raceInfo, BetType betType)
    {
        // Resets per-race state so the view can be reused. The button and hideOnDisabled objects
        // come back on, and the old cells are destroyed before new ones are built.
        gameObject.SetActive(true);
        competitors.Clear();
        launched = false;
        backToLobby = false;

        if (button != null)
            button.IsEnabled = true;

        foreach (var item in hideOnDisabled)
            GameObjectHelper.SetActive(item, true);
        GameObjectHelper.SetActive(spinHint, !isSpinHintShown);

        foreach (var key in raceInfo.CompetitorKeys)
        {
            var competitor = Tables.GetRecord<ICompetitorInfo>(key);

            // Only definite competitors fill the reels, but the bet count uses just those among
            // them whose status is Runner.
            if(competitor!=null && competitor.IsDefinite)
                competitors.Add(competitor);
        }

        betsAmount = Constants.GetMaxBetCount(betType, competitors.Count(c => c.Status == CompetitorStatus.Runner));

        foreach (var item in randomCompetitors)
            Destroy(item.gameObject);

        randomCompetitors.Clear();

        for (int i = 0; i < betsAmount; i++)
        {
            // Cells run leftwards from the container origin. With widthOfCell 326 and three bets
            // they sit at x 0, -326 and -652, and the background becomes 125 + 3 × 326 = 1103
            // wide.
            Vector3 pos = new Vector3(-widthOfCell*i, 0, 0);

            var rcw = Instantiate(randomCompetitorPrefab, pos, Quaternion.identity);

            rcw.transform.SetParent(container);
            rcw.transform.ResetLocal();
            rcw.transform.localPosition = pos;
            rcw.Show(competitors);
            randomCompetitors.Add(rcw);
        }

        background.width = offsetFromCenter + randomCompetitors.Count * widthOfCell;

        // The countdown is the only path that hides the view when the lever is never pulled.
        StartCoroutine(StartCountDown());
    }

    private void OnError(string s)
    {
        Debug.LogWarning(s);
        EventSender.SendEvent(Error);
    }

    /// <summary>
    /// Plays the slot-machine tween backwards and finishes in OnFadeFinish. With no tween assigned,
    /// the view stays visible and Hidden is not raised.
    /// </summary>
    private void Hide()
    {
        DisableButton();

        GameObjectHelper.SetActive(spinHint, false);

        if (slotMachineTweenPosition != null)
        {
            slotMachineTweenPosition.AddOnFinished(OnFadeFinish);
            slotMachineTweenPosition.enabled = true;
            slotMachineTweenPosition.PlayReverse();
        }
    }

    private void OnFadeFinish()
    {
        // BackToLobbyRequest is raised before Hidden, and the object is deactivated last.
        if (backToLobby)
            EventSender.SendEvent(BackToLobbyRequest);

        if (hideEffect != null)
            hideEffect.Play();

        EventSender.SendEvent(Hidden);
        gameObject.SetActive(false);
    }

    private void DisableButton()
    {
        if (button != null)
            button.IsEnabled = false;

        foreach (var item in hideOnDisabled)
            GameObjectHelper.SetActive(item, false);
    }

    public void OnButtonClicked()
    {
        launched = true;
        DisableButton();

        if (leverPressedEffect != null)
            leverPressedEffect.Play();

        // Persisting the flag keeps the hint off for later races and sessions.
        if (!isSpinHintShown)
        {
            isSpinHintShown = true;
            PlayerPrefsManager.SetBool(SpinHintShownName, true);
        }

        GameObjectHelper.SetActive(spinHint, false);

        EventSender.SendEvent(SpinStarted);

        ShowRandomeCompetitors();
    }

    /// <summary>
    /// Index 0 is the cell at x 0. Each cell's Previous points to its left neighbour at the next
    /// index, and the last cell has none. Only index 0 gets the finish handlers, so its completion
    /// alone drives SpinFinished and the delayed hide. Each cell draws its own delay between
    /// minDelay and maxDelay.
    /// </summary>
    private void ShowRandomeCompetitors()
    {
        for (var index = 0; index < randomCompetitors.Count; index++)
        {
            var competitor = randomCompetitors[index];

            if (index < randomCompetitors.Count - 1)
                competitor.Previous = randomCompetitors[index + 1];

            if (index == 0)
            {
                competitor.OnFinished += InvokeDelayedHide;
                competitor.OnFinished += OnLastSlotFinished;
            }

            competitor.StartSpin(competitors, Random.Range(minDelay, maxDelay));
        }
    }

    protected override void OnDestroy()
    {
        // Detaches the handlers from the first cell, the only one ShowRandomeCompetitors
        // subscribes.
        if(randomCompetitors != null &&  randomCompetitors.FirstOrDefault() != null)
        {
            randomCompetitors.First().OnFinished -= InvokeDelayedHide;
            randomCompetitors.First().OnFinished -= OnLastSlotFinished;
        }
        base.OnDestroy();
    }

    private void OnLastSlotFinished()
    {
        if (allSlotsEffect != null)
            allSlotsEffect.Play();

        EventSender.SendEvent(SpinFinished);
    }

    private void InvokeDelayedHide()
    {
        StartCoroutine(DelayedHide());
    }

    /// <summary>
    /// Leaves the result on screen for delayAfterSpinFinished real seconds before sliding the
    /// machine away.
    /// </summary>
    private IEnumerator DelayedHide()
    {
        yield return new WaitForSecondsRealtime(delayAfterSpinFinished);

        Hide();
    }

    /// <summary>
    /// Assigns bet i to cell i. If the count differs from the cells built in Show, it logs an
    /// error, rebuilds the cells to match the bets and restarts spinning before the results are
    /// set. A null argument is ignored.
    /// </summary>
    public void SetWiners(IEnumerable<BetRecord.Info> bets)
    {
        if (bets == null)
            return;

        if (bets.Count() != randomCompetitors.Count)
        {
            Debug.LogErrorFormat("RandomCompetitorBetView expecting to reicive '{0}' bets, but insted got '{1}'.", betsAmount, bets.Count());

            // The rebuilt cells reuse the same leftward layout and background formula as Show, now
            // sized by the received bet count.
            betsAmount = bets.Count();

            foreach (var item in randomCompetitors)
                Destroy(item.gameObject);

            randomCompetitors = new List<RandomCompetitorView>();

            for (int i = 0; i < betsAmount; i++)
            {
                Vector3 pos = new Vector3(-widthOfCell * i, 0, 0);

                var rcw = Instantiate(randomCompetitorPrefab, pos, Quaternion.identity);

                rcw.transform.SetParent(container);
                rcw.transform.ResetLocal();
                rcw.transform.localPosition = pos;
                rcw.Show(competitors);
                randomCompetitors.Add(rcw);
            }

            background.width = offsetFromCenter + randomCompetitors.Count * widthOfCell;

            ShowRandomeCompetitors();
        }

        for (int i = 0; i < bets.Count(); i++)
            randomCompetitors[i].SetSlotResult(bets.ElementAt(i).CompetitorKey);
    }
}
