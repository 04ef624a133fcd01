/*
 * Server-facing codes and a response shape: PlaceBetResult lists bet outcomes, PlatformId the
 * client platform, and IHttpResponseStatus a success flag with code and message strings.
 */
namespace BelnoRix.Networking
{
    public enum PlaceBetResult
    {
        Undefined = -1,
        Success = 0,
        /// <summary>
        /// Values are explicit with gaps at 1, 7 and 8, so casting one of those ints yields a value
        /// with no name.
        /// </summary>
        NotEnouhgCoins = 2,
        RaceStarted = 3,
        OddsChanged = 4,
        RaceCancelled = 5,
        CompetitorCancelled = 6,
        BetAlreadyExists = 9,
        RunnerCountOutOfRange = 10,
        StakeOutOfRange = 11,
        Forbidden = 12,
        BetAtThisPosDuplicated = 13,
        RacePositionChanged = 14,
        WrongEventPosition = 15,
        ATWStageCountryDuplicated = 16,
        ATWStageLimit = 17,
    }

    public enum PlatformId
    {
        Undefined = -1,
        Android = 1,
        iOS = 2,
        Facebook = 3,
        UnityEditor = 4
    }

    public interface IHttpResponseStatus
    {
        bool IsSuccessful { get; }
        string Code { get; }
        string Message { get; }
    }
}
