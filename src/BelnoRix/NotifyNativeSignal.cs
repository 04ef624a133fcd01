using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace BelnoRix
{
	/// <summary>
	/// Signal with a string pair payload, the same type NotifyNativeCommand injects.
	/// </summary>
	public class NotifyNativeSignal : Signal<KeyValuePair<string, string>>
	{
	}
}
