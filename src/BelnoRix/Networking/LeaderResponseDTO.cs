/*
 * Leaderboard response types. Each DTO exposes its place and data array through ILeadersResponse
 * using explicit members. Each entry rebuilds its scores dictionary in InitScores from its own
 * count.
 */
using UnityLibrary.Additions;

namespace BelnoRix.Networking
{
	public class LeaderResponseDTO : ILeadersResponse<LeaderResponseData>
	{
		int ILeadersResponse<LeaderResponseData>.MyPlace { get { return place; } }
		public int place;

		LeaderResponseData[] ILeadersResponse<LeaderResponseData>.Leaders { get { return data; } set { data = value; } }
		public int level;
		public LeaderResponseData[] data;
	}

	public class LeaderResponseData : UserScoreResponseData
	{
		public int level { get; set; }

		/// <summary>
		/// The passed score is ignored; scores is replaced by a single "score" entry holding level
		/// as text.
		/// </summary>
		public override void InitScores(UnityKeyValuePair<string, string> score)
		{
			scores = new System.Collections.Generic.Dictionary<string, string>() { { "score", level.ToString() } };
		}
	}
	
	public class BingoLeaderResponseDTO : ILeadersResponse<BingoLeaderResponseData>
	{
		int ILeadersResponse<BingoLeaderResponseData>.MyPlace { get { return place; } }
		public int place;
		BingoLeaderResponseData[] ILeadersResponse<BingoLeaderResponseData>.Leaders { get { return data; } set { data = value; } }
		public int bingoWins;
		public BingoLeaderResponseData[] data;
	}

	public class BingoLeaderResponseData : UserScoreResponseData
	{
		public int bingoWins { get; set; }

		public override void InitScores(UnityKeyValuePair<string, string> score)
		{
			// Keeps the passed pair beside "bingoWinCount"; if the pair's key is also
			// "bingoWinCount", the initializer's Add throws.
			scores = new System.Collections.Generic.Dictionary<string, string>() { { "bingoWinCount", bingoWins.ToString() }, { score.Key, score.Value } };
		}
	}
}
