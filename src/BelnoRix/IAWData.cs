// The game's own Around the World data interfaces (missing from the sources); AWData and
// AWStageSummary implement them.
using System;
using System.Collections.Generic;
using UnityLibrary.Debuging;

namespace BelnoRix
{
	/// <summary>
	/// Read-only interfaces of the Around the World game. IAWData exposes the game's times, stage,
	/// race counts, scores, bets and race lists, and its Summary property hands out an
	/// IAWStageSummary. That summary's flags answer yes/no questions about a stage. Neither
	/// interface has setters.
	/// </summary>
	public interface IAWData : IGuiDebug
	{
		/// <summary>
		/// The event carries no arguments, so a subscriber re-reads whichever properties it shows.
		/// </summary>
		event Action Changed;
		DateTime GameStartTime { get; }
		DateTime StageStartTime { get; }
		bool IsGameTimedOut { get; }
		int CurrentStage { get; }
		int RaceCount { get; }
		int NextStageRaceCount { get; }
		int FreeBetReplace { get; }
		long TotalScore { get; }
		long TotalWinnig { get; }
		long CurrentStageWinning { get; }
		long AditionalBonus { get; }
		long CurrentStageScore { get; }
		IEnumerable<BetRecord.Info> Bets { get; }
		IEnumerable<IRaceInfo> StageRaces { get; }
		IEnumerable<IRaceInfo> RacesToBet { get; }
		/// <summary>
		/// Each inner sequence is its own group of races, read separately from the outer one.
		/// </summary>
		IEnumerable<IEnumerable<IRaceInfo>> HistoryRaces { get; }
		IAWStageSummary Summary { get; }
		int WinningRaceCount { get; }
		int LostRaceCount { get; }
		int CancelledRaceCount { get; }
	}

	public interface IAWStageSummary
	{
		bool IsStageComplete { get; }
		bool HasWaitingBet { get; }
		bool HasLostRace { get; }
		bool HasCancelledRace { get; }
		bool HasAnyBet { get; }
		bool CanPlaceBet { get; }
		bool CanBeRestarted { get; }
	}
}
