/*
 * Keeps each competitor's odds history from the live odds feed as numerator/denominator pairs
 * keyed by timestamp. The serializer drives Load over the participantHistory[].history[] entries,
 * and each entry goes through UpdateCompetitorOdds. Each competitor whose stored odds changed is
 * collected once and reported through CompetitorsChanged, but only if the whole load succeeded.
 * The interface properties return dictionaries rebuilt from the internal store.
 */
namespace BelnoRix.Networking
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityLibrary.Additions;
  using UnityLibrary.Serialization;

  public class LiveOddsData : ILiveOddsData, IReadDataSerializable
  {
    /// <summary>
    /// The outer key is the competitor id; the inner key is the entry's timestamp, converted from
    /// long to float when stored.
    /// </summary>
    private Dictionary<long, Dictionary<float, LiveOdds>> competitorsOdds = new Dictionary<long, Dictionary<float, LiveOdds>>();

    public event Action<IEnumerable<long>> CompetitorsChanged;

    IDictionary<long, IDictionary<float, ILiveOdds>> ILiveOddsData.CompetitorsOdds
    {
      // Rebuilds both dictionary levels on every call, so callers can't change the store's keys
      // through the result. The LiveOdds objects inside are the same instances that later loads
      // update.
      get { return competitorsOdds.Select(p => new KeyValuePair<long, IDictionary<float, ILiveOdds>>(p.Key, p.Value.Select(p2 => new KeyValuePair<float, ILiveOdds>(p2.Key, p2.Value)).ToDictionary(e2 => e2.Key, e2 => e2.Value))).ToDictionary(e1 => e1.Key, e1 => e1.Value); }
    }

    IDictionary<long, ILiveOdds> ILiveOddsData.CurrentCompetitorsOdds
    {
      // For each competitor, takes the last value the inner dictionary enumerates.
      get { return competitorsOdds.Select(p => new KeyValuePair<long, ILiveOdds>(p.Key, p.Value.Values.LastOrDefault())).ToDictionary(e1 => e1.Key, e1 => e1.Value); }
    }

    bool IReadDataSerializable.Load(IReadDataSerializer serializer)
    {
      // Created only once a change is found, so a load with no changes allocates no list and
      // raises no event.
      List<long> changedIDs = null;

      bool ok = serializer.GoInto("participantHistory");
      if (ok)
      {
        int c = serializer.ArrayLength;
        ok = c >= 0;
        for (int p = 0; ok && p < c; p++)
        {
          ok = ok && serializer.GoInto(p, string.Format("participantHistory[{0}]", p));
          if (ok)
          {
            long competitorId = serializer.ReadLongFromSerializer("participantID", ref ok, false, 0);

            ok = ok && serializer.GoInto("history");

            int c2 = serializer.ArrayLength;
            ok = c2 >= 0;
            for (int h = 0; ok && h < c2; h++)
            {
              ok = ok && serializer.GoInto(h, string.Format("history[{0}]", h));

              int numerator = serializer.ReadIntFromSerializer("num", ref ok, true, 0);
              int denominator = serializer.ReadIntFromSerializer("denum", ref ok, true, 0);
              long timestamp = serializer.ReadLongFromSerializer("time", ref ok, false, 0);

              // True only when the entry's values differ from what was stored. For example, num 5,
              // denum 2 arriving twice for the same time counts as a change the first time and not
              // the second.
              if (UpdateCompetitorOdds(competitorId, timestamp, numerator, denominator, ref ok))
              {
                if (changedIDs == null || !changedIDs.Contains(competitorId))
                {
                  if (changedIDs == null)
                  {
                    changedIDs = new List<long>();
                  }
                  changedIDs.Add(competitorId);
                }
              }

              // GoOut is evaluated before the && so the serializer still leaves the element after
              // a failed read.
              ok = serializer.GoOut(string.Format("history[{0}]", h)) && ok;
            }
            ok = serializer.GoOut("history") && ok;
          }
          ok = serializer.GoOut(string.Format("participantHistory[{0}]", p)) && ok;
        }
      }

      if (ok && changedIDs != null && changedIDs.Any())
      {
        EventSender.SendEvent(CompetitorsChanged, changedIDs);
      }

      return ok;
    }

    private bool UpdateCompetitorOdds(long competitorId, long time, int numerator, int denominator, ref bool ok)
    {
      // After an earlier read failure, the update is skipped and no change is reported.
      if (!ok)
      {
        return false;
      }

      // A zero numerator is allowed; a zero or negative denominator is not. Any invalid value
      // marks the whole load as failed.
      if (competitorId == -1 || time < 0 || numerator < 0 || denominator <= 0)
      {
        Debug.LogWarningFormat("LiveOddsConnection received invalid values: competitorId={0}, time={1}, numerator={2}, denominator={3}", competitorId, time, numerator, denominator);
        ok = false;
        return false;
      }
      bool result = false;

      Dictionary<float, LiveOdds> competitorOdds;
      if (!competitorsOdds.TryGetValue(competitorId, out competitorOdds))
      {
        competitorOdds = new Dictionary<float, LiveOdds>();
        competitorsOdds.Add(competitorId, competitorOdds);
      }

      LiveOdds odds;
      if (!competitorOdds.TryGetValue(time, out odds))
      {
        odds = new LiveOdds();
        competitorOdds.Add(time, odds);
      }

      if (odds.Numerator != numerator || odds.Denominator != denominator)
      {
        odds.Numerator = numerator;
        odds.Denominator = denominator;
        result = true;
      }
      return result;
    }

    [Serializable]
    private class LiveOdds : ILiveOdds
    {
      public int Numerator { get; set; }
      public int Denominator { get; set; }
    }
  }
}
