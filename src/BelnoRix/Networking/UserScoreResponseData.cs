/*
 * Base for leaderboard and friend rows. It keeps scores as name-to-string pairs, and subclasses
 * fill them in InitScores. GetStringScore and GetIntScore read that map, so both return nothing
 * useful until InitScores has run.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.Additions;
using UnityLibrary.SocialService;

namespace BelnoRix.Networking
{
  public abstract class UserScoreResponseData : IUser
  {
    protected IDictionary<string, string> scores;

    public string id { get; set; }

    string IUser.UserId { get { return id; } }
    /// <summary>
    /// Adding and removing handlers does nothing, so subscribers are never called.
    /// </summary>
    event Action<string> IUser.Changed
    {
      add { }
      remove { }
    }

    IDictionary<string, string> IUser.Scores { get { return scores; } }

    /// <summary>
    /// Example: "42" gives 42 with ok true; "abc", a missing name or an empty value gives 0 with ok
    /// false.
    /// </summary>
    long IUser.GetIntScore(string name, out bool ok)
    {
      ok = false;

      string score = GetStringScore(name);
      if (string.IsNullOrEmpty(score))
        return 0;

      long intScore;
      if (long.TryParse(score, out intScore))
      {
        ok = true;

        return intScore;
      }

      return 0;
    }

    public string GetStringScore(string name)
    {
      // Returns null before InitScores has run or for an empty name, so a missing score and an
      // absent map look the same to callers.
      if (scores == null || string.IsNullOrEmpty(name))
        return null;

      string score;
      if (!scores.TryGetValue(name, out score))
        return null;

      return score;
    }

    public abstract void InitScores(UnityKeyValuePair<string, string> score);
  }
}
