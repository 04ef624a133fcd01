// The game's own jumps race controller (missing from the sources), sibling of GreyhoundRaceController and TrottingRaceController.
using System.Collections.Generic;

namespace BelnoRix
{
	/// <summary>
	/// Race controller for jumps (steeplechase) races; its runners come from the injected JumpsRunnerController.
	/// </summary>
	public class JumpsRaceController : RaceController
	{
		[Inject]
		public JumpsRunnerController JumpsRunnerController { get; set; }

		public override RunnerController RunnerController
		{
			get { return JumpsRunnerController; }
		}

		protected override ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
		{
			return GetRunners<JumpsCompetitorTable>(raceInfo);
		}
	}
}
