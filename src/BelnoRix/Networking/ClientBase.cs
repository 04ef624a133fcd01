/*
 * Holds the client's local data objects: player, bets, jackpot events, bingo cards, AW data,
 * constants, several lookup tables, and a map from sport type to its race and competitor tables.
 * It refreshes them from server responses. Each Update method pairs a reader with a key and a
 * name, then passes the target serializable or a load lambda to the inherited Update. Results are
 * bools, and most methods chain them with && so later loads are skipped after a failure.
 * Sport-specific loads go through GetDataSerializablesForEvent, which logs a warning and returns
 * null for an unmapped type.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityLibrary.Network;
using UnityLibrary.Serialization;

namespace BelnoRix.Networking
{
    public abstract class ClientBase : SerializableHttpClient
    {
        /// <summary>
        /// Pairs one sport type's race table with its competitor data; isValid is true only when
        /// both are set.
        /// </summary>
        public class SportEventDataSerializables
        {
            public SportEventDataSerializables(IRaceTableSerializable races, ISportEventDataSerializable competitors)
            {
                SportEvents = races;
                Competitors = competitors;
            }

            public IRaceTableSerializable SportEvents { get; private set; }

            public ISportEventDataSerializable Competitors { get; private set; }

            public bool isValid { get { return SportEvents != null && Competitors != null; } }
        }

        protected const string PlayerName = "player";
        protected const string BetsName = "bets";
        protected const string HorsesName = "horses";
        protected const string JockeysName = "jockeys";
        protected const string RacesName = "upcomingRaces";
        protected const string RacecoursesName = "racecourses";
        protected const string JackpotEventsName = "jackpotEvents";
        protected const string TrainersName = "trainers";
        protected const string RaceRecordName = "race";
        protected const string RacecoursesRecordName = "raceCourse";
        protected const string RaceCompetitorsName = "participants";
        protected const string ConstantsName = "constants";
        protected const string PlayerLevelsName = "levels";
        protected const string CoinPacksName = "coinsPackages";
        protected const string RacecoursesContextsName = "racecourseContexts";
        protected const string GeneralAssetBundlesName = "generalAssetBundles";
        protected const string HorseRacesName = "horseRaces";
        protected const string DogRacesName = "greyHoundRaces";
        protected const string TrottingRacesName = "trottingRaces";

        protected IPlayer player;
        protected IDataSerializable miscData;
        protected AWData awData;
        protected Constants constants;
        protected ITableDataSerializable racecourses = null;
        protected BetTable bets;
        protected JackpotEventTable jackpotEvents;
        protected BingoCardTable bingoCards = null;
        protected IDataSerializable jockeys = null;
        protected IDataSerializable trainers = null;
        protected IDataSerializable playerLevels = null;
        protected IDataSerializable coinPacks = null;
        protected IDataSerializable racecoursesContexts = null;
        protected IDataSerializable generalAssetBundles = null;
        protected IDictionary<SportEventType, SportEventDataSerializables> eventDataSerializablesMap = null;
        protected ClientBase(IPlayer player, 
                             IDataSerializable miscData,
                             AWData awData,
                             Constants constants, 
                             ITableDataSerializable racecourses, 
                             BetTable bets, 
                             JackpotEventTable jackpotEvents, 
                             BingoCardTable bingoCards, 
                             IDataSerializable jockeys,
                             IDataSerializable trainers,
                             IDataSerializable playerLevels,
                             IDataSerializable coinPacks,
                             IDataSerializable racecoursesContexts,
                             IDataSerializable generalAssetBundles,
                             IDictionary<SportEventType, SportEventDataSerializables> eventDataSerializablesMap)
        {
            this.player = player;
            this.miscData = miscData;
            this.awData = awData;
            this.constants = constants;
            this.bets = bets;
            this.jackpotEvents = jackpotEvents;
            this.bingoCards = bingoCards;
            this.jockeys = jockeys;
            this.racecourses = racecourses;
            this.trainers = trainers;
            this.playerLevels = playerLevels;
            this.coinPacks = coinPacks;
            this.racecoursesContexts = racecoursesContexts;
            this.generalAssetBundles = generalAssetBundles;
            // A null map becomes an empty dictionary, so loops over Values run zero times and
            // lookups report a missing type instead of throwing.
            this.eventDataSerializablesMap = eventDataSerializablesMap == null ? new Dictionary<SportEventType, SportEventDataSerializables>() : eventDataSerializablesMap;
        }

        
        #region Client interface
        protected bool UpdatePlayer(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder)
        {
            // The lambda passes its own serializer argument to player.Load, like the bets
            // update below.
            return Update(serializer, PlayerName, PlayerName, (s) => player.Load(s, transactionHolder));
        }

        protected bool UpdateBets(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder, BetType betType)
        {
            // The bet type is forwarded so the bet table knows which kind of bets the response
            // holds.
            return Update(serializer, BetsName, BetsName, (s) => bets.Load(s, transactionHolder, betType));
        }

        protected bool UpdateBingoCards(IReadDataSerializer serializer)
        {
            // Bingo cards come from the response's "data" key rather than a named one.
            return Update(serializer, "data", "BingoCardTable", bingoCards);
        }

        protected bool UpdateAllJackpotEvents(IReadDataSerializer serializer)
        {
            return Update(serializer, JackpotEventsName, JackpotEventsName, jackpotEvents);
        }

        protected bool UpdatePlayerLevels(IReadDataSerializer serializer)
        {
            return Update(serializer, PlayerLevelsName, PlayerLevelsName, playerLevels);
        }

        protected bool UpdateCoinPacks(IReadDataSerializer serializer)
        {
            return Update(serializer, CoinPacksName, CoinPacksName, coinPacks);
        }

        protected bool UpdateConstants(IReadDataSerializer serializer)
        {
            // Constants load first, and player levels and coin packs then read their own keys from
            // the outer serializer; a failed constants load skips both.
            return Update(serializer, null, ConstantsName, 
                (s) =>
                {
                    var ok = ((IDataSerializable)constants).Load(s);
                    ok = ok && UpdatePlayerLevels(serializer);
                    ok = ok && UpdateCoinPacks(serializer);
                    return ok;
                });
        }

        protected bool UpdateRacecourseContexts(IReadDataSerializer serializer)
        {
            return Update(serializer, RacecoursesContextsName, RacecoursesContextsName, racecoursesContexts);
        }

        protected bool UpdateGeneralAssetBundles(IReadDataSerializer serializer)
        {
            return Update(serializer, GeneralAssetBundlesName, GeneralAssetBundlesName, generalAssetBundles);
        }

        /// <summary>
        /// Loads AW races in up to three phases. The required races reader fills every sport table
        /// with tag "E". The optional stage reader uses tag "S", and the optional history reader
        /// uses "H" plus the level index. Each phase then loads the matching AWData part. The stage
        /// and history loads also receive the races reader.
        /// </summary>
        protected bool UpdateAWRacesData(IReadDataSerializer racesSerializer, IReadDataSerializer stageSerializer, IReadDataSerializer historySerializer)
        {
            var ok = true;
            foreach (SportEventDataSerializables map in eventDataSerializablesMap.Values)
            {
                ok = ok && Update(racesSerializer, "events", "events", (s) => map.SportEvents.LoadWithTag(s, racesSerializer, "E"));
                // The first sport table that fails ends the whole update, leaving later tables and
                // the AWData parts unloaded.
                if (!ok)
                {
                    return false;
                }
            }
            // The races-to-bet list is read only after every sport table holds the "E" events.
            ok = ok && Update(racesSerializer, "events", "AWData.RacesToBet", (s) => awData.LoadRacesToBet(s, racesSerializer));
            if (stageSerializer != null)
            {
                foreach (SportEventDataSerializables map in eventDataSerializablesMap.Values)
                {
                    ok = ok && Update(stageSerializer, "events", "AWStage", (s) => map.SportEvents.LoadWithTag(s, racesSerializer, "S"));
                    if (!ok)
                    {
                        return false;
                    }
                }

                ok = ok && Update(stageSerializer, "events", "AWData.Races", (s) => awData.LoadStageRaces(s, racesSerializer));
            }

            if (historySerializer != null)
            {
                ok = ok && Update(historySerializer, "eventsByLevel", "AWHistory", 
                    (s) =>
                    {
                        // ArrayLength is the number of levels; element i goes to every sport table
                        // with tag "H"+i, so the element at index 2 is tagged "H2".
                        var level = s.ArrayLength;
                        for (int i = 0; i < level; i++)
                        {
                            foreach (SportEventDataSerializables map in eventDataSerializablesMap.Values)
                            {
                                if (!Update(s, i, string.Format("AWHistory[{0}]", i), 
                                    (ser2) => map.SportEvents.LoadWithTag(ser2, racesSerializer, "H" + i)))
                                {
                                    return false;
                                }
                            }
                        }
                        // This lambda runs only when ok was already true, so reaching here returns
                        // true.
                        return ok;
                    });
                ok = ok && Update(historySerializer, "eventsByLevel", "AWData.HistoryRaces", (s) => awData.LoadHistoryRaces(s, racesSerializer));
            }

            return ok;
        }

        protected bool UpdateAWData(IReadDataSerializer dataSerializer, IDataSerializeTransactionHolder transactionHolder)
        {
            // AWData reads from the reader itself under a null key, with the transaction holder
            // passed through.
            return Update(dataSerializer, null, "AWData", (s) => awData.LoadData(s, transactionHolder));
        }

        protected bool UpdateBingoRacesData(IReadDataSerializer serializer)
        {
            var ok = true;
            foreach (SportEventDataSerializables map in eventDataSerializablesMap.Values)
            {
                // Every sport table loads the same "data" section, so each table receives the
                // whole response.
                ok = ok && Update(serializer, "data", "data", map.SportEvents.Load);
                if (!ok)
                {
                    return false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Each element of the "data" array names its sport with an int "type". An element is
        /// loaded into that sport's table only if the type is defined, requested and not yet
        /// loaded. Example: requesting two types when the array holds the first type twice plus an
        /// unrequested one loads the first type once and ignores the rest. It then warns and
        /// returns false because the second type never appeared.
        /// </summary>
        protected bool UpdateLobbyRacesData(IEnumerable<SportEventType> sportEventTypes, IReadDataSerializer serializer, IReadDataSerializer inPlaySerializer, IDateTimeProvider dateTimeProvider)
        {
            // A null type list fails at once, and no reader is touched.
            var ok = sportEventTypes != null;

            ok = ok && Update(serializer, "data", "UpcomingRaces", (s) =>
            {
                var count = s.ArrayLength;
                var loadedEventTypes = new List<SportEventType>(sportEventTypes.Count());
                var r = true;
                for (int i = 0; i < count; i++)
                {
                    r &= DataSerializableHelper.LoadSerializable(s, i, (ser) =>
                        {
                            var ok2 = true;
                            var readedLType = DataSerializableHelper.ReadIntFromSerializer(ser, "type", ref ok2, false);
                            if (!ok2)
                            {
                                return false; 
                            }
                            SportEventType castedLType;
                            // An int outside the enum maps to Undefined, so that element is
                            // skipped rather than rejected.
                            if (Enum.IsDefined(typeof(SportEventType), readedLType))
                            {
                                castedLType = (SportEventType)readedLType;
                            }
                            else
                            {
                                castedLType = SportEventType.Undefined;
                            }
                            if (castedLType != SportEventType.Undefined && sportEventTypes.Contains(castedLType) && !loadedEventTypes.Contains(castedLType))
                            {
                                SportEventDataSerializables map = GetDataSerializablesForEvent(castedLType);
                                // When the type has no map or no race table, ok2 stays true and
                                // the type is still recorded as loaded.
                                if (map != null)
                                {
                                    if (map.SportEvents != null)
                                    {
                                        // The load reads "events" from the current element, whose
                                        // type decides which sport table gets loaded.
                                        ok2 = Update(ser, "events", null, map.SportEvents.Load);
                                    }
                                }
                                if (!ok2)
                                {
                                    return false;
                                }
                                loadedEventTypes.Add(castedLType);
                            }
                            return true;
                        }, string.Format("{0}[{1}]", "data", i));
                    // A failing element stops the loop, and the lobby update returns false without
                    // checking for missing types.
                    if (!r)
                    {
                        break;
                    }
                }
                if (!r)
                {
                    return false;
                }

                var failedEventTypes = sportEventTypes.Where((e) => !loadedEventTypes.Contains(e));
                if (failedEventTypes.Any())
                {
                    r = false;
                    Debug.LogWarning(string.Format("Client failed to load '{0}' due to failed to get values for {1} races", 
                        RaceRecordName, string.Join(" , " , failedEventTypes.Select((e) => e.ToString()).ToArray())));
                }
                return r;
            });

            // In-play data is optional; each sport table loads it with tag "I", plus the lobby
            // reader and the time provider.
            if (inPlaySerializer != null)
            {
                foreach (SportEventDataSerializables map in eventDataSerializablesMap.Values)
                {
                    ok = ok && Update(inPlaySerializer, "data", "data", (s) => map.SportEvents.LoadInPlay(s, serializer, dateTimeProvider, "I"));
                    if (!ok)
                    {
                        return false;
                    }
                }
            }

            return ok;
        }

        protected bool UpdateRaceData(IReadDataSerializer serializer, ISportEventKey eventKey)
        {
            var ok = false;
            var map = GetDataSerializablesForEvent(eventKey.EventType);
            // Without a map or race table, ok stays false and the competitor load below is
            // skipped.
            if (map != null)
            {
                if (map.SportEvents != null)
                {
                    // The race record and its competitors are both read from the same "data" key.
                    ok = Update(serializer, "data", "Competitors", map.SportEvents.LoadRecord);
                }
            }

            ok = ok && Update(serializer, "data", "Competitors", (s) => UpdateCompetitors(s, eventKey));
            return ok;
        }

        protected bool UpdateRaceBets(IReadDataSerializer serializer, ISportEventKey eventKey, BetType betType)
        {
            // A null bet table logs a warning and returns false instead of throwing.
            if (bets == null)
            {
                Debug.LogWarning(string.Format("Client failed to load '{0}' due to null ITableDataSerializable for it", BetsName));
                return false;
            }
            return Update(serializer, BetsName, BetsName, (s) => bets.LoadRaceBets(s, eventKey, betType));
        }

        protected bool LoadMiscData(IReadDataSerializer serializer)
        {
            return Update(serializer, null, "MiscData", miscData);
        }

        #endregion

        #region Internal serialization logic
        /// <summary>
        /// Reads the "participants" key into the competitors of one event, and returns false when
        /// the sport type has no map or competitor data.
        /// </summary>
        protected bool UpdateCompetitors(IReadDataSerializer serializer, ISportEventKey eventKey)
        {
            var data = GetDataSerializablesForEvent(eventKey.EventType);
            if (data != null)
            {
                if (data.Competitors != null)
                {
                    return Update(serializer, RaceCompetitorsName, "Competitors", (s) => data.Competitors.LoadForEvent(s, eventKey));
                }
            }
            return false;
        }

        protected SportEventDataSerializables GetDataSerializablesForEvent(SportEventType sportEventTypes)
        {
            SportEventDataSerializables value;
            // A missing key and a stored null both log a warning and return null, so every caller
            // must check for null.
            if (!eventDataSerializablesMap.TryGetValue(sportEventTypes, out value) || value == null)
            {
                Debug.LogWarning(string.Format("Client failed to get SportEventDataSerializables for '{0}' SportEventType", sportEventTypes));
                return null;
            }
            return value;
        }

        private static bool HasFlag(SportEventType mask, SportEventType flag)
        {
            return HasFlag((int)mask, (int)flag);
        }

        /// <summary>
        /// Example: mask 5 with flag 4 gives 4, so true; with flag 2 it gives 0, so false.
        /// </summary>
        private static bool HasFlag(int mask, int flag)
        {
            return (mask & flag) == 0 ? false : true;
        }
        #endregion
    }
}
