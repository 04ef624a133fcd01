/*
 * Mutable settings for a race session: every property has both getter and setter, and Reset is the
 * one method.
 */
using UnityEngine;
using BelnoRix.Networking;

namespace BelnoRix
{
    public interface IRaceContextData
    {
        string SceneName { get; set; }
        string[] AssetBundleKeys { get; set; }
        ISportEventKey EventKey { get; set; }
        BetType BetType { get; set; }
        long LastStake { get; set; }
        float InitTime { get; set; }
        float DefaultDistance { get; set; }
        bool UseDefaultStartpoint { get; set; }
        GroundRecord.SurfaceType DefaultSurfaceType { get; set; }

        ILiveOddsProvider LiveOddsProvider { get; set; }

        void Reset();
    }
}
