/*
 * Shows the window by calling its Show with the injected Constants.BingoMultiplier, so the view's
 * labels display that value; a null window is ignored.
 */
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class WelcomeToBingoLoader : SimpleViewLoader<WelcomeToBingoView>
    {
        [Inject]
        public Constants Constants { get; private set; }

        protected override void ShowGuiWindow(WelcomeToBingoView guiWindow)
        {
            if (guiWindow != null)
            {
                guiWindow.Show(Constants.BingoMultiplier);
            }
        }
    }
}
