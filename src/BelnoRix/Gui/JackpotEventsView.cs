/*
 * Announces recent jackpot winners one at a time through a JackpotWinnersView. When the last
 * jackpot key in MiscData changes, UpdateData dispatches a signal to refresh the jackpot event
 * table. Table changes and social login changes then drive UpdateView. UpdateView picks the first
 * event that still owes an announcement, asks the social service for one winner, and opens the
 * winners view once that winner's icon is available. The number of winners already shown per event
 * is kept as hash/count pairs in PlayerPrefs, and events whose social lookup failed are held back
 * for a while. Announcements are spaced at least minJackpotEventShowDelay seconds apart by a
 * coroutine that reruns UpdateView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using UnityLibrary.SocialService;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
	public class JackpotEventsView : strange.extensions.mediation.impl.View
	{
		#region Constants
		#region Inspector
		#endregion
		#region Values
		/// <summary>
		/// At most this many winners per event are announced, one per ShowJackpotEvent call.
		/// </summary>
		private const int maxWinnerShowCount = 3;
		/// <summary>
		/// Only the newest this-many pairs are written to PlayerPrefs; the in-memory list keeps all
		/// of them.
		/// </summary>
		private const int maxWinnerSaveCount = 10;
		#endregion
		#endregion

		#region Inject

		[Inject]
		public IMiscData MiscData { get; set; }

		[Inject]
		public GameSettings GameSettings { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public BelnoRix.Networking.IBelnoRixClient Client { get; set; }

		[Inject]
		public IGuiSocialService SocialService { get; set; }

		[Inject]
		public UpdateJackpotEventsSignal UpdateJackpotEventsSignal { get; set; }

		[Inject]
		public IDateTimeProvider DateTimeProvider { get; set; }

		#endregion

		#region Inspector
		[SerializeField]
		private JackpotWinnersView jackpotWinnersView;
		#endregion

		#region Variables
		private JackpotEventTable jackpotEventTable;
		/// <summary>
		/// The realtimeSinceStartup value of the last announcement, used to throttle UpdateView.
		/// </summary>
		private float lastJackpotEventShowTime;

		/// <summary>
		/// Key whose table refresh has completed; requestedJackpotEventKey is the key still in
		/// flight, so neither is dispatched twice.
		/// </summary>
		private ISportEventKey lastJackpotEventKey;
		private ISportEventKey requestedJackpotEventKey;

		private bool initialized;
		/// <summary>
		/// Set when Show is called before Start has run; Start then performs the deferred update.
		/// </summary>
		private bool showOnStart;

		/// <summary>
		/// Pairs of event CompositeIdHash and the count of winners already shown; null when nothing
		/// is stored.
		/// </summary>
		private List<UnityKeyValuePair<long, int>> shownJackpotEventKeys;
		/// <summary>
		/// Maps CompositeIdHash to the realtimeSinceStartup of its last failed social lookup.
		/// </summary>
		private Dictionary<long, float> failedToShowJackpotEventKeys;

		#endregion
		#region Debug settings
		private int minJackpotEventShowDelay = 15;
		private int minFailedJackpotEventShowDelay = 90;
		private int maxEventShowStartDelay = 3600; //! Don't show winners for events that started more than hour (3600 sec) ago.
		#endregion
		private const string ShownJackpotEventKeysName = "shownJackpotEvents";

		#region Unity events

		protected override void Start()
		{
			base.Start();
			this.Check("jackpotWinnersView", jackpotWinnersView != null, LogType.Warning);
			if(this.Check("MiscData", MiscData != null))
			{
				MiscData.Changed += OnMiscDataChanged;
			}
			if(this.Check("Tables", Tables != null))
			{
				jackpotEventTable = Tables.GetTable<JackpotEventTable>();
			}
			if(this.Check("JackpotEventTable", jackpotEventTable != null))
			{
				jackpotEventTable.Changed += OnJackpotEventTableChanged;
			}
			if(this.Check("SocialService", SocialService != null))
			{
				SocialService.LoggedIn += OnSocialServiceChanged;
				SocialService.LoggedOut += OnSocialServiceChanged;
			}

			// Runs before initialized is set, so the first UpdateView already filters by persisted
			// counts.
			LoadShownJackpotKeys();

			initialized = true;
			if(showOnStart)
			{
				UpdateView();
				showOnStart = false;
			}

			Show();
		}

		protected override void OnDestroy()
		{
			if(MiscData != null)
			{
				MiscData.Changed -= OnMiscDataChanged;
			}
			if(jackpotEventTable != null)
			{ 
				jackpotEventTable.Changed -= OnJackpotEventTableChanged;
			}
			if(SocialService != null)
			{
				SocialService.LoggedIn -= OnSocialServiceChanged;
				SocialService.LoggedOut -= OnSocialServiceChanged;
			}
			base.OnDestroy();
		}
		#endregion

		#region Private
		private void LoadShownJackpotKeys()
		{
			string shownJackpotEventKeysJson = PlayerPrefsManager.GetString(ShownJackpotEventKeysName);
			if(!string.IsNullOrEmpty(shownJackpotEventKeysJson))
			{
				try
				{
					// Malformed JSON falls to the catch below and leaves the list null, so every
					// event is treated as never shown.
					var shownJackpotEventKeysArray = JsonSerializer.Deserialize<UnityKeyValuePair<long, int>[]>(shownJackpotEventKeysJson);
					shownJackpotEventKeys = shownJackpotEventKeysArray != null ? shownJackpotEventKeysArray.ToList() : null;
				}
				catch(Exception e)
				{
					shownJackpotEventKeys = null;
					Debug.LogWarningFormat("JackpotEventsView failed to load shownJackpotEventKeys due to error: '{0}'", e);
				}
			}
			else
			{
				shownJackpotEventKeys = null;
			}
		}

		private void SaveShownJackpotKeys()
		{
			string shownJackpotEventKeysJson = null;
			// Example: with 12 pairs, Skip(2) keeps the newest 10 for saving.
			if(JsonSerializer.Serialize(shownJackpotEventKeys != null ? shownJackpotEventKeys.Skip(Math.Max(0, shownJackpotEventKeys.Count - maxWinnerSaveCount)) : null, out shownJackpotEventKeysJson))
			{
				PlayerPrefsManager.SetString(ShownJackpotEventKeysName, shownJackpotEventKeysJson);
			}
			else
			{
				Debug.LogWarning("JackpotEventsView failed to shave shownJackpotEventKeys");
			}
		}
		#endregion

		#region Public
		#region Signals

		#endregion
		#region Methods
		/// <summary>
		/// Before Start has run, this only flags showOnStart; Start calls Show itself once
		/// injections are available.
		/// </summary>
		public void Show()
		{
			gameObject.SetActive(true);
			if(!initialized)
			{
				showOnStart = true;
				return;
			}
			UpdateData();
			UpdateView();
		}

		public void Hide()
		{
			// Clearing the pending key lets the same key be requested again after the next Show.
			requestedJackpotEventKey = null;
			gameObject.SetActive(false);
		}
		#endregion
		#endregion
		#region Handlers
		private void OnMiscDataChanged()
		{
			UpdateData();
		}

		private void OnJackpotEventTableChanged()
		{
			UpdateView();
		}

		private void OnSocialServiceChanged()
		{
			UpdateView();
		}
		#endregion

		private void UpdateData()
		{
			// Refreshes are skipped while the tutorial runs, while the object is inactive, or
			// without a connected client.
			if(Tutorial.SimpleTutorialController.isStarted || !gameObject.activeSelf || jackpotEventTable == null || MiscData == null) return;

			if(MiscData.LastJackpotEventKey == null || !MiscData.LastJackpotEventKey.IsValid) return;
			if(UpdateJackpotEventsSignal == null || Client == null || Client.State != ClientState.Connected) return;

			// Dispatches only for a key that is neither completed nor pending. On success the
			// pending key becomes the completed one; on error it is cleared so a later MiscData
			// change can retry.
			if(!MiscData.LastJackpotEventKey.Equals(lastJackpotEventKey) && !MiscData.LastJackpotEventKey.Equals(requestedJackpotEventKey))
			{
				requestedJackpotEventKey = MiscData.LastJackpotEventKey;
				UpdateJackpotEventsSignal.Dispatch(
					() =>
					{
						lastJackpotEventKey = requestedJackpotEventKey;
						requestedJackpotEventKey = null;
					},
					error =>
					{
						requestedJackpotEventKey = null;
					});
			}
		}

		private IEnumerable<JackpotEventRecord.Info> GetNotShownJackpotEvents()
		{
			if(jackpotEventTable == null || DateTimeProvider == null) return null;

			// An event qualifies when it has a valid key, a positive amount and at least one
			// winner ID. It must also have started under maxEventShowStartDelay seconds ago; 0 or
			// less disables this check. It must not have a stored count reaching min(3, winner
			// count); for example, an event with 2 winners and a stored count of 2 is excluded.
			// Any failed lookup must be older than minFailedJackpotEventShowDelay seconds.
			return jackpotEventTable.Data.Where(e => e.Key.IsValid && e.JackpotAmount > 0 && e.WinnersFbIDs != null && e.WinnersFbIDs.Length > 0
				&& (maxEventShowStartDelay <= 0 || (DateTimeProvider.UtcNow - e.StartTime).TotalSeconds < maxEventShowStartDelay) //! Not old event (started not long ago)
				&& (shownJackpotEventKeys == null || !shownJackpotEventKeys.Any(p => (p.Value >= maxWinnerShowCount || p.Value >= e.WinnersFbIDs.Length) && p.Key == e.Key.CompositeIdHash))
				&& (failedToShowJackpotEventKeys == null || !failedToShowJackpotEventKeys.ContainsKey(e.Key.CompositeIdHash) || Time.realtimeSinceStartup - failedToShowJackpotEventKeys[e.Key.CompositeIdHash] > minFailedJackpotEventShowDelay));
		}

		private IEnumerable<string> GetNotShownJackpotWinners(JackpotEventRecord.Info jackpotInfo)
		{
			if(jackpotInfo == null || jackpotInfo.WinnersFbIDs == null) return null;

			// A stored count of zero counts as no record. Example: with count 1 and five IDs,
			// Take(3).Skip(1) yields the second and third winners.
			var shownWinnersCount = shownJackpotEventKeys.FirstOrDefault(p => p.Key == jackpotInfo.Key.CompositeIdHash && p.Value > 0);
			if(shownWinnersCount != null)
			{
				return shownWinnersCount.Value < maxWinnerShowCount ? jackpotInfo.WinnersFbIDs.Take(maxWinnerShowCount).Skip(shownWinnersCount.Value) : null;
			}
			else
			{
				return jackpotInfo.WinnersFbIDs.Take(maxWinnerShowCount);
			}
		}

		private IEnumerator DelayedUpdateView(float delay)
		{
			yield return new WaitForSeconds(delay);

			UpdateView();
		}

		private void UpdateView()
		{
			if(!gameObject.activeSelf || SocialService == null
				|| !SocialService.IsInitialized || !SocialService.IsLoggedIn
				|| Client == null || Client.State != ClientState.Connected) return;

			var notShownEvents = GetNotShownJackpotEvents().ToList();
			// Cancels any pending delayed rerun so that at most one is scheduled from here.
			StopAllCoroutines();
			// Throttle example: last shown at 100 s and now 108 s, so UpdateView reruns after 7 s.
			if(notShownEvents != null && notShownEvents.Any() && (Time.realtimeSinceStartup - lastJackpotEventShowTime) < minJackpotEventShowDelay)
			{
				StartCoroutine(DelayedUpdateView(minJackpotEventShowDelay - (Time.realtimeSinceStartup - lastJackpotEventShowTime)));
				return;
			}

			bool showed = false;
			// With announcements disabled nothing is shown, but the rerun below still fires when
			// more than one event is waiting.
			if(notShownEvents != null && notShownEvents.Any() && GameSettings.IsJackpotAnnouncementEnabled)
			{
				showed = ShowJackpotEvent(notShownEvents.First());
			}
			// Reschedules when this event still has winners left or other events are waiting.
			if(showed || notShownEvents.Count > 1)
			{
				StartCoroutine(DelayedUpdateView(minJackpotEventShowDelay));
			}
		}

		/// <summary>
		/// Requests social data for the next unshown winner and counts that winner as shown here,
		/// independent of the callback's outcome. Returns true when this event has further winners
		/// after this one.
		/// </summary>
		private bool ShowJackpotEvent(JackpotEventRecord.Info jackpotEvent)
		{
			var sportEventCompositeIdHash = jackpotEvent.Key.CompositeIdHash;
			if(shownJackpotEventKeys == null)
			{
				shownJackpotEventKeys = new List<UnityKeyValuePair<long, int>>();
			}

			var shownWinnersCount = shownJackpotEventKeys.FirstOrDefault(p => p.Key == sportEventCompositeIdHash);
			var notShownWinners = GetNotShownJackpotWinners(jackpotEvent);
			var winnersToShow = notShownWinners.Take(1).ToArray();
			SocialService.GetUsers(winnersToShow, 0, users =>
				{
					// On a failed lookup, this stamps the failure time, lowers the event's stored
					// count by one (not below zero) and saves, so the winner can be offered again
					// after the failure delay.
					if(users == null || !users.Any())
					{
						Debug.LogWarningFormat("JackpotEventsView failed to show winners for event with '{0}' ID due to failed to get social data for following users: ['{1}']", jackpotEvent.Key, string.Join("', '", winnersToShow));
						if(minFailedJackpotEventShowDelay > 0)
						{
							if(failedToShowJackpotEventKeys == null)
							{
								failedToShowJackpotEventKeys = new Dictionary<long, float>();
							}
							if(failedToShowJackpotEventKeys.ContainsKey(sportEventCompositeIdHash))
							{
								failedToShowJackpotEventKeys[sportEventCompositeIdHash] = Time.realtimeSinceStartup;
							}
							else
							{
								failedToShowJackpotEventKeys.Add(sportEventCompositeIdHash, Time.realtimeSinceStartup);
							}
							if(shownJackpotEventKeys != null)
							{ 
								var winnerCount = shownJackpotEventKeys.FirstOrDefault(p => p.Key == sportEventCompositeIdHash);
								if(winnerCount != null)
								{
									winnerCount.Value = Math.Max(winnerCount.Value - 1, 0);
								}
								SaveShownJackpotKeys();
							}
						}
						return;
					}

					// A successful lookup lifts any earlier failure hold for this event.
					if(failedToShowJackpotEventKeys != null && failedToShowJackpotEventKeys.ContainsKey(jackpotEvent.Key.CompositeIdHash))
					{
						failedToShowJackpotEventKeys.Remove(jackpotEvent.Key.CompositeIdHash);
					}
					var singleUser = users.Take(1);
					var winner = singleUser.FirstOrDefault();
					if(jackpotWinnersView != null)
					{
						// The winners view opens only after the icon has been loaded or taken from
						// the buffer.
						WWWLoader<Texture2D>.LoadFromBufferOrDownload(winner.IconUrl, w => 
						{
							jackpotWinnersView.Show(jackpotEvent.Key, jackpotEvent.EventName, jackpotEvent.StartTime, jackpotEvent.JackpotAmount, jackpotEvent.Payoff, singleUser, SocialService.UserId);
						});
					}
				});

			if(shownWinnersCount == null)
			{
				shownJackpotEventKeys.Add(new UnityKeyValuePair<long, int>(sportEventCompositeIdHash, 1));
			} 
			else
			{
				shownWinnersCount.Value++;
			}
			SaveShownJackpotKeys();

			// Starts the minJackpotEventShowDelay window checked in UpdateView.
			lastJackpotEventShowTime = Time.realtimeSinceStartup;
			// Example: three winners unshown and one taken now gives 3 > 1, which is true.
			return notShownWinners.Count() > winnersToShow.Length;
		}
	}
}
