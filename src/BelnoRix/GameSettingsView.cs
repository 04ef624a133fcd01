/*
 * Shows the game settings panel. When it opens, it copies values from the injected GameSettings
 * into radio toggles and scroll-bar switches, and it writes the controls back only when OnOkButton
 * runs. The injected properties can still be null when Show is first called, so Show sets
 * showOnStart and Start replays the call. Awake checks the serialized references, caches the
 * notification buttons and hooks the update button, which dispatches CheckForUpdatesSignal;
 * OnDestroy unhooks it. The scroll bars act as two-state switches: Show writes 1 or 0, and
 * OnOkButton reads any value above 0.5 as on.
 */
using BelnoRix;
using BelnoRix.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix
{
	public class GameSettingsView : strange.extensions.mediation.impl.View
	{
		/// <summary>
		/// The key/value pair is serializable so each odds type can be bound to its toggle in the
		/// inspector. Show looks entries up by key, and OnOkButton looks them up by checked toggle.
		/// </summary>
		[Serializable]
		public class OddsToggle : UnityKeyValuePair<GameSettings.OddsType, UIToggle>
		{
			public OddsToggle() : base() { }
		}

		[Serializable]
		public class MetricSystemToggle : UnityKeyValuePair<GameSettings.MetricSystemType, UIToggle>
		{
			public MetricSystemToggle() : base() { }
		}

		[SerializeField]
		List<OddsToggle> OddsTypes = new List<OddsToggle>();
		[SerializeField]
		List<MetricSystemToggle> MetricSystemTypes = new List<MetricSystemToggle>();

		[SerializeField]
		SocialServiceView socialServiceView;
		[SerializeField]
		private GameObject notificationsGroup;
		[SerializeField]
		UIScrollBar notificationsToggle;
		[SerializeField]
		UIScrollBar soundsToggle;
		[SerializeField]
		UIScrollBar jackpotAnonuncmentsToggle;
		[SerializeField]
		UIScrollBar tooltipsToggle;
		[SerializeField]
		EventButton checkForUpdatesButton;
		[SerializeField]
		private List<GameObject> showOnHasVersion = new List<GameObject>();

		/// <summary>
		/// Cached in Awake so Show can disable these buttons while notifications are not
		/// initialized.
		/// </summary>
		private UIButton[] notificationsButtons;

		[Inject]
		public Constants Constants { get; set; }

		[Inject]
		public GameSettings GameSettings { get; set; }

		[Inject]
		public CheckForUpdatesSignal CheckForUpdatesSignal { get; set; }

		/// <summary>
		/// Set when Show runs before GameSettings is injected; Start clears it and calls Show once.
		/// </summary>
		bool showOnStart;

		protected override void Awake()
		{
			base.Awake();

			this.Check("socialServiceView", socialServiceView != null, LogType.Error);
			this.Check("OddsTypes", OddsTypes.Any() && OddsTypes.All(p => p.Value != null), LogType.Error);
			this.Check("MetricSystemTypes", MetricSystemTypes.Any() && MetricSystemTypes.All(p => p.Value != null), LogType.Error);
			this.Check("soundsToggle", soundsToggle != null, LogType.Error);
			this.Check("jackpotAnonuncmentsToggle", jackpotAnonuncmentsToggle != null, LogType.Error);
			this.Check("tooltipsToggle", tooltipsToggle != null, LogType.Error);
			// Check returns its condition, so the buttons are cached only when the reference
			// exists.
			if (this.Check("notificationsToggle", notificationsToggle != null, LogType.Error))
			{
				notificationsButtons = notificationsToggle.GetComponentsInChildren<UIButton>();
			}
			this.Check("notificationsGroup", this.notificationsGroup != null, LogType.Error);
			// The click handler is hooked only when the reference exists.
			if (this.Check("checkForUpdatesButton", checkForUpdatesButton != null, LogType.Error))
			{
				checkForUpdatesButton.Clicked += OnCheckForUpdatesButtonClicked;
			}

			GameObjectHelper.SetActive(this.notificationsGroup, true);
		}

		protected override void OnDestroy()
		{
			if (checkForUpdatesButton != null)
			{
				checkForUpdatesButton.Clicked -= OnCheckForUpdatesButtonClicked;
			}
			base.OnDestroy();
		}

		private void OnCheckForUpdatesButtonClicked()
		{
			if (CheckForUpdatesSignal != null)
			{
				CheckForUpdatesSignal.Dispatch();
			}
		}

		protected override void Start()
		{
			base.Start();
			this.Check("GameSettings", GameSettings != null, LogType.Error);
			// The injected values are expected by now, so a deferred Show is replayed here.
			if (showOnStart)
			{
				showOnStart = false;
				Show();
			}
		}

		public void Show()
		{
			if (GameSettings == null)
			{
				showOnStart = true;
				return;
			}

			gameObject.SetActive(true);

			// Only the toggle whose key matches the stored odds type is checked; for example, a
			// stored Decimal checks the Decimal entry.
			var oddsType = OddsTypes.Find(x => x.Key == GameSettings.GameOddsType);
			if (oddsType.Value != null)
			{
				oddsType.Value.Set(true);
			}

			var metricSystem = MetricSystemTypes.Find(x => x.Key == GameSettings.GameMetricSystemType);
			if (metricSystem.Value != null)
			{
				metricSystem.Value.Set(true);
			}

			if (socialServiceView != null)
			{
				socialServiceView.Show();
			}

			if (notificationsToggle != null)
			{
				// When notifications are not initialized, the buttons are disabled and the switch
				// is forced off, even if IsNotificationsEnabled is true.
				foreach (var item in notificationsButtons)
				{
					item.isEnabled = GameSettings.IsNotificationsInitialized;
				}
				notificationsToggle.value = GameSettings.IsNotificationsInitialized && GameSettings.IsNotificationsEnabled ? 1 : 0;
			}
			if (soundsToggle != null)
			{
				soundsToggle.value = GameSettings.IsSoundEnabled ? 1 : 0;
			}
			if (jackpotAnonuncmentsToggle != null)
			{
				jackpotAnonuncmentsToggle.value = GameSettings.IsJackpotAnnouncementEnabled ? 1 : 0;
			}
			// The tooltips switch is synced only while it is active in the hierarchy.
			if (tooltipsToggle != null && tooltipsToggle.gameObject.activeInHierarchy)
			{
				tooltipsToggle.value = GameSettings.IsTooltipsEnabled ? 1 : 0;
			}

			// Any non-empty NewestAppVersion enables the update button and shows every
			// showOnHasVersion object; a null or empty value hides them.
			var hasNewVersion = !string.IsNullOrEmpty(Constants.NewestAppVersion);
			if (checkForUpdatesButton != null)
			{
				checkForUpdatesButton.IsEnabled = hasNewVersion;
			}
			foreach (var item in showOnHasVersion)
			{
				GameObjectHelper.SetActive(item, hasNewVersion);
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);

			if (socialServiceView != null)
			{
				socialServiceView.Hide();
			}
		}

		public void OnOkButton()
		{
			if (GameSettings == null)
			{
				return;
			}

			// These defaults apply when no toggle in the list is checked; otherwise the key of the
			// first checked toggle wins.
			var oddsType = GameSettings.OddsType.Decimal;
			var oddsToggle = OddsTypes.Find(x => x.Value.value);
			if (oddsToggle != null)
			{
				oddsType = oddsToggle.Key;
			}

			var metricSystemType = GameSettings.MetricSystemType.Metric;
			var metricSystemToggle = MetricSystemTypes.Find(x => x.Value.value);
			if (metricSystemToggle != null)
			{
				metricSystemType = metricSystemToggle.Key;
			}

			// A missing scroll bar saves its setting as false. A value of 0.6 saves true and 0.5
			// saves false.
			var isNotificationsEnabled = false;
			if (notificationsToggle != null)
			{
				isNotificationsEnabled = notificationsToggle.value > 0.5f;
			}
			var isSoundEnabled = false;
			if (soundsToggle != null)
			{
				isSoundEnabled = soundsToggle.value > 0.5f;
			}
			var isJackpotAnnouncementEnabled = false;
			if (jackpotAnonuncmentsToggle != null)
			{
				isJackpotAnnouncementEnabled = jackpotAnonuncmentsToggle.value > 0.5f;
			}
			var isTooltipsEnabled = false;
			if (tooltipsToggle != null)
			{
				isTooltipsEnabled = tooltipsToggle.value > 0.5f;
			}

			// The settings are assigned only after every control has been read.
			GameSettings.GameOddsType = oddsType;
			GameSettings.GameMetricSystemType = metricSystemType;
			GameSettings.IsNotificationsEnabled = isNotificationsEnabled;
			GameSettings.IsSoundEnabled = isSoundEnabled;
			GameSettings.IsJackpotAnnouncementEnabled = isJackpotAnnouncementEnabled;
			GameSettings.IsTooltipsEnabled = isTooltipsEnabled;
		}
	}
}
