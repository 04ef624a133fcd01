/*
 * Base mediator for a race view: on registration it subscribes the subclass's click handler to the
 * injected view, and on removal it unsubscribes; subclasses supply Show and the handler.
 */
namespace BelnoRix.Gui
{
	using UnityEngine;

	using strange.extensions.mediation.impl;

	public abstract class RaceMediatorBase<TRaceView> : Mediator, IRaceMediator where TRaceView : IRaceView
	{
		[Inject]
		public TRaceView RaceView { get; protected set; }

		public abstract void Show(IRaceInfo raceInfo);

		protected abstract void OnViewClicked(IRaceInfo raceInfo);

		public override void OnRegister()
		{
			base.OnRegister();

			this.RaceView.Clicked += OnViewClicked;
		}

		public override void OnRemove()
		{
			if (this.RaceView != null)
			{
				this.RaceView.Clicked -= OnViewClicked;
			}

			base.OnRemove();
		}
	}
}
