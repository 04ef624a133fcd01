/*
 * Concrete horse view. Init stores the mediator and sets the base class's initialized flag when
 * the mediator is non-null. ShowMediator forwards the base's direct or coroutine-delayed Show
 * calls to that mediator.
 */
namespace BelnoRix.Gui
{
	public sealed class HorseCompetitorView : HorseCompetitorViewBase, IHorseCompetitorView
	{
		/// <summary>
		/// User mediator.
		/// </summary>
		private IHorseCompetitorMediator mediator;

		#region IHorsesCompetitorView
		void IHorseCompetitorView.Init(IHorseCompetitorMediator horseMediator)
		{
			mediator = horseMediator;

			// Check if it's has correct mediator
			initialized = mediator != null;

			if (mediator == null)
			{
				UnityEngine.Debug.LogWarning("HorseCompetitorView has invalid ITrottingCompetitorMediator");
			}
		}

		protected override void  ShowMediator(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			mediator.Show(horseCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
		}
		#endregion IHorsesCompetitorView
	}
}
