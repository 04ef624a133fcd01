/*
 * Opens the coin store window when the player is short of coins, either through the `Player`'s
 * `LackOfCoins` event or through `LackOfCoinsSignal`. `OnLackOfCoins` swaps the base class's
 * `OnWindowInitialized` callback for `ShowLackOfCoins`, which passes the shortfall to the window,
 * restores the earlier callback and clears the amount.
 */
using System;
using UnityEngine;

namespace BelnoRix.Gui
{
    public class LackOfCoinsSignal : strange.extensions.signal.impl.Signal<long>
	{

	}

    public class CoinStoreLoader : GuiWindowLoader<CoinStoreView>
    {
        /// <summary>
        /// Shortfall waiting for the window, and zero once it has been delivered.
        /// </summary>
        private long deficientCoinAmount;

        private Action<CoinStoreView> OnInitOriginal;

        [Inject]
        public IPlayer Player { get; private set; }

        [Inject]
        public LackOfCoinsSignal LackOfCoinsSignal { get; private set; }

        protected override void Start()
        {
            base.Start();

            Player.LackOfCoins += OnLackOfCoins;
            LackOfCoinsSignal.AddListener(OnLackOfCoins);
        }

        protected override void OnDestroy()
        {
            if (Player != null)
            {
                Player.LackOfCoins -= OnLackOfCoins;
            }
            LackOfCoinsSignal.RemoveListener(OnLackOfCoins);
            base.OnDestroy();
        }

        protected override void ShowGuiWindow(CoinStoreView guiWindow)
        {
            if (guiWindow != null)
            {
                guiWindow.Show();
            }
        }

        private void OnLackOfCoins(long coinAmount)
        {
            deficientCoinAmount = coinAmount;
            // Without this check, a second shortfall arriving before the window is ready would
            // save `ShowLackOfCoins` as the "original" callback, and the restore would never put
            // the real one back.
            if (OnWindowInitialized != (Action<CoinStoreView>)ShowLackOfCoins)
            {
                OnInitOriginal = OnWindowInitialized;
            }
            OnWindowInitialized = ShowLackOfCoins;
            Show();
        }

        private void ShowLackOfCoins(CoinStoreView coinStoreView)
        {
            coinStoreView.ShowLackOfCoins(deficientCoinAmount);
            OnWindowInitialized = OnInitOriginal;
            deficientCoinAmount = 0L;
        }
    }
}
