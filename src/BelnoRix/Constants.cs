/*
 * Holds server-tunable game settings as one singleton: bet limits and win places by field size,
 * bonus and multiplier values, stream and asset URLs, and the newest app version with a link to
 * update to it. It also holds the device identifier. Defaults come from field initializers and the
 * constructor. Load reads new values into locals and copies them into the fields only from a
 * transaction success handler, then raises Changed after commit. Lookups such as GetMaxBetCount
 * and GetWinPlaceCount read those tables, and a debug window shows every value and edits a device
 * id override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using BelnoRix.Networking;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	/// <summary>
	/// Implements both save and load, so the serializer reads into this object directly; the
	/// IGuiDebug side only displays values and edits the device override.
	/// </summary>
	public class Constants : Singletone<Constants>, IDataSerializable, IGuiDebug, IReadDataSerializable
	{
		/// <summary>
		/// Raised through EventSender only from the commit handler that Load registers, so
		/// subscribers see every field already updated.
		/// </summary>
		public event Action Changed;
		
		/// <summary>
		/// One row of a bet-limit table: from minParticipants competitors upward, up to maxBets
		/// bets are allowed until a row with a higher threshold applies.
		/// </summary>
		public class MaxBetCountPair
		{
			public int minParticipants = 2;
			public int maxBets = 1;

			public MaxBetCountPair() : this(2, 1)
			{
			}

			/// <summary>
			/// Clamps to at least 2 competitors and 1 bet, so (0,0) becomes (2,1); values assigned
			/// straight to the public fields skip this clamp.
			/// </summary>
			public MaxBetCountPair(int competitorCount, int maxBet)
			{
				minParticipants = Mathf.Max(2, competitorCount);
				maxBets = Mathf.Max(1, maxBet);
			}

			public int CompetitorCount => minParticipants;
			public int MaxBetCount => maxBets;
		}

		/// <summary>
		/// Same shape as MaxBetCountPair, but maps a competitor threshold to the number of winning
		/// places that GetWinPlaceCount returns.
		/// </summary>
		public class WinPlaceCountPair
		{
			public int minParticipants = 2;
			public int winPlaces = 1;

			public WinPlaceCountPair() : this(2, 1)
			{
			}

			public WinPlaceCountPair(int competitorCount, int winPlaceCount)
			{
				minParticipants = Mathf.Max(2, competitorCount);
				winPlaces = Mathf.Max(1, winPlaceCount);
			}

			public int CompetitorCount => minParticipants;
			public int WinPlaceCount => winPlaces;
		}

		/// <summary>
		/// Links a broadcast code to its stream URL; "-1" and an empty URL are the defaults.
		/// GetStreamUrl matches on Id.
		/// </summary>
		public class IdUrlPair
		{
			public string broadcastCode = "-1";
			public string broadcastURL = string.Empty;

			public IdUrlPair() : this("-1", string.Empty)
			{
			}

			public IdUrlPair(string id, string url)
			{
				broadcastCode = id;
				broadcastURL = url;
			}

			public string Id => broadcastCode;

			public string Url => broadcastURL;
		}

		/// <summary>
		/// The numeric values are not in declaration order; Editor is 3 and FB is 4.
		/// </summary>
		public enum Market
		{
			Unknown = -1,
			GooglePlay = 1,
			AppStore = 2,
			FB = 4,
			Editor = 3
		}

		/// <summary>
		/// Static so the static LiveBettingDuration getter can read it; each instance Load
		/// overwrites it, with 0 when the key is missing.
		/// </summary>
		private static int liveBettingDuration = 480;

		private static int atwGameDuration = 1440;

		private const string GooglePlayUpdateLink = "market://details?id=example.racingapp.game";
		private const string AppStoreUpdateLink = "itms-apps://itunes.apple.com/app/racing-app/id0000000000";
		private const string FbUpdateLink = "http://apps.facebook.com/racingapp";
		private const string DefaultUpdateLink = "http://www.racingapp.example";

		/// <summary>
		/// Settings revision read from the settingsRevisionTimestamp key and shown in the debug
		/// window.
		/// </summary>
		private long version;
		/// <summary>
		/// Starts as the running build's version; Load replaces it with the server value, or with
		/// null when that value fails IsVersionValid.
		/// </summary>
		private string newestAppVersion = UnityEngine.Application.version;
		/// <summary>
		/// When this is null or empty, UpdateLink falls back to a per-market constant.
		/// </summary>
		private string updateLink;
		private List<WinPlaceCountPair> winPlaceCounts = new List<WinPlaceCountPair>();
		/// <summary>
		/// Holds a list of MaxBetCountPair rows for each BetType; the constructor fills Lobby,
		/// Bingo and AroundTheWorld.
		/// </summary>
		private Dictionary<BetType, List<MaxBetCountPair>> maxBetCountsMap = new Dictionary<BetType, List<MaxBetCountPair>>();
		private List<IdUrlPair> streamUrls = new List<IdUrlPair>();
		private int dailyBonusInterval = 5;
		private int bingoMultiplier = 2;
		private int aboutToStartDuration = 600;
		private int raceOfDayWinMultiplier = 1;
		private int dealOfTheDayMultiplier = 1;
		private long socialLoginBonusAmount;

		public const string Resources3DAssetBundleKey = "resources_3d";
		public const int AssetBundlesVersion = 60;
		private string assetBundlesUrl = string.Empty;
		private string dataUrl = string.Empty;
		private string fbSharePictureUrl = "http://fbcdn.racingapp.example";

		public const string LeadersScoreParameterName = "level";
		public const string WinLeadersScoreParameterName = "winRatio";
		public const string BingoLeadersScoreParameterName = "bingoWins";
		public const string AWLeadersScoreParameterName = "atw";

		public const int MoneyBoxPurchaseId = 5;
		public const int NewBingoBetPurchaseId = 6;
		public const int NewAWBetPurchaseId = 7;
		public const int BingoCardEventsCount = 9;
		public const int InplayCountdownTime = 10;

		/// <summary>
		/// These key names are used with the serializer and PlayerPrefsManager, so renaming one
		/// changes the stored data format.
		/// </summary>
		private const string SerializationName = "Constants";
		private const string VersionName = "settingsRevisionTimestamp";
		private const string WinPlaceCountsName = "winPlaceCounts";
		private const string MaxBetCountsName = "betSettings";
		private const string NewestAppVersionName = "appVersion";
		private const string MaxBingoBetCountsName = "bingoBetSettings";
		private const string MaxATWBetCountsName = "bingoATWSettings";
		private const string DailyBonusIntervalName = "bonusInterval";
		private const string BingoMultiplierName = "bingoMultiplier";
		private const string StreamUrlsName = "broadcasts";
		private const string AssetBundlesUrlName = "assetsBundleUri";
		private const string LiveOddsConnectionUrlName = "liveOddsConnectionUri";
		private const string DataUrlName = "dataUri";
		private const string FbSharePictureUrlName = "fbSharePictureUri";
		private const string RaceOfDayWinMultiplierName = "rodWinMultiplier";
		private const string MinLevelForJackpotName = "minLevelForJackpot";
		private const string SupportMailName = "supportMail";
		private const string UpdateLinkName = "updateLink";
		private const string SocialLoginBonusAmountName = "socialLoginBonusAmount";
		private const string LiveBettingDurationName = "inPlayExpiring";
		private const string DeviceName = "device";
		private const string DeviceOverrideName = "deviceOverride";

		private string supportEmail = "support@racingapp.example";
		private string liveOddsConnectionUrl = string.Empty;

		/// <summary>
		/// Seeds the default tables: 1, 2 and 3 win places from 2, 5 and 8 competitors; lobby bets
		/// 1 to 4 from 2, 5, 8 and 16 competitors; a single (2,1) row for Bingo and AroundTheWorld.
		/// Reset runs last so a stored device override applies before any debug window opens.
		/// </summary>
		public Constants()
		{
			winPlaceCounts.Add(new WinPlaceCountPair(2, 1));
			winPlaceCounts.Add(new WinPlaceCountPair(5, 2));
			winPlaceCounts.Add(new WinPlaceCountPair(8, 3));

			var lobbyBetCounts = new List<MaxBetCountPair>();
			lobbyBetCounts.Add(new MaxBetCountPair(2, 1));
			lobbyBetCounts.Add(new MaxBetCountPair(5, 2));
			lobbyBetCounts.Add(new MaxBetCountPair(8, 3));
			lobbyBetCounts.Add(new MaxBetCountPair(16, 4));
			maxBetCountsMap.Add(BetType.Lobby, lobbyBetCounts);

			var bingoBetCounts = new List<MaxBetCountPair>();
			bingoBetCounts.Add(new MaxBetCountPair(2, 1));
			maxBetCountsMap.Add(BetType.Bingo, bingoBetCounts);

			var atwBetCounts = new List<MaxBetCountPair>();
			atwBetCounts.Add(new MaxBetCountPair(2, 1));
			maxBetCountsMap.Add(BetType.AroundTheWorld, atwBetCounts);

			// Replaces the field initializer's 5; the debug window labels this value in minutes.
			dailyBonusInterval = 1440;
			// LiveOddsProviderIds is static, so each construction resets it to an empty list.
			LiveOddsProviderIds = new List<short>();
			LiveBettingProviderIds = new List<short> { 1 };
			Reset();
		}

		public string SupportMail => supportEmail;

		public string LiveOddsConnectionUrl => liveOddsConnectionUrl;

		/// <summary>
		/// Prefers the link from loaded data. Otherwise it picks by CurrentMarket, which as written
		/// always returns GooglePlay, so the fallback is GooglePlayUpdateLink.
		/// </summary>
		public string UpdateLink
		{
			get
			{
				if (!string.IsNullOrEmpty(updateLink))
				{
					return updateLink;
				}

				switch (CurrentMarket)
				{
					case Market.AppStore:
						return AppStoreUpdateLink;
					case Market.GooglePlay:
						return GooglePlayUpdateLink;
					case Market.FB:
						return FbUpdateLink;
					default:
						return DefaultUpdateLink;
				}
			}
		}

		public static IEnumerable<short> LiveOddsProviderIds { get; private set; }

		public IEnumerable<short> LiveBettingProviderIds { get; private set; }

		public static int LiveBettingDuration
		{
			get
			{
				return liveBettingDuration;
			}
		}

		public int ATWGameDuration
		{
			get
			{
				return atwGameDuration;
			}
		}

		public long BingoMultiplier
		{
			get
			{
				return this.bingoMultiplier;
			}
		}

		public string AssetBundlesUrl => this.assetBundlesUrl;

		public string DataUrl => this.dataUrl;

		public string FbSharePictureUrl => this.fbSharePictureUrl;

		public int DailyBonusInterval => this.dailyBonusInterval;

		/// <summary>
		/// Clamped at zero: a negative stored value reads as 0 here and in the multiplier getters
		/// below.
		/// </summary>
		public int AboutToStartDuration => Mathf.Max(0, this.aboutToStartDuration);

		public int RaceOfDayWinMultiplier => Mathf.Max(0, this.raceOfDayWinMultiplier);

		public long SocialLoginBonusAmount => this.socialLoginBonusAmount;

		public int DealOfTheDayMultiplier => Mathf.Max(0, this.dealOfTheDayMultiplier);

		/// <summary>
		/// Picks the row with the largest CompetitorCount not above competitorCount. With the
		/// default lobby rows, 7 competitors selects (5,2) and returns 2, and 20 selects (16,4) and
		/// returns 4. Fewer than two competitors, an unknown bet type, an empty list or no
		/// qualifying row each give 0. Row order in the list does not matter.
		/// </summary>
		public int GetMaxBetCount(BetType betType, int competitorCount)
		{
			if (competitorCount <= 1)
			{
				return 0;
			}
			List<MaxBetCountPair> pairs;
			if (!maxBetCountsMap.TryGetValue(betType, out pairs))
			{
				return 0;
			}
			if (pairs == null || !pairs.Any())
			{
				return 0;
			}
			MaxBetCountPair result = null;
			for (int i = 0; i < pairs.Count; ++i)
			{
				if (pairs[i].CompetitorCount <= competitorCount)
				{
					// Equal thresholds in loaded data resolve to the lower limit: rows (5,3) and
					// (5,2) give 2.
					if (result == null || pairs[i].CompetitorCount > result.CompetitorCount ||
					    (pairs[i].CompetitorCount == result.CompetitorCount && pairs[i].MaxBetCount < result.MaxBetCount))
					{
						result = pairs[i];
					}
				}
			}
			return (result != null ? Mathf.Max(0, result.MaxBetCount) : 0);
		}

		/// <summary>
		/// Returns the URL of the first pair whose Id equals id, or an empty string when none
		/// match.
		/// </summary>
		public string GetStreamUrl(string id)
		{
			var pair = streamUrls.FirstOrDefault(p => p.Id == id);
			return (pair != null ? pair.Url : string.Empty);
		}

		/// <summary>
		/// Uses the same selection as GetMaxBetCount over winPlaceCounts. With the defaults, 6
		/// competitors picks (5,2) and returns 2, 8 picks (8,3) and returns 3, and 1 returns 0.
		/// </summary>
		public int GetWinPlaceCount(int competitorCount)
		{
			if (competitorCount <= 1)
			{
				return 0;
			}
			if (winPlaceCounts == null || !winPlaceCounts.Any())
			{
				return 0;
			}
			WinPlaceCountPair result = null;
			for (int i = 0; i < winPlaceCounts.Count; ++i)
			{
				if (winPlaceCounts[i].CompetitorCount <= competitorCount)
				{
					if (result == null || winPlaceCounts[i].CompetitorCount > result.CompetitorCount ||
					    (winPlaceCounts[i].CompetitorCount == result.CompetitorCount && winPlaceCounts[i].WinPlaceCount < result.WinPlaceCount))
					{
						result = winPlaceCounts[i];
					}
				}
			}

			return (result != null ? Mathf.Max(0, result.WinPlaceCount) : 0);
		}

		public long Version
		{
			get
			{
				return version;
			}
		}

		public string NewestAppVersion
		{
			get
			{
				return newestAppVersion;
			}
		}

		/// <summary>
		/// Uses the RuntimePlatform name, folding any name containing WebPlayer into the single
		/// string "WebPlayer".
		/// </summary>
		public string PlatformName
		{
			get
			{
				var _platformName = UnityEngine.Application.platform.ToString();
				if (_platformName.Contains("WebPlayer"))
				{
					_platformName = "WebPlayer";
				}
				return _platformName;
			}
		}

		/// <summary>
		/// As written, this reports Android whatever platform is running.
		/// </summary>
		public static PlatformId PlatformId
		{
			get
			{
				var platformId = PlatformId.Android;
				return platformId;
			}
		}

		/// <summary>
		/// Process-wide cache, so PlayerPrefsManager is read only until an identifier has been
		/// found.
		/// </summary>
		private static string deviceId = string.Empty;
		/// <summary>
		/// Checks in order: the debug override when debug mode is on and an override is set, then
		/// the cached id, then the id saved under the device key. Only when none is saved does it
		/// take the system device id, storing and saving it so later sessions reuse it. The
		/// override is never cached, so leaving debug mode returns the real id.
		/// </summary>
		public static string DeviceUniqueIdentifier
		{
			get
			{
				if ((DebugManager.IsDebugMode) && (!string.IsNullOrEmpty(deviceOverrideId)))
				{
					return deviceOverrideId;
				}

				if (!String.IsNullOrEmpty(deviceId))
				{
					return deviceId;
				}

				string id = PlayerPrefsManager.GetString(DeviceName, String.Empty);
				if (String.IsNullOrEmpty(id))
				{
					id = UnityEngine.SystemInfo.deviceUniqueIdentifier;
					PlayerPrefsManager.SetString(DeviceName, id);
					PlayerPrefsManager.Save();
				}
				deviceId = id;
				return deviceId;
			}
		}

		public static Market CurrentMarket
		{
			get
			{
				return Market.GooglePlay;
			}
		}

		/// <summary>
		/// Built on first use and kept for later calls.
		/// </summary>
		private static Regex appVersionRegEx = null;
		private static bool IsVersionValid(string version)
		{
			if (string.IsNullOrEmpty(version))
			{
				return false;
			}
			if (appVersionRegEx == null)
			{
				var versionPattern = @"^\d{1,3}\.\d{1,3}\.\d{1,3}$";
				appVersionRegEx =
					new Regex(versionPattern, RegexOptions.IgnoreCase);
			}
			return appVersionRegEx.Match(version).Success;
		}

		/// <summary>
		/// Returns true only when version1 is strictly newer. Identical strings give false, an
		/// invalid version1 gives false, and a valid version1 against an invalid version2 gives
		/// true. Otherwise both parse as System.Version and compare part by part, so "1.10.0" is
		/// newer than "1.9.3" even though it sorts lower as text.
		/// </summary>
		public static bool IsAppVersionNewer(string version1, string version2)
		{
			if (String.Compare(version1, version2, StringComparison.Ordinal) == 0)
			{
				return false;
			}

			if (!IsVersionValid(version1))
			{
				return false;
			}
			if (!IsVersionValid(version2))
			{
				return true;
			}

			var v1 = new Version(version1);
			var v2 = new Version(version2);

			return v1 > v2;
		}

		/// <summary>
		/// Returns the list for betType, creating and registering an empty one if absent; callers
		/// can then clear or fill it in place and maxBetCountsMap reflects the change.
		/// </summary>
		private List<MaxBetCountPair> GetMaxBetCountsFor(BetType betType)
		{
			List<MaxBetCountPair> res;
			if (!maxBetCountsMap.TryGetValue(betType, out res))
			{
				res = new List<MaxBetCountPair>();
				maxBetCountsMap.Add(betType, res);
			}
			
			return res;
		}

#region IDataSerializable implementation

		bool IDataSerializable.IsArray
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Writes ten values under the Constants section. Every write runs, and success turns false
		/// if any of them fails. The win-place table, the bet tables, the live betting duration and
		/// the asset and data URLs are not among the values written.
		/// </summary>
		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName,
				s =>
				{
					var success = true;

					DataSerializableHelper.WriteToSerializer(serializer, BingoMultiplierName, bingoMultiplier, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, DailyBonusIntervalName, dailyBonusInterval, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, VersionName, version, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, NewestAppVersionName, newestAppVersion, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, StreamUrlsName, streamUrls.ToArray(), ref success);
					DataSerializableHelper.WriteToSerializer(serializer, RaceOfDayWinMultiplierName, raceOfDayWinMultiplier, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, SupportMailName, supportEmail, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, SocialLoginBonusAmountName, socialLoginBonusAmount, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, UpdateLinkName, updateLink, ref success);
					DataSerializableHelper.WriteToSerializer(serializer, LiveOddsConnectionUrlName, LiveOddsConnectionUrl, ref success);

					return success;
				});
		}

		/// <summary>
		/// Works in two phases: every value is first read into a local, and fields change only
		/// inside the handler registered with AddTrSuccessHandler. A load that fails before
		/// registration therefore leaves the current settings untouched. Most optional keys are
		/// read only while success is still true and the key exists. Missing ones take defaults:
		/// bingo multiplier 2, race-of-day multiplier 2, live betting duration 0 and social login
		/// bonus 500.
		/// </summary>
		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName,
				s =>
				{
					var success = true;

					var tempBingoMultiplier =
						(DataSerializableHelper.ContainsKey(serializer, BingoMultiplierName) ?
							DataSerializableHelper.ReadIntFromSerializer(serializer, BingoMultiplierName, ref success, false, 0) :
							2);
					// These two, like the version read next, are read without a ContainsKey check,
					// unlike the optional values that follow.
					var tempDailyBonusInterval = DataSerializableHelper.ReadIntFromSerializer(serializer, DailyBonusIntervalName, ref success, false, 0);
					var tempVersion = DataSerializableHelper.ReadLongFromSerializer(serializer, VersionName, ref success, false, 0);
					var tempNewestAppVersion =
						(success && DataSerializableHelper.ContainsKey(serializer, NewestAppVersionName) ?
							DataSerializableHelper.ReadStringFromSerializer(serializer, NewestAppVersionName, ref success) :
							null);
					var tempUpdateLink =
						(success && DataSerializableHelper.ContainsKey(serializer, UpdateLinkName) ?
							DataSerializableHelper.ReadStringFromSerializer(serializer, UpdateLinkName, ref success) :
							null);
					var tempWinPlaceCounts =
						(success && DataSerializableHelper.ContainsKey(serializer, WinPlaceCountsName) ?
							DataSerializableHelper.ReadFromSerializer<WinPlaceCountPair[]>(serializer, WinPlaceCountsName, ref success) :
							null);
					// Read unconditionally; this array becomes the whole Lobby bet table.
					var tempMaxBetCounts =
						DataSerializableHelper.ReadFromSerializer<MaxBetCountPair[]>(serializer, MaxBetCountsName, ref success);
					var tempMail =
						(success && DataSerializableHelper.ContainsKey(serializer, SupportMailName) ?
							DataSerializableHelper.ReadStringFromSerializer(serializer, SupportMailName, ref success) :
							null);
					var tempMaxBingoBetCounts =
						(success && DataSerializableHelper.ContainsKey(serializer, MaxBingoBetCountsName) ?
							DataSerializableHelper.ReadFromSerializer<MaxBetCountPair[]>(serializer, MaxBingoBetCountsName, ref success) :
							null);
					var tempMaxATWBetCounts =
						(success && DataSerializableHelper.ContainsKey(serializer, MaxATWBetCountsName) ?
							DataSerializableHelper.ReadFromSerializer<MaxBetCountPair[]>(serializer, MaxATWBetCountsName, ref success) :
							null);

					// Reads stream URLs with a copy of the flag, so a failure here does not fail
					// the whole load. tempStreamUrls can then be null, and the stream list ends up
					// empty.
					var tmpSuccess = success;
					var tempStreamUrls =
						DataSerializableHelper.ReadFromSerializer<IdUrlPair[]>(serializer, StreamUrlsName, ref tmpSuccess);
					// Read even when success is already false; on success they always overwrite
					// their fields, including with an empty value.
					var tempAssetBundlesUrl = DataSerializableHelper.ReadStringFromSerializer(serializer, AssetBundlesUrlName, ref success);
					var tempDataUrl = DataSerializableHelper.ReadStringFromSerializer(serializer, DataUrlName, ref success);
					var tempFbSharePictureUrl =
						(success && DataSerializableHelper.ContainsKey(serializer, FbSharePictureUrlName) ?
							DataSerializableHelper.ReadStringFromSerializer(serializer, FbSharePictureUrlName, ref success) :
							null);
					var tempLiveOddsConnectionUrl =
						(success && DataSerializableHelper.ContainsKey(serializer, LiveOddsConnectionUrlName) ?
							DataSerializableHelper.ReadStringFromSerializer(serializer, LiveOddsConnectionUrlName, ref success) :
							null);
					var tempRaceOfDayWinMultiplier =
						(success && DataSerializableHelper.ContainsKey(serializer, RaceOfDayWinMultiplierName) ?
							DataSerializableHelper.ReadIntFromSerializer(serializer, RaceOfDayWinMultiplierName, ref success, false, 0) :
							2);
					var tempLiveBettingDuration =
						(success && DataSerializableHelper.ContainsKey(serializer, LiveBettingDurationName) ?
							DataSerializableHelper.ReadIntFromSerializer(serializer, LiveBettingDurationName, ref success, false, 0) :
							0);
					// Read as an int but stored in the long socialLoginBonusAmount field.
					var tempSocialLoginBonusAmount =
						(success && DataSerializableHelper.ContainsKey(serializer, SocialLoginBonusAmountName) ?
							DataSerializableHelper.ReadIntFromSerializer(serializer, SocialLoginBonusAmountName, ref success, false, 0) :
							500);

					// Registers handlers only when every read that updates success has passed; a
					// false return from registration also fails the load.
					if (success)
					{
						success = serializer.AddTrSuccessHandler(() =>
						{
							bingoMultiplier = tempBingoMultiplier;
							dailyBonusInterval = tempDailyBonusInterval;
							version = tempVersion;
							socialLoginBonusAmount = tempSocialLoginBonusAmount;
							// The win-place table is replaced only when the key supplied data;
							// otherwise the previous table stays.
							if (tempWinPlaceCounts != null)
							{
								winPlaceCounts.Clear();
								if (tempWinPlaceCounts != null)
								{
									winPlaceCounts = tempWinPlaceCounts.ToList();
								}
							}
							// A missing or invalid version sets newestAppVersion to null, which
							// the debug window shows as "---". A warning is logged only when a
							// non-empty string was rejected.
							if (IsVersionValid(tempNewestAppVersion))
							{
								newestAppVersion = tempNewestAppVersion;
							}
							else
							{
								if (!string.IsNullOrEmpty(tempNewestAppVersion))
								{
									Debug.LogWarningFormat("Constants failed to convert '{0}' string to application version",
										tempNewestAppVersion);
								}
								newestAppVersion = null;
							}

							updateLink = tempUpdateLink;

							// The Lobby list is cleared even when the bet settings came back null;
							// it is then empty and GetMaxBetCount returns 0 for Lobby.
							var res = GetMaxBetCountsFor(BetType.Lobby);
							res.Clear();

							if (tempMaxBetCounts != null)
							{
								res.AddRange(tempMaxBetCounts);
							}

							// The Bingo and AroundTheWorld lists are replaced only when their keys
							// were present, so earlier rows otherwise survive.
							var resBingo = GetMaxBetCountsFor(BetType.Bingo);
							if (tempMaxBingoBetCounts != null)
							{
								resBingo.Clear();
								if (tempMaxBingoBetCounts != null)
								{
									resBingo.AddRange(tempMaxBingoBetCounts);
								}
							}

							var resAW = GetMaxBetCountsFor(BetType.AroundTheWorld);
							if (tempMaxATWBetCounts != null)
							{
								resAW.Clear();
								if (tempMaxATWBetCounts != null)
								{
									resAW.AddRange(tempMaxATWBetCounts);
								}
							}

							// Always emptied; it is refilled only when stream data was read.
							streamUrls.Clear();
							if (tempStreamUrls != null)
							{
								streamUrls = tempStreamUrls.ToList();
							}
							raceOfDayWinMultiplier = tempRaceOfDayWinMultiplier;

							// Writes the static field, so LiveBettingDuration changes for every
							// reader.
							liveBettingDuration = tempLiveBettingDuration;

							// The support mail keeps its previous value when the key is missing;
							// the share picture and live odds URLs below keep theirs when the
							// loaded value is null or empty.
							if (tempMail != null)
							{
								supportEmail = tempMail;
							}

							assetBundlesUrl = tempAssetBundlesUrl;
							dataUrl = tempDataUrl;

							if (!string.IsNullOrEmpty(tempFbSharePictureUrl))
							{
								fbSharePictureUrl = tempFbSharePictureUrl;
							}

							if (!string.IsNullOrEmpty(tempLiveOddsConnectionUrl))
							{
								liveOddsConnectionUrl = tempLiveOddsConnectionUrl;
							}
						});
						// Registered only if the success handler was registered; Changed fires
						// after commit, not at the moment the fields are assigned.
						success = success && serializer.AddTrCommitedHandler(() =>
						{
							EventSender.SendEvent(Changed);
						});
					}

					return success;
				});
		}
#endregion

#region IGuiDebug implementation

		/// <summary>
		/// Recomputed on each draw from the measured text, with a floor of 200 by 300.
		/// </summary>
		Vector2 IGuiDebug.GuiSizeHint
		{
			get
			{
				return guiSizeHint;
			}
		}

		/// <summary>
		/// Builds one text line per setting. Tables are formatted as threshold:limit pairs joined
		/// by commas, so the default win places read "2:1, 5:2, 8:3".
		/// </summary>
		private void GuiWindowFunction(Rect viewport)
		{
			var contentRect = new Rect();
			var contet = new GUIContent();

			string winStr = string.Empty;
			for (int i = 0; i < winPlaceCounts.Count; ++i)
			{
				winStr += string.Format("{0}:{1}", winPlaceCounts[i].CompetitorCount, winPlaceCounts[i].WinPlaceCount);
				if (i < winPlaceCounts.Count - 1)
				{
					winStr += ", ";
				}
			}

			var maxBetList = GetMaxBetCountsFor(BetType.Lobby);
			string betStr = string.Empty;
			for (int i = 0; i < maxBetList.Count; ++i)
			{
				betStr += string.Format("{0}:{1}", maxBetList[i].CompetitorCount, maxBetList[i].MaxBetCount);
				if (i < maxBetList.Count - 1)
				{
					betStr += ", ";
				}
			}
			var maxBetBingoList = GetMaxBetCountsFor(BetType.Bingo);
			string betBingoStr = string.Empty;
			for (int i = 0; i < maxBetBingoList.Count; ++i)
			{
				betBingoStr += string.Format("{0}:{1}", maxBetBingoList[i].CompetitorCount, maxBetBingoList[i].MaxBetCount);
				if (i < maxBetBingoList.Count - 1)
				{
					betBingoStr += ", ";
				}
			}
			var maxBetAWList = GetMaxBetCountsFor(BetType.AroundTheWorld);
			string betAWStr = string.Empty;
			for (int i = 0; i < maxBetAWList.Count; ++i)
			{
				betAWStr += string.Format("{0}:{1}", maxBetAWList[i].CompetitorCount, maxBetAWList[i].MaxBetCount);
				if (i < maxBetAWList.Count - 1)
				{
					betAWStr += ", ";
				}
			}
			string streamsList = string.Empty;
			for (int i = 0; i < streamUrls.Count; ++i)
			{
				streamsList += string.Format("'{0}') {1}", streamUrls[i].Id, streamUrls[i].Url);
				if (i < streamUrls.Count - 1)
				{
					streamsList += ", ";
				}
			}

			contet.text += string.Format("version = {0}", version) + Environment.NewLine;
			contet.text += string.Format("dailyBonusInterval = {0}min.", dailyBonusInterval) + Environment.NewLine;
			contet.text += string.Format("winPlaceCounts = [ {0} ]", winStr) + Environment.NewLine;
			contet.text += string.Format("maxBetCounts = [ {0} ]", betStr) + Environment.NewLine;
			contet.text += string.Format("maxBingoBetCounts = [ {0} ]", betBingoStr) + Environment.NewLine;
			contet.text += string.Format("maxATWBetCounts = [ {0} ]", betAWStr) + Environment.NewLine;
			contet.text += string.Format("liveBettingDuration = {0}", liveBettingDuration) + Environment.NewLine;
			contet.text += string.Format("raceOfDayWinMultiplier = {0}", raceOfDayWinMultiplier) + Environment.NewLine;
			contet.text += string.Format("bingoMultiplier = {0}", bingoMultiplier) + Environment.NewLine;
			contet.text += string.Format("socialLoginBonusAmount = {0}", socialLoginBonusAmount) + Environment.NewLine;
			contet.text += string.Format("streamURLs = [ {0} ]", streamsList) + Environment.NewLine;
			contet.text += string.Format("assetBundlesUrl = '{0}'", AssetBundlesUrl) + Environment.NewLine;
			contet.text += string.Format("assetBundlesVersion = {0}", AssetBundlesVersion) + Environment.NewLine;
			contet.text += string.Format("dataUrl = '{0}'", DataUrl) + Environment.NewLine;
			contet.text += string.Format("fbSharePictureUrl = '{0}'", FbSharePictureUrl) + Environment.NewLine;
			contet.text += string.Format("liveOddsConnectionUrl = '{0}'", LiveOddsConnectionUrl) + Environment.NewLine;
			contet.text += string.Format("newestAppVersion = '{0}'",
				(!string.IsNullOrEmpty(NewestAppVersion) ? NewestAppVersion : "---")) + Environment.NewLine;
			contet.text += string.Format("updateAppUrl = '{0}'", UpdateLink) + Environment.NewLine;
			contet.text += string.Format("deviceIdentifier = '{0}'", DeviceUniqueIdentifier);

			// Measured with the label style so that the scroll content matches the drawn text.
			int contentWidth = Mathf.CeilToInt(GUI.skin.label.CalcSize(contet).x);
			int contentHeight = Mathf.CeilToInt(GUI.skin.label.CalcSize(contet).y);

			contentRect.width = Mathf.Max(contentRect.width, contentWidth);
			contentRect.height += Mathf.Max(contentRect.width, contentHeight + 20);
			guiSizeHint.x = Mathf.Max(200, contentRect.width);
			guiSizeHint.y = Mathf.Max(300, contentRect.height);

			// The visible area subtracts the 20-pixel title strip, the 25-pixel button row and
			// 2-pixel margins from viewportSize, which UpdateGui sets before calling.
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x + 2, viewport.y + 20, viewportSize.x - 4,
				viewportSize.y - 20 - 2 - 2 - 25 - 2), scrollVector, contentRect);

			// Label alignment is shared skin state, so it is saved here and restored after
			// drawing.
			var alignment = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			float curYPos = 0;
			GUI.Label(new Rect(0, curYPos, contentWidth, contentHeight), contet.text);
			var tmp = GUI.enabled;
			// The override text field is editable only in debug mode.
			GUI.enabled = DebugManager.IsDebugMode;
			var changed = GUIExtensions.GetString(new Rect(0, contentHeight, contentWidth, 20), "deviceOverrideId = ", ref customDeviceId,
				deviceOverrideId, 115);
			GUI.skin.label.alignment = alignment;
			GUI.EndScrollView();
			// Apply and Cancel are enabled only when GetString reports a change; the saved
			// GUI.enabled is restored at the end.
			GUI.enabled = changed;

			// The two buttons split the width, leaving a 5-pixel gap between them.
			var btnWidth = ((viewport.width - 5) / 2);
			if (GUI.Button(new Rect(viewport.x + 2, viewport.y + viewport.height - 2 - 25, btnWidth, 25), "Apply"))
			{
				// Makes the edited id active and stores it.
				Apply();
			}
			if (GUI.Button(new Rect(viewport.x + 2 + btnWidth + 5, viewport.y + viewport.height - 2 - 25, btnWidth - 5, 25),
				"Cancel"))
			{
				// Discards the edit by reloading the stored override.
				Reset();
			}
			GUI.enabled = tmp;
		}

		Vector2 guiSizeHint = new Vector2(300, 20);
		Vector2 scrollVector = Vector2.zero;
		Vector2 viewportSize = Vector2.zero;

		/// <summary>
		/// Static because the static DeviceUniqueIdentifier reads it; customDeviceId is the edit
		/// buffer shown in the text field.
		/// </summary>
		static string deviceOverrideId = string.Empty;
		private string customDeviceId = string.Empty;

		/// <summary>
		/// Stores the viewport size first, because GuiWindowFunction sizes its scroll view from
		/// viewportSize.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			viewportSize = viewport.size;
			GUI.Box(viewport, SerializationName);
			GuiWindowFunction(viewport);
		}

		/// <summary>
		/// Loads the stored override into both the active value and the edit buffer; an empty
		/// stored value means no override.
		/// </summary>
		private void Reset()
		{
			deviceOverrideId = customDeviceId = PlayerPrefsManager.GetString(DeviceOverrideName, string.Empty);
		}

		/// <summary>
		/// Makes the edited text the active override and saves it; empty text clears the override.
		/// </summary>
		private void Apply()
		{
			deviceOverrideId = customDeviceId;
			PlayerPrefsManager.SetString(DeviceOverrideName, deviceOverrideId);
			PlayerPrefsManager.Save();
		}
#endregion
	}
}
