/*
 * Leader list response typed on a UserScoreResponseData subtype, holding the caller's place and a
 * settable array of leaders.
 */
namespace BelnoRix.Networking
{
    public interface ILeadersResponse<TLeaderRespData> where TLeaderRespData : UserScoreResponseData
    {
        int MyPlace { get; }
        TLeaderRespData[] Leaders { get; set; }
    }
}
