/*
 * Shows a race icon made of a country flag plus either a status sprite or a no-bet icon, with the
 * status worked out from the bet records placed on that race. Calls to Show made before Start only
 * store their arguments, and Start replays them after checking the serialized references. Show
 * picks a state, often through ResolveStatus, and UpdateIconsState then toggles the icons and
 * looks up the sprite name in the serialized mapping list. Setting Locked shows the locker icon
 * and re-shows the current race in the Locked state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Tables;

namespace BelnoRix.AroundTheWorld
{
public class AWRaceIconView : View
{
	[SerializeField]
	private FlagView flagView;

	[SerializeField]
	private GameObject lockerIcon;

	[SerializeField]
	private GameObject noBetIcon;

	[SerializeField]
	private UISprite statusSprite;

	[SerializeField]
	private List<IconStatusMapping> iconStatusMappings;

	/// <summary>
	/// While the state is Undefined, UpdateIconsState activates the status sprite but leaves its
	/// sprite name unchanged.
	/// </summary>
	private AWRaceIconViewState state = AWRaceIconViewState.Undefined;

	private bool locked;

	private bool showOnStart;

	private AWState stateOnStart;

	private bool initialized;

	private IRaceInfo curRaceInfo;

	[Inject]
	public IHPTablesManager Tables { get; private set; }

	public bool Locked {
		get {
			return locked;
		}
		set {
			locked = value;
			GameObjectHelper.SetActive(lockerIcon.gameObject, value);
			if (value) {
				// Show activates the status sprite for any state other than NoBet, so it is hidden
				// again after Show returns.
				Show(curRaceInfo, AWState.Locked);
				GameObjectHelper.SetActive(statusSprite.gameObject, false);
			}
		}
	}

	public void Show(IRaceInfo raceInfo, AWState awState)
	{
		if (!initialized) {
			showOnStart = true;
			stateOnStart = awState;
			curRaceInfo = raceInfo;
			return;
		}
		gameObject.SetActive(true);
		curRaceInfo = raceInfo;
		if (raceInfo == null) {
			// With no race and the view locked, no icon is changed, so the locker view stays as it
			// is.
			if (locked) {
				return;
			}
			if (flagView != null) {
				flagView.Hide();
			}
			state = AWRaceIconViewState.NoBet;
			UpdateIconsState();
			return;
		}
		if (flagView != null) {
			flagView.Show(raceInfo.CountryId);
		}
		// A Complete state forces NoBet whatever bets exist.
		state = awState != AWState.Complete ? ResolveStatus(raceInfo) : AWRaceIconViewState.NoBet;
		UpdateIconsState();
	}

	private void UpdateIconsState()
	{
		GameObjectHelper.SetActive(noBetIcon.gameObject, state == AWRaceIconViewState.NoBet);
		GameObjectHelper.SetActive(statusSprite.gameObject, state != AWRaceIconViewState.NoBet);
		if (state == AWRaceIconViewState.Undefined) {
			return;
		}
		// Find returns the first matching entry; a missing or empty mapping keeps the previous
		// sprite name.
		IconStatusMapping iconStatusMapping = iconStatusMappings.Find((IconStatusMapping p) => p.Key == state);
		string text = (iconStatusMapping == null) ? string.Empty : iconStatusMapping.Value;
		if (!string.IsNullOrEmpty(text)) {
			statusSprite.spriteName = text;
		}
	}

	private AWRaceIconViewState ResolveStatus(IRaceInfo raceInfo)
	{
		// The query is deferred, so each Any below enumerates the table records again.
		IEnumerable<BetRecord.Info> source = from b in Tables.GetRecords<BetRecord.Info>()
		where b.IsPlacedOnRace(raceInfo.EventKey, BetType.AroundTheWorld)
		select b;
		AWRaceIconViewState result = AWRaceIconViewState.Undefined;
		RaceStatus raceStatus = raceInfo.RaceStatus;
		// The branches are checked in order. For example, a Finished race with one Won bet and one
		// Waiting bet yields AwaitingResults, because that branch comes before RaceWon. A Live
		// race with no bets matches no branch and stays Undefined.
		if (raceStatus == RaceStatus.Cancelled) {
			result = AWRaceIconViewState.RaceCancelled;
		}
		else if (raceStatus == RaceStatus.Waiting && !source.Any()) {
			result = AWRaceIconViewState.NoBet;
		}
		else if (source.Any((BetRecord.Info p) => p.BetStatus == BetStatus.Waiting) || (source.Any((BetRecord.Info bet) => bet.IsClosable) && (raceStatus == RaceStatus.Waiting || raceStatus == RaceStatus.Live || raceStatus == RaceStatus.Started))) {
			result = AWRaceIconViewState.AwaitingResults;
		}
		else if (raceStatus == RaceStatus.Finished && source.Any((BetRecord.Info p) => p.BetStatus == BetStatus.Won)) {
			result = AWRaceIconViewState.RaceWon;
		}
		else if (raceStatus == RaceStatus.Finished) {
			result = AWRaceIconViewState.RaceLost;
		}
		else if (source.Any((BetRecord.Info p) => p.BetStatus == BetStatus.Cancelled)) {
			result = AWRaceIconViewState.BetCancelled;
		}
		return result;
	}

	public void Hide()
	{
		GameObjectHelper.SetActive(gameObject, false);
	}

	protected override void Start()
	{
		base.Start();
		this.Check("iconStatusMappings", iconStatusMappings != null, LogType.Warning);
		this.Check("flagView", flagView != null, LogType.Warning);
		this.Check("lockerIcon", lockerIcon != null, LogType.Warning);
		this.Check("noBetIcon", noBetIcon != null, LogType.Warning);
		this.Check("statusSprite", statusSprite != null, LogType.Warning);
		// Set before the replay, so the stored Show call runs in full instead of being stored
		// again.
		initialized = true;
		if (showOnStart) {
			Show(curRaceInfo, stateOnStart);
		}
	}

	[Serializable]
	private class IconStatusMapping : UnityKeyValuePair<AWRaceIconViewState, string>
	{
	}
}
}
