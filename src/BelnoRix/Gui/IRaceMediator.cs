/*
 * IReplacableRaceMediator adds ReplaceBet on top of Show, both taking an IRaceInfo.
 */
namespace BelnoRix.Gui
{
    public interface IRaceMediator
    {
        void Show(IRaceInfo raceInfo);
    }

    public interface IReplacableRaceMediator : IRaceMediator
    {
        void ReplaceBet(IRaceInfo raceInfo);
    }
}
