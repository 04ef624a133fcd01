/*
 * Signal raised with the event key of a shown scene.
 */
using strange.extensions.signal.impl;

namespace BelnoRix
{
	public class SceneShownSignal : Signal<ISportEventKey>
	{ 
	}
}
