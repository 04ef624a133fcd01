using UnityEngine;

namespace OnePF
{
    /// <summary>
    /// How much store verification OpenIAB does: all of it, none, or only known stores.
    /// </summary>
    public enum OptionsVerifyMode
    {
        VERIFY_EVERYTHING,
        VERIFY_SKIP,
        VERIFY_ONLY_KNOWN,
    }

    /// <summary>
    /// Indicates application strategy on when to use different search strategies
    /// </summary>
    public enum SearchStrategy
    {
        /// <summary>
        /// Only check installer from market
        /// </summary>
        INSTALLER, 

        /// <summary>
        /// Only check Best fit
        /// </summary>
        BEST_FIT,

        /// <summary>
        /// Check installer from market first then check installer from itself then
        /// check best fit if not found
        /// </summary>
        INSTALLER_THEN_BEST_FIT
    }
}
