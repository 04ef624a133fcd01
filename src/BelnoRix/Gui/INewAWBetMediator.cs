/*
 * Billing mediator whose Show opens for one event and its existing bets, reporting through success
 * and error callbacks.
 */
using System.Collections.Generic;

namespace BelnoRix.Gui
{
    public interface INewAWBetMediator : IInAppBillingMediatorBase
    {
        void Show(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, System.Action onSuccess, System.Action<string> onError);
    }
}
