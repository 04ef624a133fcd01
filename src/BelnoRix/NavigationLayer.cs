/*
 * Explicit, non-sequential values with Unspecified = -1; the members are not listed in numeric
 * order, so member order says nothing about value.
 */
namespace BelnoRix
{
    public enum NavigationLayer
    {
        Unspecified = -1,
        HurdleTrack = 20,
        ChaseTrack = 21,
        FlatTrack = 22,
        PurpleHole = 3,
        GreenHole = 4,
        OffMeshLink = 11,
        OffMeshCutOff = 29
    }
}
