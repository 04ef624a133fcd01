// The game's own command names (missing from the sources): the names the offline client reports
// its results under, the same names Client uses.
namespace BelnoRix.Networking
{
	public static class Commands
	{
		public const string UpdateRacecourseContexts = "UpdateRacecourseContexts";
		public const string UpdateRaces = "UpdateRaces";
		public const string PlaceBet = "PlaceBet";
		public const string UpdateCompetitors = "UpdateCompetitors";
		public const string CloseBets = "CloseBets";
	}
}
