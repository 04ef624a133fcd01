/*
 * Lays out the around-the-world progress as a horizontal row of stage views: completed stages, the
 * current stage waiting, and a locked next stage unless the game has timed out. Show sizes a pool
 * of stage views from the injected IAWData, fills each with its stage number, state and races,
 * then places them left to right and sizes the scroll collider. Hide returns every view to a pool
 * shared by all instances. A click on any stage view is raised as OnStateClicked with that stage's
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using BelnoRix.Gui;

namespace BelnoRix.AroundTheWorld
{
	public class AWProgressView : View
	{
		private static readonly ViewPool<AWStateView, AWProgressView> awRaceIconViewPool = 
				new ViewPool<AWStateView, AWProgressView>();

		[Inject]
		public IAWData AWData { get; set; }

		[UnityLibrary.Attributes.ReadOnlyAttribute][SerializeField] private AWStateView awStateViewPrefab;
		/// <summary>
		/// Key under which surplus stage views are returned to the shared pool.
		/// </summary>
		private int awStateViewPrefabInstanceId;
		private List<AWStateView> awStates = new List<AWStateView>();
		[SerializeField] private float offset = 50f;
		[SerializeField] private Transform stagesHolder;
		[SerializeField] private UIScrollView scrollView;
		[SerializeField] private BoxCollider2D scrollCollider;

		public event Action<int> OnStateClicked;

		protected override void Awake()
		{
			base.Awake();

			if ( this.Check( "awRaceIconPrefab", awStateViewPrefab != null ) )
				awStateViewPrefabInstanceId = awStateViewPrefab.GetInstanceID();
			this.Check( "stagesHolder", stagesHolder != null );
			this.Check( "scrollView", scrollView != null );
			this.Check( "scrollCollider", scrollCollider != null );
		}

		public void Show()
		{
			gameObject.SetActive( true );

			int stagesCount = AWData.CurrentStage;

			// Example: CurrentStage 3 without timeout gives 4 views, with stages 1 and 2 complete,
			// 3 waiting and 4 locked; after timeout there are 3 views and stage 3 is waiting in
			// the last one.
			if ( !AWData.IsGameTimedOut )
				stagesCount += 1;

			UpdatePool( stagesCount );

			// AWState.Complete
			for ( int i = 0; i < AWData.CurrentStage - 1; i++ )
			{
				AWStateView wa = awStates[i];
				// History entry i holds the races of stage i+1; a missing entry is passed as null
				// with a race count of 0.
				wa.Show( i + 1, AWState.Complete,
						 AWData.HistoryRaces.ElementAtOrDefault( i ),
						 AWData.HistoryRaces.ElementAtOrDefault( i ) != null ? AWData.HistoryRaces.ElementAt( i ).Count() : 0,
						 AWData.IsGameTimedOut );
			}

			// AWState.Waiting
			AWStateView wr = !AWData.IsGameTimedOut ? awStates[awStates.Count - 2] : awStates.Last();
			// An empty current race list is passed as null, while the count comes from
			// AWData.RaceCount rather than from the list.
			wr.Show( AWData.CurrentStage, AWState.Waiting, AWData.StageRaces.Count() != 0 ? AWData.StageRaces : null,
					 AWData.RaceCount, AWData.IsGameTimedOut );

			// AWState.Locked
			if ( !AWData.IsGameTimedOut )
			{
				AWStateView nxtWr = awStates[awStates.Count - 1];
				nxtWr.Show( AWData.CurrentStage + 1, AWState.Locked, null, AWData.NextStageRaceCount, AWData.IsGameTimedOut );
			}

			ArrangeStagesTransforms();
		}

		public void Hide()
		{
			UpdatePool( 0 );
			gameObject.SetActive( false );
		}

		private void UpdatePool( int count )
		{
			if ( awStateViewPrefab == null ) return;

			while ( awStates.Count < count )
			{
				var awRaceIconView = awRaceIconViewPool.MallocView( awStateViewPrefab, this, stagesHolder ?? transform );
				awStates.Add( awRaceIconView );
				awRaceIconView.OnCliked += OnStageClicked;
			}
			for ( int i = count; i < awStates.Count; i++ )
			{
				var awRaceIconView = awStates.ElementAt( i );
				awRaceIconView.Hide();
				awRaceIconView.OnCliked -= OnStageClicked;
				awRaceIconViewPool.FreeView( awStateViewPrefabInstanceId, awRaceIconView );
			}
			awStates.RemoveRange( count, awStates.Count - count );
		}

		private void ArrangeStagesTransforms()
		{
			float totalWidthOffset = 0;
			for ( int i = 0; i < awStates.Count; i++ )
			{
				AWStateView wr;
				float calculatedOffset;

				wr = awStates[i];
				// time to arrange next frame
				if ( i > 0 )
				{
					// Each view after the first is placed at the previous view's right-side offset
					// plus the serialized gap; the first stays at zero.
					calculatedOffset = awStates[i - 1].MyRightSideOffset + offset;
					wr.SetOffset( calculatedOffset );
				}
				else
					calculatedOffset = 0;

				wr.transform.localPosition = Vector3.right * calculatedOffset;
				
				totalWidthOffset += calculatedOffset;
			}

			if ( scrollView != null )
			{
                scrollView.ResetPosition();
			}

			if ( scrollCollider != null )
				scrollCollider.size = new Vector2( totalWidthOffset, scrollCollider.size.y );
		}

		// EXTERNAL

		private void OnStageClicked(AWStateView awStateView)
		{
			EventSender.SendEvent<int>(OnStateClicked, awStateView.StageNumber);
		}
	}
}
