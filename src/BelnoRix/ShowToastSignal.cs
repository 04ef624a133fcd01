using strange.extensions.signal.impl;

namespace BelnoRix
{
	/// <summary>
	/// Signal carrying the toast text that ShowToastCommand injects.
	/// </summary>
	public class ShowToastSignal : Signal<string>
	{
	}
}
