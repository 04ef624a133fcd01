using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace BelnoRix
{
	/// <summary>
	/// Signal whose four payload types match what ShowQuestionNativeCommand injects: title and
	/// message pair, answer callback, failure callback and button names.
	/// </summary>
	public class ShowQuestionNativeSignal : Signal<KeyValuePair<string, string>, Action<int>, Action, IEnumerable<string>>
	{
	}
}
