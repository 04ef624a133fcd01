/*
 * Billing view that adds a price string and write-only flags for content visibility and a free
 * loading indicator.
 */
namespace BelnoRix.Gui
{
    public interface INewAWBetView : IInAppBillingViewBase
    {
        void Init(INewAWBetMediator mediator);
        string Price { set; }
        bool IsContentVisible { set; }
        bool FreeLoadingIndicatorEnabled { set; }
    }
}
