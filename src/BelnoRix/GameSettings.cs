/*
 * Keeps the player's settings (odds format, unit system, sound, jackpot announcements, tooltips
 * and notifications) and stores them through PlayerPrefsManager under fixed keys. The constructor
 * loads the stored values and applies the sound flag to AudioListener. Each setter returns early
 * when the value is unchanged; otherwise it applies its side effect, saves at once and raises
 * Changed through EventSender. Notification state is read from and written to
 * NotificationManagerBase, not prefs.
 */
using System;
using BelnoRix.Hint;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
	public class GameSettings
	{
		const string OddsTypeName = "oddsType";
		const string MetricSystemTypeName = "metricSystemType";
		const string IsSoundEnabledName = "soundEnabled";
		const string IsJackpotAnouncmenEnabledName = "jacpotAniuncmentsEnabled";
		const string IsTooltipsEnabledName = "tooltipsEnabled";

		OddsType gameOddsType;
		MetricSystemType gameMetricSystemType;

		// -----------------------------
		// constructor
		// -----------------------------

		public GameSettings()
		{
			// Missing keys fall back to Fractional odds, Imperial units and sound on. Stored ints
			// are cast directly to the enums.
			gameOddsType = (OddsType)PlayerPrefsManager.GetInt(OddsTypeName, (int)OddsType.Fractional);
			gameMetricSystemType = (MetricSystemType)PlayerPrefsManager.GetInt(MetricSystemTypeName, (int)MetricSystemType.Imperial);
			// Sound is stored as an int flag and mapped to full or zero listener volume, so any
			// positive stored value means enabled.
			AudioListener.volume = PlayerPrefsManager.GetInt(IsSoundEnabledName, 1) > 0 ? 1 : 0;

			EventSender.SendEvent(Changed);
		}

		// -----------------------------
		// Properties
		// -----------------------------

		public event Action Changed;

		public OddsType GameOddsType
		{
			get { return gameOddsType; }
			set
			{
				if (value == gameOddsType) return;
				gameOddsType = value;

				PlayerPrefsManager.SetInt(OddsTypeName, (int)gameOddsType);
				PlayerPrefsManager.Save();
				EventSender.SendEvent(Changed);
			}
		}

		public MetricSystemType GameMetricSystemType
		{
			get { return gameMetricSystemType; }
			set
			{
				if (value == gameMetricSystemType) return;
				gameMetricSystemType = value;

				PlayerPrefsManager.SetInt(MetricSystemTypeName, (int)gameMetricSystemType);
				PlayerPrefsManager.Save();
				EventSender.SendEvent(Changed);
			}
		}

		public bool IsSoundEnabled
		{
			// Sound state is read back from the listener volume, not from prefs, so a volume set
			// elsewhere changes this result.
			get { return AudioListener.volume > 0; }
			set
			{
				if (IsSoundEnabled == value) return;
				AudioListener.volume = value ? 1 : 0;

				PlayerPrefsManager.SetInt(IsSoundEnabledName, value ? 1 : 0);
				PlayerPrefsManager.Save();
				NotificationManagerBase.IsNotificationSoundEnabled = value;
				EventSender.SendEvent(Changed);
			}
		}

		public bool IsJackpotAnnouncementEnabled
		{
			get { return PlayerPrefsManager.GetBool(IsJackpotAnouncmenEnabledName, true); }
			set
			{
				if (IsJackpotAnnouncementEnabled == value) return;
				PlayerPrefsManager.SetBool(IsJackpotAnouncmenEnabledName, value);
				PlayerPrefsManager.Save();
				EventSender.SendEvent(Changed);
			}
		}

		public bool IsTooltipsEnabled
		{
			get { return PlayerPrefsManager.GetBool(IsTooltipsEnabledName, true); }
			set
			{
				if (IsTooltipsEnabled == value) return;

				// The popup hint controller and the tutorial hints both follow this flag before it
				// is persisted.
				MonoBehaviourSingletone<HPPopupHintController>.Instance.IsEnabled = value;
				HintController.SetTutorialEnabled(value);
				PlayerPrefsManager.SetBool(IsTooltipsEnabledName, value);
				PlayerPrefsManager.Save();
				EventSender.SendEvent(Changed);
			}
		}

		public bool IsNotificationsEnabled
		{
			get { return NotificationManagerBase.IsNotificationsEnabled; }
			set
			{
				// Writes are ignored until the notification manager reports that it is
				// initialized. Changed fires only if the manager actually took the new value,
				// which is checked by reading it back and comparing it with the previous value
				// held in name.
				if (!NotificationManagerBase.IsNotificationsInitialized) return;

				var name = NotificationManagerBase.IsNotificationsEnabled;
				if (name != value)
				{
					NotificationManagerBase.IsNotificationsEnabled = value;

					if (name != NotificationManagerBase.IsNotificationsEnabled)
					{
						EventSender.SendEvent(Changed);
					}
				}
			}
		}

		public bool IsNotificationsInitialized
		{
			get { return NotificationManagerBase.IsNotificationsInitialized; }
		}

		/// <summary>
		/// A fixed set of four racing event types, exposed read-only as a sequence over a shared
		/// static array.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<SportEventType> SportEventTypeFilter
		{
			get { return sportEventTypeFilter; }
		}

		static SportEventType[] sportEventTypeFilter = new[]
		{
			SportEventType.HorseRacing, SportEventType.Greyhounds, SportEventType.Trotting, SportEventType.Jumping
		};

		// -----------------------------
		// Service types
		// -----------------------------

		public enum OddsType
		{
			Fractional,
			Decimal,
			American,
		}

		public enum MetricSystemType
		{
			Imperial,
			Metric,
		}
	}
}
