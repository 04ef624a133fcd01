using strange.extensions.mediation.impl;

namespace BelnoRix
{
	/// <summary>
	/// The test app's main view, added under the context root by _StartTestAppCommand.
	/// </summary>
	public class _MainView : View
	{
	}
}
