/*
 * A runner that walks by forwarding waypoints and speed to the required
 * TrottingNavMeshMovingAgent. Awake resolves that agent and logs errors for a missing agent or
 * mesh before calling base.Awake. Walk does nothing if the agent is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	[RequireComponent(typeof(TrottingNavMeshMovingAgent))]
	public class TrottingNavMeshRunner : TrottingRunner
	{
		private TrottingNavMeshMovingAgent trottingNavMeshMovingAgent;
		public override IRunnerMovingAgent RunnerMovingAgent
		{
			get
			{
				return trottingNavMeshMovingAgent;
			}
		}

		protected override void Awake()
		{
			trottingNavMeshMovingAgent = GetComponent<TrottingNavMeshMovingAgent>();
			this.Check("trottingNavMeshMovingAgent", trottingNavMeshMovingAgent != null, LogType.Error);
			this.Check("mesh", mesh != null, LogType.Error);
			base.Awake();
		}

		public override void Walk (IEnumerable<Vector3> waypoints, float speed)
		{
			if(trottingNavMeshMovingAgent != null)
			{
				trottingNavMeshMovingAgent.Walk(waypoints, speed);
			}
		}
	}
}
