/*
 * Greyhound runner whose moving agent is the NavMeshMovingAgent on the same GameObject. Awake
 * caches and checks that component before base.Awake runs, so it is already set during base setup.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	[RequireComponent(typeof(NavMeshMovingAgent))]
	public class GreyhoundNavMeshRunner : GreyhoundRunner
	{		
		NavMeshMovingAgent navMeshMovingAgent;

		public override IRunnerMovingAgent RunnerMovingAgent {
			get {
				return this.navMeshMovingAgent;
			}
		}
		
		protected override void Awake ()
		{
			navMeshMovingAgent = GetComponent<NavMeshMovingAgent>();
			this.Check("NavMeshMovingAgent", navMeshMovingAgent != null);
			base.Awake();
		}
	}
}
