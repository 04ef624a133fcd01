// The game's own race tile view interfaces (missing from the sources): ReplacableRaceView
// implements IRaceView; AWRaceMediator and BingoRaceMediator the mediator ones.
using System;

namespace BelnoRix.Gui
{
	public interface IRaceView
	{
		event Action<IRaceInfo> Clicked;
		string CountryId { set; }
		string RacecourseName { set; }
		bool HasInfo { set; }
		void ShowRaceTime(DateTime raceStartTime, RaceStatus raceStatus);
		void ShowRunnerIcon(SportEventType sportEventType, int colorationId);
		void UpdateViewState(IRaceInfo raceInfo, RaceViewState newViewState);
	}

	public interface IAWRaceMediator : IReplacableRaceMediator
	{
	}

	public interface IBingoRaceMediator : IReplacableRaceMediator
	{
	}
}
