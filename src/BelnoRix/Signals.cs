using UnityEngine;
using strange.extensions.signal.impl;

/// Container for only runners related signals
namespace BelnoRix
{
	/// <summary>
	/// Carries the runner whose first-person camera should be shown.
	/// </summary>
	public class RunnerSelectedSignal : Signal<Runner> { }
    /// <summary>
    /// Tells listeners to leave first-person view and return to the race cameras.
    /// </summary>
    public class RunnerDeselectedSignal : Signal { }
}
