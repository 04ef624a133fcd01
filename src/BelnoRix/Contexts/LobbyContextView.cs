using strange.extensions.context.impl;

namespace BelnoRix
{
	/// <summary>
	/// The lobby scene's root: its context is the main context.
	/// </summary>
	public class LobbyContextView : ContextView
	{
		private void Awake()
		{
			// The context has to exist in Awake so it is ready before other objects' Start.
			context = new MainContext(this);
		}
	}
}
