/*
 * Presents one dog competitor. Show turns the content object on and passes the competitor key and
 * bet figures to the mediator given through Init. If Init has not yet supplied a non-null
 * mediator, a coroutine checks at each end of frame and makes the call once one arrives. The
 * explicit IDogCompetitorView members let the caller set the name label, coloration icon and
 * jacket. Hide clears the jacket and coloration subviews and turns content off.
 */
using System.Collections;
using UnityEngine;
using UnityLibrary.Helpers;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class DogCompetitorView : CompetitorViewConcrete, IDogCompetitorView
	{
		[SerializeField] private UILabel dogNameLabel;
		[SerializeField] private DogJacketView dogJacketView;
		[SerializeField] private ColorationView dogColorationView;
		[SerializeField] private GameObject content;

		private IDogCompetitorMediator mediator;
		private bool initialized;

		protected override void Awake()
		{
			base.Awake();

			// Only the name label, coloration view and content are asserted; the jacket view is
			// left unchecked and every member that uses it skips it when null.
			this.Check("dogNameLabel", dogNameLabel != null, LogType.Assert);
			this.Check("dogColorationView", dogColorationView != null, LogType.Assert);
			this.Check("content", content != null, LogType.Assert);
		}

		public void Init(IDogCompetitorMediator mediator)
		{	
			this.mediator = mediator;
			// Only a non-null mediator sets the flag, so after Init(null) every Show keeps waiting
			// in its coroutine.
			initialized = mediator != null;

			if (mediator == null)
			{
				Debug.LogWarning("DogsCompetitorView has invalid ITrottingCompetitorMediator");
			}
		}

		public override void Show(ISportEventItemKey dogCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			GameObjectHelper.SetActive(content, true);

			if (initialized)
			{
				mediator.Show(dogCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
			}
			else	
			{
				// Each early Show starts its own coroutine holding its own arguments. Once the
				// mediator arrives, every waiting call reaches it, not just the last one.
				StartCoroutine(CallShow(dogCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin));
			}
		}

		private IEnumerator CallShow(ISportEventItemKey dogCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			while (!initialized)
			{
				// Waits one frame at a time; if no non-null mediator is ever supplied, this loop
				// never ends.
				yield return new WaitForEndOfFrame();
			}
			
			mediator.Show(dogCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
		}

		public override void Hide()
		{
			if (dogJacketView != null)
			{	
				dogJacketView.Hide();
			}
			if (dogColorationView != null)
			{	
				dogColorationView.Hide();
			}

			GameObjectHelper.SetActive(content, false);
		}

		#region IDogCompetitorView
		string IDogCompetitorView.DogName
		{
			get
			{
				// Without a label the name reads as an empty string, so a mediator that keeps it
				// as a default gets empty text.
				return dogNameLabel != null ? dogNameLabel.text : string.Empty;
			}
			
			set
			{
				if (dogNameLabel != null)
				{	
					dogNameLabel.text = value;
				}
			}
		}

		void IDogCompetitorView.ShowIcon(SportEventType sportEventType, int colorationId)
		{
			if (dogColorationView != null)
			{	
				dogColorationView.Show(sportEventType, colorationId);
			}
		}

		void IDogCompetitorView.ShowJacket(int jacketId)
		{
			if (dogJacketView != null)
			{
				// A jacket id of -1 means no jacket: the jacket view is hidden instead of shown.
				if (jacketId != -1)
				{
					dogJacketView.Show(jacketId);
				}
				else
				{
					dogJacketView.Hide();
				}
			}
		}
		#endregion IDogCompetitorView
	}
}
