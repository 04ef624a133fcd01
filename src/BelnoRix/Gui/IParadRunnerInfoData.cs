/*
 * Runner data for display; RunnerInfo is the one member with a setter, so it alone can be filled
 * in after the object exists.
 */
namespace BelnoRix.Gui
{
    public interface IParadRunnerInfoData
    {
        long HorseColorationId { get; }
        string HorseName { get; }
        int HorseNumber { get; }
        string Odds { get; }
        string JockeyName { get; }
        ISportEventItemKey CompetitorKey { get; }
        BetType BetType { get; }
        string RunnerInfo { get; set; }
        string BetWin { get; }
    }
}
