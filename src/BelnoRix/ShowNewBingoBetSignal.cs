/*
 * Signal carrying an event key, bets, and success and error callbacks.
 */
namespace BelnoRix
{
    using System;
    using System.Collections.Generic;

    using strange.extensions.signal.impl;

    public class ShowNewBingoBetSignal : Signal<ISportEventKey, IEnumerable<BetRecord.Info>, Action, Action<string>>
    {
    }
}
