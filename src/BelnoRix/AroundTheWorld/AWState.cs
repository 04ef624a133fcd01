/*
 * States with implicit values 0 to 4, so default(AWState) is Waiting, and members added at the end
 * leave existing values unchanged.
 */
namespace BelnoRix.AroundTheWorld
{
    public enum AWState
    {
        Waiting,
        Won,
        Lost,
        Complete,
        Locked
    }
}
