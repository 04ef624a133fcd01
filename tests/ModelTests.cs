/*
 * Checks the game's model rules against the real TablesManager and Player, feeding them JSON
 * replies shaped like the server's. LoadRaceData and LoadPlayer build those replies and pass them
 * through Read, which wraps each load in a serializer transaction and commits it when the load
 * succeeds. The tests then read the results back through GetRecord, the player's coin and bonus
 * members, and the racecourse manager. The tables come from the static TablesManager.Instance, so
 * records loaded by one call stay visible to the lookups that follow in the same test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.AssetBundles;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using Xunit;

namespace BelnoRix.Tests.Model
{
	// The game's model rules: per-sport table lookups, the player's pending coins, racecourse choice.
	public class ModelTests : GameTest
	{
		/// <summary>
		/// The four sports each test loops over; their enum values also offset the event ids (900 +
		/// value), so each sport's race gets its own id, as the later asserts on 901, 902 and 903
		/// rely on.
		/// </summary>
		static readonly SportEventType[] Sports = { SportEventType.HorseRacing, SportEventType.Greyhounds, SportEventType.Trotting, SportEventType.Jumping };

		[Fact]
		public void RacesAndRunnersAreFoundInTheTablesOfTheKeysSportAndEmptyOrUnmappedKeysFindNothing()
		{
			var tables = TablesManager.Instance;
			foreach (var sport in Sports)
			{
				// Each sport gets its own course and runner name, so a lookup that reached another
				// sport's table would fail the name checks below.
				LoadRaceData(sport, 900 + (int)sport, "Course" + sport, 1200, "Runner" + sport);
			}

			foreach (var sport in Sports)
			{
				// This is the same key LoadRaceData built for the sport and passed to
				// LoadForEvent.
				var raceKey = new SportEventKey(sport, 900 + (int)sport, 1);
				var race = tables.GetRecord<IRaceInfo>(raceKey);
				Assert.Equal("Course" + sport, race.Name);
				Assert.Equal(sport, race.SportEventType);
				// Runner 7 is the participantID written into the reply; its key embeds the race
				// key, which the next assert checks.
				var runner = tables.GetRecord<ICompetitorInfo>(new SportEventItemKey(raceKey, 7));
				Assert.Equal("Runner" + sport, runner.Name);
				Assert.Equal(raceKey, runner.Key.EventKey);
			}
			// The dog race lives in the dog table only, and its runner has no horse info.
			Assert.IsType<DogRaceRecord.Info>(tables.GetRecord<IRaceInfo>(new SportEventKey(SportEventType.Greyhounds, 902, 1)));
			Assert.IsType<HorseRaceRecord.Info>(tables.GetRecord<IRaceInfo>(new SportEventKey(SportEventType.HorseRacing, 901, 1)));
			// Asking for the horse competitor type with a greyhound key gives null, while the
			// trotting runner below is found under that same type.
			Assert.Null(tables.GetRecord<HorseCompetitorRecord.Info>(new SportEventItemKey(SportEventType.Greyhounds, 902, 1, 7)));
			Assert.Equal("RunnerTrotting", tables.GetRecord<HorseCompetitorRecord.Info>(new SportEventItemKey(SportEventType.Trotting, 903, 1, 7)).Name);

			// Empty keys and keys of no sport find nothing.
			var warnings = new List<string>();
			// Warnings from Unity's log are collected so the failed type-to-table resolution can
			// be checked at the end.
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Warning) warnings.Add(message); };
			Assert.Null(tables.GetRecord<IRaceInfo>((ISportEventKey)null));
			Assert.Null(tables.GetRecord<ICompetitorInfo>((ISportEventItemKey)null));
			Assert.Null(tables.GetRecord<IRaceInfo>(new SportEventKey(SportEventType.Undefined, 5, 1)));
			// The overload taking an id and a sport also finds nothing for Undefined.
			Assert.Null(tables.GetRecord<CompetitorColorationRecord.Info>(1, SportEventType.Undefined));
			Assert.Contains(warnings, w => w.Contains("cannot resolve table of 'IRaceInfo'"));
		}

		[Fact]
		public void ACollectedBonusCountsAsPendingUntilTheServerConfirmsIt()
		{
			var signal = new CollectBonusSignal();
			var player = NewPlayer(signal);
			var clock = new MiscData();
			var calls = new List<Tuple<long, Action, Action<IHttpError>>>();
			// Each dispatch is captured with its amount and its success and failure callbacks, so
			// the test decides when and how the server answers.
			signal.AddListener((amount, ok, fail) => calls.Add(Tuple.Create(amount, ok, fail)));
			var added = new List<string>();
			// Records the amount and source of each CoinsAdded event as text.
			player.CoinsAdded += (id, amount, source) => added.Add(amount + " " + source);
			// The player starts with 1000 coins at level 3, and with this bonus date and time the
			// first collect goes ahead.
			LoadPlayer(player, 1000, 3, 300, "20240101", "100000");

			player.CollectBonus(clock);
			player.CollectBonus(clock);

			// Level 3's daily bonus is 200; the next collect is a day later, so the second call does nothing.
			Assert.Single(calls);
			Assert.Equal(200, calls[0].Item1);
			Assert.Equal(new[] { "200 DailyBonus" }, added);
			// The 200 is credited at once as pending, before any server reply: 1000 + 200 = 1200.
			Assert.Equal(1200, player.TotalCoins);
			var now = clock.UtcNow;
			// The collect time is cut to the minute (below a millisecond, DateTime ticks stay).
			var expected = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1440);
			Assert.True((player.NextBonusCollectTime - expected).Duration() < TimeSpan.FromMilliseconds(1));

			// Item2 is the success callback, as if the server had confirmed the collect.
			calls[0].Item2();
			// Committing drops the pending credit; the confirmed coins come with the next load, which keeps the local bonus time.
			Assert.Equal(1000, player.TotalCoins);
			LoadPlayer(player, 1200, 3, 300, "20240101", "100000");
			Assert.Equal(1200, player.TotalCoins);
			Assert.True(player.NextBonusCollectTime > now);
		}

		[Fact]
		public void AFailedCollectIsRolledBackOnceAndTheServersBonusTimeReturns()
		{
			var signal = new CollectBonusSignal();
			var player = NewPlayer(signal);
			var clock = new MiscData();
			var calls = new List<Action<IHttpError>>();
			// Only the failure callbacks are kept, one per dispatch, so a second collect shows up
			// as a count of two.
			signal.AddListener((amount, ok, fail) => calls.Add(fail));
			var rolledBack = new List<int>();
			player.CoinsAddTransactionRollback += id => rolledBack.Add(id);
			int trId = -1;
			// Holds the transaction id of the bonus credit, to compare with the id that is rolled
			// back.
			player.CoinsAdded += (id, amount, source) => trId = id;
			LoadPlayer(player, 1000, 3, 300, "20240101", "100000");

			player.CollectBonus(clock);
			Assert.Equal(1200, player.TotalCoins);
			// The failure is reported twice, yet the asserts below expect a single rollback and a
			// single subtraction back to 1000.
			calls[0](new HttpError("offline"));
			calls[0](new HttpError("offline"));

			Assert.Equal(1000, player.TotalCoins);
			Assert.Equal(new[] { trId }, rolledBack);
			// After the rollback, the reloaded bonus date and time apply again and give the next
			// collect time asserted below.
			LoadPlayer(player, 1000, 3, 300, "20240101", "100000");
			Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0), player.NextBonusCollectTime);
			// With the server's time back in place, the collect is allowed again and a second
			// dispatch is captured.
			player.CollectBonus(clock);
			Assert.Equal(2, calls.Count);
		}

		[Fact]
		public void CoinsAreShortenedFromAMillionOnKeepingAtLeastFourDigits()
		{
			// Below a million the full number is printed.
			Assert.Equal("999999", OddsHelper.CoinsToString(999999L));
			// From a million up, a suffix is chosen so that the rounded value keeps four digits:
			// 1234567890 is 1234.57 million, which prints as 1235M.
			Assert.Equal("1000K", OddsHelper.CoinsToString(1000000L));
			Assert.Equal("2500K", OddsHelper.CoinsToString(2500000L));
			Assert.Equal("1235M", OddsHelper.CoinsToString(1234567890L));
			Assert.Equal("1000B", OddsHelper.CoinsToString(1000000000000L));
			Assert.Equal("1500T", OddsHelper.CoinsToString(1500000000000000L));
			// The double overload rounds as well: 1234.6 prints as 1235.
			Assert.Equal("1235", OddsHelper.CoinsToString(1234.6));
		}

		[Fact]
		public void EachSportHasItsDefaultRacecourse()
		{
			// The manager is created by hand with its services set; the engine is stepped once
			// before any race data is loaded.
			var manager = AddView<RacecourseContextsManager>(v =>
			{
				v.Tables = TablesManager.Instance;
				v.Constants = Singletone<Constants>.Instance;
				v.AssetBundlesManager = AssetBundlesManagerStub.Instance;
			});
			EngineLoop.Step();
			var tables = TablesManager.Instance;
			LoadRaceData(SportEventType.HorseRacing, 801, "Nowhere", 1600, "A");
			// These two greyhound races differ only in distance, 48001 against 48000, yet get
			// different default courses below, so distance decides the greyhound course.
			LoadRaceData(SportEventType.Greyhounds, 802, "Nowhere", 48001, "B");
			LoadRaceData(SportEventType.Greyhounds, 803, "Nowhere", 48000, "C");
			LoadRaceData(SportEventType.Trotting, 804, "Nowhere", 2100, "D");
			LoadRaceData(SportEventType.Jumping, 805, "Nowhere", 3200, "E");
			Func<SportEventType, long, RacecourseContextsManager.RacecourseSceneInfo> defaultFor =
				(sport, id) => manager.GetDefaultRacecourseSceneInfo(tables.GetRecord<IRaceInfo>(new SportEventKey(sport, id, 1)));

			// Horse races take the first racecourse data row (Kempton, country 1).
			var horse = defaultFor(SportEventType.HorseRacing, 801);
			Assert.Equal("Kempton", horse.SceneName);
			Assert.Equal("/icons/racecourses/common/1.png", horse.IconPath);
			Assert.True(horse.IsParadeRingEnadled);
			Assert.Equal("HallGreen", defaultFor(SportEventType.Greyhounds, 802).SceneName);
			Assert.Equal("Romford", defaultFor(SportEventType.Greyhounds, 803).SceneName);
			Assert.False(defaultFor(SportEventType.Greyhounds, 803).IsParadeRingEnadled);
			Assert.Equal("Solvalla", defaultFor(SportEventType.Trotting, 804).SceneName);
			Assert.Equal("Kempton_Jumping", defaultFor(SportEventType.Jumping, 805).SceneName);
			Assert.Equal("ParadeRing", manager.GetParadeRingSceneInfo().SceneName);
			// A race's own course is found only in rows of its sport.
			Assert.Null(manager.GetRacecourseSceneInfo("Romford", "1", SportEventType.HorseRacing, false));
			// The lowercase name still matches Romford, so the course-name lookup ignores case.
			Assert.Equal("Romford", manager.GetRacecourseSceneInfo("romford", "1", SportEventType.Greyhounds, false).SceneName);
		}

		// The race data reply as the client reads it: the race through its table's LoadRecord, then the runners for that event.
		static void LoadRaceData(SportEventType sport, long eventId, string course, int distance, string runner)
		{
			var tables = TablesManager.Instance;
			ITableDataSerializable races;
			ISportEventDataSerializable runners;
			// Picks the sport's race and competitor tables; any sport not listed, Jumping
			// included, falls to the jumps tables.
			switch (sport)
			{
				case SportEventType.HorseRacing: races = tables.GetTable<HorseRaceTable>(); runners = tables.GetTable<HorseCompetitorTable>(); break;
				case SportEventType.Greyhounds: races = tables.GetTable<DogRaceTable>(); runners = tables.GetTable<DogCompetitorTable>(); break;
				case SportEventType.Trotting: races = tables.GetTable<TrottingRaceTable>(); runners = tables.GetTable<TrottingCompetitorTable>(); break;
				default: races = tables.GetTable<JumpsRaceTable>(); runners = tables.GetTable<JumpsCompetitorTable>(); break;
			}
			// The sport and event id go into the race's itemID, and the participants are loaded
			// under a key built from the same values, which ties the runner to this race.
			var json = "{\"data\": {\"itemID\": {\"provider\": 1, \"eventType\": " + (int)sport + ", \"itemID\": " + eventId + "}, \"raceCourse\": \"" + course
				+ "\", \"groundType\": 1, \"weather\": 1, \"status\": 1, \"distance\": " + distance + ", \"raceDate\": \"20250301\", \"raceTime\": \"1400\","
				+ " \"participants\": [{\"participantID\": 7, \"status\": 1, \"number\": 1, \"name\": \"" + runner + "\", \"color\": 1, \"silkPattern\": 1}]}}";
			var key = new SportEventKey(sport, eventId, 1);
			// Both loads read the same "data" object: first as the race record, then again to
			// reach its participants list.
			Assert.True(Read(json, s => s.LoadSerializable("data", d => races.LoadRecord(d))
				&& s.LoadSerializable("data", d => d.LoadSerializable("participants", p => runners.LoadForEvent(p, key)))));
		}

		static void LoadPlayer(Player player, long coins, uint level, long experience, string bonusDate, string bonusTime)
		{
			// Only the fields a test varies are parameters; the id, name and daily-deal fields
			// stay fixed.
			var json = "{\"player\": {\"customerID\": \"p1\", \"name\": \"Guest\", \"coins\": " + coins + ", \"level\": " + level + ", \"experience\": " + experience
				+ ", \"bonusDate\": \"" + bonusDate + "\", \"bonusTime\": \"" + bonusTime + "\", \"dailyDealEndDate\": \"20240101\", \"dailyDealEndTime\": \"000000\"}}";
			// Reads the "player" object into the existing Player, so state kept on it, such as the
			// local bonus time, carries across loads.
			Assert.True(Read(json, s => DataSerializableHelper.Load(s, (IReadDataSerializable)player, "player")));
		}

		// Reads a reply inside a transaction, committed when the load succeeded, as the game's HTTP client does.
		static bool Read(string json, Func<IDataSerializer, bool> load)
		{
			var serializer = new JsonStreamDataSerializer();
			using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(json))))
			{
				// The whole reply is taken in here, since loading goes on after the reader is
				// disposed.
				Assert.True(serializer.BeginReading(reader));
			}
			// Read returns Commit's result when the load succeeds, and otherwise the negation of
			// Rollback's result.
			var transaction = serializer.BeginTranaction();
			var ok = load(serializer);
			serializer.EndReading();
			return ok ? transaction.Commit() : !transaction.Rollback();
		}

		// The Player as MainContext binds it, its [Inject] members filled with the real services.
		static Player NewPlayer(CollectBonusSignal signal)
		{
			// The signal is passed in so a test can listen for the bonus dispatches before any
			// collect.
			return new Player { Tables = TablesManager.Instance, Constants = Singletone<Constants>.Instance, CollectBonusSignal = signal };
		}

		// A view injected by hand rather than by a context.
		static T AddView<T>(Action<T> inject) where T : strange.extensions.mediation.impl.View
		{
			var view = new GameObject(typeof(T).Name).AddComponent<T>();
			// Setting registeredWithContext stops the StrangeIoC view from looking for a context
			// to register with when it starts.
			view.registeredWithContext = true;
			inject(view);
			return view;
		}
	}
}
