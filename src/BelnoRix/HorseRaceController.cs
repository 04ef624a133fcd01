// The game's own horse race controller (missing from the sources), sibling of GreyhoundRaceController and TrottingRaceController.
using System.Collections.Generic;

namespace BelnoRix
{
	/// <summary>
	/// Race controller for flat horse races; its runners come from the injected HorseRunnerController.
	/// </summary>
	public class HorseRaceController : RaceController
	{
		[Inject]
		public HorseRunnerController HorseRunnerController { get; set; }

		public override RunnerController RunnerController
		{
			get { return HorseRunnerController; }
		}

		protected override ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
		{
			return GetRunners<HorseCompetitorTable>(raceInfo);
		}
	}
}
