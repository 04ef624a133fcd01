// The game's own competitor interface (missing from the sources): what callers read of a runner;
// CompetitorRecord<T, TInfo>.Info implements it.
using System;

namespace BelnoRix
{
	/// <summary>
	/// Comparable, so a list of competitors sorts runners first, then by shortest odds.
	/// </summary>
	public interface ICompetitorInfo : IComparable<ICompetitorInfo>
	{
		ISportEventItemKey Key { get; }
		SportEventType SportEventType { get; }
		string Name { get; }
		int Number { get; }
		CompetitorStatus Status { get; }
		bool IsDefinite { get; }
		int WinNumerator { get; }
		int WinDenominator { get; }
		int PlaceNumerator { get; }
		int PlaceDenominator { get; }
		int Place { get; }
		bool HasInfo { get; }
		int ColorationId { get; }
	}
}
