/*
 * An abstract game view that a lobby can show, hide and free. Subclasses report race selection and
 * initialization through the two protected emit methods, which raise the public events through
 * EventSender.
 */
using System;

namespace BelnoRix.Gui
{
	public abstract class Game : global::strange.extensions.mediation.impl.View, IGame
	{
		public abstract bool IsInitialized { get; }

		public abstract BetType BetType { get; }

		public event Action<IRaceInfo> RaceSelected;

		public event Action Initialized;

		public abstract bool IsRaceEnabled(ISportEventKey eventKey);

		public abstract void ShowAndResetView(Action onFinish);

		public abstract void Show(float updateDelay);

		public abstract void Hide();

		public abstract void Free(bool otherGameActivated);

		public abstract string GetWins(IPlayer player, IHPTablesManager tables);

		public abstract string WinsDescription { get; }

		protected void EmitRaceSelected(IRaceInfo raceInfo)
		{
			global::UnityLibrary.Additions.EventSender.SendEvent<IRaceInfo>(this.RaceSelected, raceInfo);
		}

		protected void EmitInitialized()
		{
			global::UnityLibrary.Additions.EventSender.SendEvent(this.Initialized);
		}
	}
}
