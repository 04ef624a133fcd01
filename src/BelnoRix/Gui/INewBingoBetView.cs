/*
 * Billing view for bingo bets that adds only a write-only price string.
 */
namespace BelnoRix.Gui
{
    public interface INewBingoBetView : IInAppBillingViewBase
    {
        void Init(INewBingoBetMediator mediator);
        string Price { set; }
    }
}
