/*
 * Minimal mediator actions shared by the billing views: Buy and Login.
 */
namespace BelnoRix.Gui
{
    public interface IInAppBillingMediatorBase
    {
        void Buy();
        void Login();
    }
}
