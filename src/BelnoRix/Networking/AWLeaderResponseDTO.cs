/*
 * Holds a leaderboard response for AW score and stage. The response exposes the player's place and
 * the leader rows through ILeadersResponse, and each row turns its fields into a string score map.
 */
using System.Collections.Generic;
using UnityLibrary.Additions;
using UnityLibrary.SocialService;

namespace BelnoRix.Networking
{
  public class AWLeaderResponseDTO : ILeadersResponse<AWLeaderResponseData>
  {
    public int place;            // Player's leaderboard place.
    public int score;
    public int stage;
    public AWLeaderResponseData[] data;

    int ILeadersResponse<AWLeaderResponseData>.MyPlace { get { return place; } }

    /// <summary>
    /// The explicit interface setter writes straight to the public data field, so both names refer
    /// to the same array.
    /// </summary>
    AWLeaderResponseData[] ILeadersResponse<AWLeaderResponseData>.Leaders
    {
      get { return data; }
      set { data = value; }
    }
  }

  public class AWLeaderResponseData : UserScoreResponseData
  {
    public int score { get; set; }
    public int stage { get; set; }

    /// <summary>
    /// this.score is the row's property; the parameter of the same name is the extra pair. If that
    /// pair's key is "awScore" or "awStage", the initializer's Add throws ArgumentException.
    /// </summary>
    public override void InitScores(UnityKeyValuePair<string, string> score)
    {
      scores = new Dictionary<string, string>()
      {
        { "awScore", this.score.ToString() },
        { "awStage", stage.ToString() },
        { score.Key, score.Value }
      };
    }
  }
}
