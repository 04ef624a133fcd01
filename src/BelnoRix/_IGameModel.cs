/*
 * Model with settable integer Score and Lives.
 */
namespace BelnoRix
{
    public interface _IGameModel
    {
        int Score
        {
            get;
            set;
        }
        int Lives
        {
            get;
            set;
        }
    }
}
