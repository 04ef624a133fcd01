/*
 * Response that maps each race participant id to a comment string.
 */
namespace BelnoRix.Networking
{
  public class RaceCompetitorsInfoResposeDTO
  {
    public ParticipantComment[] data;

    public class ParticipantComment
    {
      public long participantID { get; set; }
      public string comment { get; set; }
    }
  }
}
