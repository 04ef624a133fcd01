/*
 * Signal carrying purchase arguments together with the billing controller used to buy.
 */
namespace BelnoRix
{
    using strange.extensions.signal.impl;

    using BelnoRix.Gui;

    public class BuyNewBingoBetSignal : Signal<BuyNewBingoBetSignalArgs, IInAppBillingController>
    {
    }
}
