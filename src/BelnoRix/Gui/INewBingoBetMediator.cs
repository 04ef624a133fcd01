/*
 * Same Show signature as INewAWBetMediator but a distinct type, used for bingo bets.
 */
using System.Collections.Generic;

namespace BelnoRix.Gui
{
    public interface INewBingoBetMediator : IInAppBillingMediatorBase
    {
        void Show(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, System.Action onSuccess, System.Action<string> onError);
    }
}
