// The game's own client factory interface (missing from the sources); ClientFactory (server) and
// ClientStubFactory (offline) implement it.
using BelnoRix.Networking;

namespace BelnoRix
{
	public interface IClientFactory
	{
		IBelnoRixClient GetClient();
	}
}
