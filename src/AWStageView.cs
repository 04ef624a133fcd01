/*
 * Shows the current stage's races in a sliding side panel, keeping one race view per race drawn
 * from a pool shared by all instances. Show labels the stage, sizes the pool to the race count,
 * gives each view its race in sorted order and, on first opening, flips the button, plays the
 * slide tween and raises OnStageShow. UpdateView enables the panel once stage races exist and,
 * after OnEnable has cached the race list, calls HideAndDisableButton when that list empties. A
 * finished tween on an inactive panel releases every race view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelnoRix;
using BelnoRix.Gui;
using JetBrains.Annotations;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

public class AWStageView : AwSidePanelBase
{
	/// <summary>
	/// Static, so freed race views can be reused by any instance of this panel.
	/// </summary>
	private static readonly ViewPool<AWRaceView, AWStageView> awRaceViewPool = 
			new ViewPool<AWRaceView, AWStageView>();

	[UnityLibrary.Attributes.ReadOnlyAttribute][SerializeField] private AWRaceView raceViewPrefab;
	[SerializeField] private UILabel stageNumberLabel;

	private const string StageNumberText = "Stage ";
	
	private List<AWRaceView> awRaceViews = new List<AWRaceView>();
	
	public event Action OnStageShow;
	public event Action<IRaceInfo> OnRaceSelected;
	
	protected override void Awake()
	{
		base.Awake();
		
		this.Check ( "awRaceIconPrefab", raceViewPrefab != null );
		this.Check ( "stageNumberLabel", stageNumberLabel != null );
	}

	private void OnEnable()
	{
		// for refreshing purposes after screen transition
		cachedRaceInfos = AWData.StageRaces;
		
		if ( positionTweener != null )
		{
			// Lets the pool be released once a closing tween ends.
			positionTweener.AddOnFinished( OnPositionChanged );
		}
	}

	protected override void OnPositionChanged()
	{
		base.OnPositionChanged();
		if ( !active )
		{
			UpdatePool( 0 );
		}
	}

	public override void UpdateView()
	{
		base.UpdateView();
		
		if ( gameObject.activeInHierarchy == false && AWData.StageRaces.Any() )
		{
			EnableButDontShow();
		}
		
		// if raceTracks are already opened and we are waiting to complite this stage
		// and if we are not already in that State and don't wait for race listUpdate
		if( cachedRaceInfos != null )
		{
			cachedRaceInfos = AWData.StageRaces;
			if ( !cachedRaceInfos.Any() )
			{
				HideAndDisableButton();
			}
		}
	}

	public override void Hide()
	{
		base.Hide();
		
		buttonSprite.flip = UIBasicSprite.Flip.Nothing;
	}

	public override bool Show(IEnumerable<IRaceInfo> raceInfos, bool reset)
	{
		// The base is told not to reset; the reset flag is applied to the scroll further down
		// instead.
		if ( !base.Show( raceInfos, false ) )
		{
			return false;
		}
		
		this.stageNumberLabel.text = StageNumberText + AWData.CurrentStage;

		UpdatePool( raceInfos.Count() );

		List<IRaceInfo> sortedRaceInfos = raceInfos.ToList();
		sortedRaceInfos.Sort();

		for ( int i = 0; i < awRaceViews.Count; i++ )
		{
			awRaceViews[i].Show( sortedRaceInfos.ElementAtOrDefault( i ) );
		}

		// Only the first Show after the panel closes plays the tween and raises OnStageShow; later
		// calls just refresh the race views.
		if ( !active )
		{
			buttonSprite.flip = UIBasicSprite.Flip.Horizontally;
			positionTweener.PlayForward();
			active = true;
			
			EventSender.SendEvent(OnStageShow);
		}
		
		if ( scroll != null )
		{
			scroll.UpdatePosition();
			// The scroll returns to its start when asked, or when the content needs no vertical
			// scrolling.
			if ( reset || !scroll.shouldMoveVertically )
			{
				scroll.ResetPosition();
			}
		}

		return true;
	}
	
	private void UpdatePool( int count )
	{
		if ( raceViewPrefab == null ) return;
		
		// Example: with 5 views and count 3, the loop below frees views 3 and 4 and RemoveRange(3,
		// 2) drops them; with count 7, two new views are added and nothing is removed.
		bool needReposition = false;
		while ( awRaceViews.Count < count )
		{
			AWRaceView raceView = awRaceViewPool.MallocView( raceViewPrefab, this, grid != null ? grid.transform : transform );
			awRaceViews.Add( raceView );
			
			// Clicks are forwarded through RaceSelected, so current handlers are always reached.
			raceView.Clicked += RaceSelected;
			needReposition = true;
		}
		
		for ( int i = count; i < awRaceViews.Count; i++ )
		{
			var raceView = awRaceViews[i];
			raceView.Hide();
			raceView.Clicked -= RaceSelected;
			awRaceViewPool.FreeView( awRaceViewPrefabInstanceId, raceView );
			needReposition = true;
		}
		
		awRaceViews.RemoveRange( count, awRaceViews.Count - count );
		
		if( grid != null && needReposition )
		{
			grid.enabled = true;
			grid.Reposition();
		}
	}

	private void EnableButDontShow()
	{
		gameObject.SetActive(true);
		GameObjectHelper.SetActive(buttonSprite, true);
	}

	public void RaceSelected( IRaceInfo raceInfo )
	{
		EventSender.SendEvent( OnRaceSelected, raceInfo );
	}
}
