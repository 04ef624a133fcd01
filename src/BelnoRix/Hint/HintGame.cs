// The game's own hint game enum (missing from the sources), written from its callers.
namespace BelnoRix.Hint
{
	/// <summary>
	/// The game a tutorial hint belongs to; ANY matches every game, LOBBY is the lobby's regular races.
	/// </summary>
	public enum HintGame
	{
		ANY,
		LOBBY
	}
}
