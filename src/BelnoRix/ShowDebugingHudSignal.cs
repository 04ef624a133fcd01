using BelnoRix;
using strange.extensions.signal.impl;
using UnityEngine;

namespace BelnoRix
{
	/// <summary>
	/// Payload-free signal; its type alone identifies the event.
	/// </summary>
	public class ShowDebugingHudSignal : Signal
	{}
}
