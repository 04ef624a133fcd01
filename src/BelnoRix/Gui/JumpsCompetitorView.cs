/*
 * Concrete jumps view. Init stores the jumps mediator and sets the base class's initialized flag
 * only when the mediator is non-null. ShowMediator passes every Show from the base class, direct
 * or delayed, to that mediator.
 */
namespace BelnoRix.Gui
{
	/// <summary>
	/// Jumps competitor view.
	/// </summary>
	public sealed class JumpsCompetitorView : HorseCompetitorViewBase, IJumpsCompetitorView
	{
		/// <summary>
		/// User mediator.
		/// </summary>
		private IJumpsCompetitorMediator mediator;

		#region IJumpsCompetitorView
		void IJumpsCompetitorView.Init(IJumpsCompetitorMediator horseMediator)
		{
			mediator = horseMediator;

			// Check if it's has correct mediator
			initialized = mediator != null;

			if (mediator == null)
			{
				UnityEngine.Debug.LogWarning("JumpsCompetitorView has invalid ITrottingCompetitorMediator");
			}
		}

		protected override void  ShowMediator(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			mediator.Show(horseCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
		}
		#endregion IJumpsCompetitorView
	}
}
