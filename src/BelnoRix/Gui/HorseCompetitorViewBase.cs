/*
 * Base class for horse-style competitor views. It holds the name labels, the silks and coloration
 * subviews and the content object. Show turns content on and calls the abstract ShowMediator at
 * once when initialized is set. Otherwise a coroutine waits frame by frame for it. The name, icon
 * and silks members are what mediators write to, and each one skips a missing reference.
 */
using System.Collections;
using UnityEngine;
using UnityLibrary.Helpers;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public abstract class HorseCompetitorViewBase : CompetitorViewConcrete
	{
		[SerializeField] private UILabel horseNameLabel;
		[SerializeField] private UILabel jockeyNameLabel;
		[SerializeField] private JockeySilkView jockeySilksView;
		[SerializeField] private ColorationView horseColorationView;
		[SerializeField] private GameObject content;

		/// <summary>
		/// Only subclasses set this flag, in their Init; the base class only reads it.
		/// </summary>
		protected bool initialized;

		/// <summary>
		/// Called only after initialized is true, so implementations can use their mediator
		/// directly.
		/// </summary>
		protected abstract void ShowMediator(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin);

		protected override void Awake()
		{
			base.Awake();
			
			// The jockey label and silks view are not asserted; their members quietly skip them
			// when unset.
			this.Check("horseNameLabel", horseNameLabel != null, LogType.Assert);
			this.Check("horseColorationView", horseColorationView != null, LogType.Assert);
			this.Check("content", content != null, LogType.Assert);
		}

		public override void Show(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			GameObjectHelper.SetActive(content, true);

			if (initialized)
			{
				ShowMediator(horseCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
			}
			else	
			{
				// Every early call starts its own waiting coroutine with its own arguments, and
				// each one fires once initialized becomes true.
				StartCoroutine(CallShow(horseCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin));
			}
		}

		private IEnumerator CallShow(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			while (!initialized)
			{
				// If a subclass never sets initialized, this loop never ends.
				yield return new WaitForEndOfFrame();
			}
			
			ShowMediator(horseCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
		}

		public override void Hide()
		{
			if (jockeySilksView != null)
			{	
				jockeySilksView.Hide();
			}
			if (horseColorationView != null)
			{	
				horseColorationView.Hide();
			}

			GameObjectHelper.SetActive(content, false);
		}

		public string HorseName 
		{
			get
			{
				// A missing label reads as empty, so a mediator default taken from it is also
				// empty.
				return horseNameLabel != null ? horseNameLabel.text : string.Empty;
			}
			
			set
			{
				if (horseNameLabel != null)
				{	
					horseNameLabel.text = value;
				}
			}
		}

		public string JockeyName 
		{
			get
			{
				return jockeyNameLabel != null ? jockeyNameLabel.text : string.Empty;
			}
			
			set
			{
				if (jockeyNameLabel != null)
				{	
					jockeyNameLabel.text = value;
				}
			}
		}

		/// <summary>
		/// The coloration id is a long here, while the dog view passes an int.
		/// </summary>
		public void ShowIcon(SportEventType sportEventType, long colorationId)
		{
			if (horseColorationView != null)
			{	
				horseColorationView.Show(sportEventType, colorationId);
			}
		}

		public void ShowSilks(ISportEventItemKey competitorId)
		{
			if (jockeySilksView != null)
			{	
				jockeySilksView.Show(competitorId);
			}
		}
	}
}
