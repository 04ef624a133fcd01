/*
 * Mediator lifecycle for one bingo card: Show by id, Hide, a Collect that returns a bool, and
 * Free.
 */
namespace BelnoRix.Gui
{
    public interface IBingoCardMediator
    {
        void Show(long bingoCardId);
        void Hide();
        bool Collect();
        void Free();
    }
}
