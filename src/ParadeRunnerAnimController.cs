/*
 * Picks a random idle variant for the runner's animator on Awake by setting an integer parameter.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using BelnoRix;

public class ParadeRunnerAnimController : HorseRunnerAnimatorController
{
    [SerializeField]
    private string idleRandomCounterParameterName = "IdleRandomCounter";
    [SerializeField]
    private int maxIdleCount = 2;

    protected override void Awake()
    {
        base.Awake();
        this.Check("idleRandomCounterParameterName", !string.IsNullOrEmpty(this.idleRandomCounterParameterName));
        if (this.animator != null)
        {
            // The upper bound is excluded, so with the default maxIdleCount of 2 the value is 0 or
            // 1.
            this.animator.SetInteger(this.idleRandomCounterParameterName, UnityEngine.Random.Range(0, maxIdleCount));
        }
    }
}
