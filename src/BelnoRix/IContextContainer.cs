// The game's own context container interface (missing from the sources): the app root's list of
// running contexts, walked by the debug HUD commands.
using System.Collections.Generic;
using strange.extensions.context.impl;

namespace BelnoRix
{
	public interface IContextContainer
	{
		IEnumerable<Context> ContextList { get; }
	}
}
