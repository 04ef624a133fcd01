/*
 * Jumps competitor view and mediator; Show receives the competitor's item key, and the view holds
 * horse and jockey names, an icon from the sport type with a long coloration id, and silks from
 * the item key.
 */
namespace BelnoRix.Gui
{
    public interface IJumpsCompetitorMediator
    {
        void Show(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin);
    }

    public interface IJumpsCompetitorView
    {
        void Init(IJumpsCompetitorMediator mediator);

        string HorseName { get; set; }
        string JockeyName { get; set; }

        void ShowIcon(SportEventType sportEventType, long colorationId);

        void ShowSilks(ISportEventItemKey competitorId);
    }
}
