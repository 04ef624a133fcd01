/*
 * A HorseRunner whose movement goes through a HorseNavMeshMovingAgent on the same GameObject,
 * which it also exposes as its moving agent.
 */
using System.Collections.Generic;
using BelnoRix;
using UnityEngine;
using UnityLibrary.Extensions;

public class ParadeRunner : HorseRunner
{
	private HorseNavMeshMovingAgent horseNavMeshMovingAgent;

    public override IRunnerMovingAgent RunnerMovingAgent
    {
        get
        {
            return this.horseNavMeshMovingAgent;
        }
    }

    protected override void Awake()
    {
        // The agent is looked up before base.Awake runs.
        this.horseNavMeshMovingAgent = this.GetComponent<HorseNavMeshMovingAgent>();
        this.Check("horseNavMeshMovingAgent", this.horseNavMeshMovingAgent != null);
        base.Awake();
    }

	public override void Walk(IEnumerable<Vector3> waypoints, float speed)
	{
		// Walk requests are dropped when Awake found no agent component.
		if (this.horseNavMeshMovingAgent != null)
		{
			this.horseNavMeshMovingAgent.Walk(waypoints, speed);
		}
	}
}
