// The game's own Around the World game of the lobby (missing from the sources): the games map's entry for BetType.AroundTheWorld.
using System;
using BelnoRix.AroundTheWorld;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Around the World in the lobby: its view shows the player's stage; the globe is one of the objects it shows.
	/// </summary>
	public class AWGame : GameBase<AWGameView>
	{
		public override BetType BetType
		{
			get { return BetType.AroundTheWorld; }
		}

		public override bool IsRaceEnabled(ISportEventKey eventKey)
		{
			return AWGameManager.IsRaceEnabled(
				Tables.GetRecord<IRaceInfo>(eventKey),
				Tables.GetRecords<BetRecord.Info>(),
				RacecourseContextsManager,
				DateTimeProvider,
				Constants);
		}

		public override void ShowAndResetView(Action onFinish)
		{
			if (gameView != null)
			{
				gameView.Show(0f);
			}
			EventSender.SendEvent(onFinish);
		}
	}
}
