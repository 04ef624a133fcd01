/*
 * Dog competitor view and mediator; the mediator's Show takes the item key rather than an
 * ICompetitorInfo, and ShowIcon takes an int coloration id where the horse, jumps and trotting
 * views take a long.
 */
namespace BelnoRix.Gui
{
    public interface IDogCompetitorMediator
    {
        void Show(ISportEventItemKey dogCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin);
    }

    public interface IDogCompetitorView
    {
        void Init(IDogCompetitorMediator mediator);

        string DogName { get; set; }

        void ShowIcon(SportEventType sportEventType, int colorationId);
        void ShowJacket(int jacketId);
    }
}
