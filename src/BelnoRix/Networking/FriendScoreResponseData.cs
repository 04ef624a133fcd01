/*
 * A friend's score row. InitScores ignores its argument and stores level under "score" and coins
 * under "coins".
 */
using System.Collections.Generic;
using UnityLibrary.Additions;

namespace BelnoRix.Networking
{
  public class FriendScoreResponseData : UserScoreResponseData
  {
    public int level { get; set; }
    public int coins { get; set; }

    public override void InitScores(UnityKeyValuePair<string, string> score)
    {
      scores = new Dictionary<string, string>()
      {
        { "score", level.ToString() },
        { "coins", coins.ToString() }
      };
    }
  }
}
