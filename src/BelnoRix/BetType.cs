// The game's own bet enums (missing from the sources), written from their callers.
namespace BelnoRix
{
	/// <summary>
	/// Sent to and read from the server as its int value (betType=2 is bingo in the share link);
	/// -1 is the "missing" marker, as in the other server enums.
	/// </summary>
	public enum BetType
	{
		Undefined = -1,
		Lobby = 1,
		Bingo = 2,
		AroundTheWorld = 3
	}

	/// <summary>
	/// The server's bet status id; ids outside the enum read as Undefined.
	/// </summary>
	public enum BetStatus
	{
		Undefined = -1,
		Waiting = 1,
		Won = 2,
		Lost = 3,
		Cancelled = 4,
		Closed = 5
	}

	/// <summary>
	/// The server's competitor status id; ids outside the enum read as Undefined.
	/// </summary>
	public enum CompetitorStatus
	{
		Undefined = -1,
		Runner = 1,
		NonRunner = 2,
		Reserve = 3,
		Doubtful = 4
	}
}
