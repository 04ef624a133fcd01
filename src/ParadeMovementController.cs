/*
 * Moves the parade runners around the ring in steps. After 5.1 seconds, each runner walks to the
 * spawn point one index lower, wrapping from 0 to the last index. The cycle repeats 5.1 seconds
 * after the runner that moved to point 0 stops moving.
 */
using System.Collections;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ParadeMovementController : MonoBehaviour
{
    private Vector3[] destinationsPointList;
    private List<BelnoRix.RunnerDetails> runnerList;

    private const float delayBeforeWalk = 5.1f;

    public void Init(Vector3[] destinationsPointList, List<BelnoRix.RunnerDetails> runnerList)
    {
        this.destinationsPointList = destinationsPointList;
        this.runnerList = runnerList;
        StartCoroutine(this.DelayedBeforeWalk(delayBeforeWalk));
    }

    private IEnumerator RunnerOnAgentStoped(ParadeRunner paradeRunner)
    {
        do
        {
            yield return null;
        }
        while (paradeRunner.IsMoving);

        StartCoroutine(this.DelayedBeforeWalk(delayBeforeWalk));
    }

    private IEnumerator DelayedBeforeWalk(float delay)
    {
        yield return new WaitForSeconds(delay);
        this.UpdateDestinations();
    }

    private void UpdateDestinations()
    { 
        // Cancels any pending delay or wait, so only one cycle is ever scheduled at a time.
        this.StopAllCoroutines();

        for (int i = 0; i < this.runnerList.Count; i++)
        {
            var horse = this.runnerList[i];
            // With three runners at points 0, 1 and 2, they move to 2, 0 and 1; since lower
            // indices lie farther along the curve, each runner takes the place of the one ahead.
            var nextNumberPoint = horse.MuveToPoint - 1 < 0 ? (this.destinationsPointList.Length - 1) : horse.MuveToPoint - 1;
            var currentShift = this.destinationsPointList[nextNumberPoint];

            horse.MoveTo(currentShift, nextNumberPoint);
        }

        var runnerForWait = this.runnerList.FirstOrDefault(i => i.MuveToPoint == 0);
        if (runnerForWait != null)
        {
            StartCoroutine(this.RunnerOnAgentStoped(runnerForWait.Runner));
        }
    }
}
