/*
 * Holds a leaderboard response for win and bet counts. It has the same shape as the AW response:
 * the player's place plus rows that expose their counts as string scores.
 */
using System.Collections.Generic;
using UnityLibrary.Additions;
using UnityLibrary.SocialService;

namespace BelnoRix.Networking
{
  public class WinLeaderResponseDTO : ILeadersResponse<WinLeaderResponseData>
  {
    public int place;            // Player's leaderboard place.
    public int winCount;
    public int betCount;
    public WinLeaderResponseData[] data;

    int ILeadersResponse<WinLeaderResponseData>.MyPlace { get { return place; } }

    /// <summary>
    /// The explicit interface setter writes straight to the public data field.
    /// </summary>
    WinLeaderResponseData[] ILeadersResponse<WinLeaderResponseData>.Leaders
    {
      get { return data; }
      set { data = value; }
    }
  }

  public class WinLeaderResponseData : UserScoreResponseData
  {
    public int winCount { get; set; }
    public int betCount { get; set; }

    /// <summary>
    /// Stores the win and bet counts plus the given pair. If the pair's key is "winCount" or
    /// "betCount", the initializer's Add throws ArgumentException.
    /// </summary>
    public override void InitScores(UnityKeyValuePair<string, string> score)
    {
      scores = new Dictionary<string, string>()
      {
        { "winCount", winCount.ToString() },
        { "betCount", betCount.ToString() },
        { score.Key, score.Value }
      };
    }
  }
}
