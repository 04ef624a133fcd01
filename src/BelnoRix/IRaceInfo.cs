/*
 * Race description types: the SportEventType and RaceStatus enums and the read-only IRaceInfo,
 * which compares against other races through IComparable and carries ids, competitors, timing,
 * status and an event key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoRix
{
    /// <summary>
    /// Flags is applied, yet values 1 to 4 are not single bits: Trotting (3) equals HorseRacing |
    /// Greyhounds, so HasFlag(Greyhounds) is true for Trotting, and Undefined (-1) has every bit
    /// set, so HasFlag of any member is true for it.
    /// </summary>
    [Flags]
    public enum SportEventType
    {
        Undefined = -1,
        HorseRacing = 1,
        Greyhounds = 2,
        Trotting = 3,
        Jumping = 4
    }

    /// <summary>
    /// Values start at 1 beside Undefined = -1, so default(RaceStatus), which is 0, has no name.
    /// </summary>
    public enum RaceStatus
    {
        Undefined = -1,
        Waiting = 1,
        Started = 2,
        Live = 3,
        Finished = 4,
        Cancelled = 5,
        NoOdds = 6
    }

    public interface IRaceInfo : IComparable<IRaceInfo>
    {
        long Id { get; }
        IEnumerable<ISportEventItemKey> CompetitorKeys { get; }
        string CountryId { get; }
        int Distance { get; }
        int FavoriteCompColorId { get; }
        string FavoriteCompId { get; }
        string FavoriteCompName { get; }
        int GroundTypeId { get; }
        bool HasInfo { get; }
        bool IsHighlighted { get; }
        string Name { get; }
        string NameTimed { get; }
        string RacecourseId { get; }
        /// <summary>
        /// Status is exposed twice, as the RaceStatus enum and as the RaceStatusId int.
        /// </summary>
        RaceStatus RaceStatus { get; }
        int RaceStatusId { get; }
        int RaceTypeId { get; }
        int RunnerCount { get; }
        DateTime StartTime { get; }
        string StreamUrlId { get; }
        int WeatherId { get; }
        IJackpotInfo JackpotInfo { get; }
        bool InPlayRndBetAllowed { get; }
        ISportEventKey EventKey { get; }
        SportEventType SportEventType { get; }
    }
}
