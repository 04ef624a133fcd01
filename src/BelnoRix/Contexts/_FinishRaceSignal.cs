using strange.extensions.signal.impl;

namespace BelnoRix
{
	/// <summary>
	/// The test racing service's race end, with the winner's name.
	/// </summary>
	public class _FinishRaceSignal : Signal<string>
	{
	}
}
