/*
 * Keeps a piece of content hidden from Start until five seconds after RunnerController raises
 * RaceStarted, and then shows it. The content is shown only from the RaceStarted handler.
 */
using BelnoRix;

using UnityLibrary.Extensions;

public class DelayBeforeEnable : strange.extensions.mediation.impl.View
{
    [UnityEngine.SerializeField] protected UnityEngine.GameObject content;

    private float delayBeforeRaceStart = 5;

    [Inject] public RunnerController RunnerController { get; set; }
    protected override void Start()
    {
        // Hides the content before anything else, so it stays hidden if RunnerController is
        // missing.
        UnityLibrary.Helpers.GameObjectHelper.SetActive(content, false);
        base.Start();

        if (this.Check("RunnerController", RunnerController != null, UnityEngine.LogType.Warning))
        {
            RunnerController.RaceStarted += OnRaceStarted;
        }
    }

    protected override void OnDestroy()
    {
        RunnerController.RaceStarted -= OnRaceStarted;
        base.OnDestroy();
    }

    private void OnRaceStarted()
    {
        StartCoroutine(DelayedShow());
    }

    private System.Collections.IEnumerator DelayedShow()
    {
        // Waits the same five seconds the race views use before showing their content.
        yield return new UnityEngine.WaitForSeconds(delayBeforeRaceStart);

        if (content != null)
        {
            UnityLibrary.Helpers.GameObjectHelper.SetActive(content, true);
        }
    }
}
