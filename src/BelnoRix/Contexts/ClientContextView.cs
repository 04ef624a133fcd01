using strange.extensions.context.impl;

namespace BelnoRix
{
	/// <summary>
	/// The root of a scene that runs under the main context: its views register with the first context.
	/// </summary>
	public class ClientContextView : ContextView
	{
	}
}
