/*
 * Two implicit values, GameFinished 0 and StageFinished 1, so the default value is GameFinished.
 */
namespace BelnoRix.AroundTheWorld
{
    public enum SessionCompleteViewState
    {
        GameFinished,
        StageFinished
    }
}
