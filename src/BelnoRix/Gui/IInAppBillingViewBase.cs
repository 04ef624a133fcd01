/*
 * Billing view driven only by write-only flags for purchasing, login and the loading indicator,
 * with its mediator given in Init.
 */
namespace BelnoRix.Gui
{
    public interface IInAppBillingViewBase
    {
        void Init(IInAppBillingMediatorBase mediator);
        bool PurchasingActive { set; }
        bool PurchasingEnabled { set; }
        bool LoginActive { set; }
        bool LoadingIndicatorActive { set; }
    }
}
