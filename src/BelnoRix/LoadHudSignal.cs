/*
 * Payload-free signal; its type alone identifies the event to listeners.
 */
using BelnoRix;
using strange.extensions.signal.impl;

namespace BelnoRix
{
	public class LoadHudSignal : Signal
	{ }
}
