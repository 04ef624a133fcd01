/*
 * Horse runner whose moving agent is the HorseNavMeshMovingAgent on the same GameObject. Awake
 * caches it before base.Awake, and RunnerMovingAgent looks it up directly while the cache is
 * empty. Walk forwards the waypoints to the agent, or does nothing if there is none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[RequireComponent(typeof(HorseNavMeshMovingAgent))]
	public class HorseNavMeshRunner : HorseRunner
	{				
		HorseNavMeshMovingAgent horseNavMeshMovingAgent;

        public override IRunnerMovingAgent RunnerMovingAgent
        {
            get { return horseNavMeshMovingAgent ?? GetComponent<HorseNavMeshMovingAgent>(); }
        }

        protected override void Awake()
		{
            horseNavMeshMovingAgent = GetComponent<HorseNavMeshMovingAgent>();
		    this.Check("horseNavMeshMovingAgent", horseNavMeshMovingAgent != null);
			base.Awake();
		}

        public override void Walk(IEnumerable<Vector3> waypoints, float speed)
		{
            if (horseNavMeshMovingAgent != null)
            {
                horseNavMeshMovingAgent.Walk(waypoints, speed);
            }
		}		
	}
}
