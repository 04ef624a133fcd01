/*
 * Registers every record of the asset bundle table with the bundle manager under one group, and
 * rebuilds that registration whenever the constants or the table raise Changed. UpdateRaces turns
 * required races and bet races into an ordered, duplicate-free list of bundle keys to preload,
 * capped at the manager's maximum, and hands it to the manager. The races map and preloadingKeys
 * hold that list between calls and answer the preloaded/preloading queries. Separately, a
 * per-player set of shown race hashes is kept in memory and persisted as JSON in player prefs; the
 * scene-shown signal adds to it, and bet races already shown are left out of preloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.AssetBundles;
using UnityLibrary.Helpers;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    public class AssetBundlesPreloader : IAssetBundlesPreloader
    {
        private const string AssetBundlesGroup = "Assets";
        private const string ShowRacesName = "shownRaces";
        /// <summary>
        /// Race Id to the keys that race contributed to the current preload list; a key shared by
        /// several races is recorded only under the first race that claimed it, because AppendRaces
        /// skips keys already in preloadingKeys.
        /// </summary>
        private Dictionary<long, List<string>> races = new Dictionary<long, List<string>>();
        /// <summary>
        /// Priority-ordered, duplicate-free keys passed to SetPreloadedAssetBundles; rebuilt from
        /// empty on every UpdateRaces call.
        /// </summary>
        private List<string> preloadingKeys = new List<string>();
        private List<string> assetBundleKeys = new List<string>();
        private bool areShownRacesLoded = false;
        /// <summary>
        /// Player Id to the CompositeIdHash values of races that player has seen; saved whole under
        /// ShowRacesName.
        /// </summary>
        private Dictionary<string, List<long>> shownRaces = new Dictionary<string, List<long>>();

        private AssetBundleTable assetBundleTable;

        public event Action PreloadedRaceListChanged;

        [Inject]
        public UnityLibrary.AssetBundles.IAssetBundlesManager AssetBundlesManager { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public RacecourseContextsManager RacecourseContextsManager { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

        [Inject]
        public SceneShownSignal SceneShownSignal { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        public IEnumerable<long> RacesInPreloadingIds
        {
            get { return races.Keys; }
        }

        public bool ContainsRaceInPreloading(long id)
        {
            return races.ContainsKey(id);
        }

        /// <summary>
        /// True only when the race holds at least one key in the current preload list and every
        /// such key is cached; a race absent from the list gives false. Keys shared with an earlier
        /// race are not counted for this race.
        /// </summary>
        public bool IsRacePreloaded(long id)
        {
            List<string> ks;
            races.TryGetValue(id, out ks);
            return ks != null && ks.Any() && AssetBundlesManager != null && ks.All(k => AssetBundlesManager.IsAssetBundleCached(k));
        }

        /// <summary>
        /// Same lookup as IsRacePreloaded, but true as soon as any of the race's assigned keys is
        /// still loading.
        /// </summary>
        public bool IsRacePreloading(long id)
        {
            List<string> ks;
            races.TryGetValue(id, out ks);
            return ks != null && ks.Any() && AssetBundlesManager != null && ks.Any(k => AssetBundlesManager.IsAssetBundleLoading(k));
        }
        
        /// <summary>
        /// Checks all keys the contexts manager requires for the race, not the races map, so a race
        /// counts as contained even when its keys were claimed by other races; no keys gives false.
        /// </summary>
        public bool ContainsRaceAssetBundlesInPreloading(IRaceInfo raceInfo)
        {
            string[] keys = RacecourseContextsManager.GetRequiredAssetBundleKeys(raceInfo);
            return keys != null && keys.Any() && keys.All(k => preloadingKeys.Contains(k));
        }

        /// <summary>
        /// Independent of the preload list: asks the manager about every required key of the race;
        /// missing managers or no keys give false.
        /// </summary>
        public bool AreRaceAssetBundlesPreloaded(IRaceInfo raceInfo)
        {
            string[] keys = RacecourseContextsManager != null ? RacecourseContextsManager.GetRequiredAssetBundleKeys(raceInfo) : null;
            return keys != null && keys.Any() && AssetBundlesManager != null && keys.All(k => AssetBundlesManager.IsAssetBundleCached(k));
        }

        public bool AreRaceAssetBundlesPreloading(IRaceInfo raceInfo)
        {
            string[] keys = RacecourseContextsManager != null ? RacecourseContextsManager.GetRequiredAssetBundleKeys(raceInfo) : null;
            return keys != null && keys.Any() && AssetBundlesManager != null && keys.Any(k => AssetBundlesManager.IsAssetBundleLoading(k));
        }

        /// <summary>
        /// A null race or event key gives false instead of reaching the hash lookup.
        /// </summary>
        public bool IsRaceShown(IRaceInfo raceInfo)
        {
            return raceInfo != null && raceInfo.EventKey != null && IsRaceShown(raceInfo.EventKey.CompositeIdHash);
        }

        public bool IsPreloadingEnabled
        {
            get { return AssetBundlesManager != null && AssetBundlesManager.IsPreloadingEnabled; }
        }

        ~AssetBundlesPreloader()
        {
            if (SceneShownSignal != null)
            {
                SceneShownSignal.RemoveListener(AddShownAssetBundles);
            }

            if (Constants != null)
            {
                Constants.Changed -= OnUpdateAssetBundles;
            }

            if (assetBundleTable != null)
            {
                assetBundleTable.Changed -= OnUpdateAssetBundles;
            }
        }

        /// <summary>
        /// Wiring path for callers not using injection: sets the same properties and then runs the
        /// shared setup.
        /// </summary>
        public void Init(
            UnityLibrary.AssetBundles.IAssetBundlesManager assetBundlesManager,
            IHPTablesManager tables,
            Constants сonstants,
            RacecourseContextsManager racecourseContextsManager,
            SceneShownSignal sceneShownSignal)
        {
            AssetBundlesManager = assetBundlesManager;
            Tables = tables;
            RacecourseContextsManager = racecourseContextsManager;
            SceneShownSignal = sceneShownSignal;
            Constants = сonstants;
            Init();
        }

        /// <summary>
        /// Missing dependencies are only logged, so the instance stays usable where possible. Shown
        /// races are loaded before the signal listener is attached, so hashes added by the signal
        /// go into a dictionary already filled from storage.
        /// </summary>
        private void Init()
        {
            if (AssetBundlesManager == null)
            {
                Debug.LogWarning("AssetBundlesPreloader has invalid AssetBundlesManager value");
            }

            if (Tables == null)
            {
                Debug.LogWarning("AssetBundlesPreloader has invalid TablesManager value");
            }

            if (RacecourseContextsManager == null)
            {
                Debug.LogWarning("AssetBundlesPreloader has invalid RacecourseContextsManager value");
            }

            if (SceneShownSignal == null)
            {
                Debug.LogWarning("AssetBundlesPreloader has invalid SceneShownSignal value");
            }

            if (Constants != null)
            {
                Constants.Changed += OnUpdateAssetBundles;
            }
            else
            {
                Debug.LogWarning("AssetBundlesPreloader has invalid SceneShownSignal value");
            }

            assetBundleTable = Tables.GetTable<AssetBundleTable>();
            if (assetBundleTable != null)
            {
                assetBundleTable.Changed += OnUpdateAssetBundles;
            }
            else
            {
                Debug.LogWarning("AssetBundlesPreloader has invalid AssetBundleTable value");
            }

            OnUpdateAssetBundles();
            LoadShownRaces();
            if (SceneShownSignal != null)
            {
                SceneShownSignal.AddListener(AddShownAssetBundles);
            }
        }

        private void OnUpdateAssetBundles()
        {
            UpdateAssetBundles();
        }

        /// <summary>
        /// Clears the key list first, so an early return leaves nothing registered from a stale
        /// table. Each record's URL becomes base/platform/v60 plus record.Url, e.g. base "A",
        /// platform "P", Url "/ui" gives "A/P/v60/ui", so record URLs must carry their own leading
        /// separator. RemoveAllExcept then drops group entries no longer in the table; required
        /// bundles are set only when the table had records.
        /// </summary>
        private void UpdateAssetBundles()
        {
            assetBundleKeys.Clear();
            if (assetBundleTable == null)
            {
                assetBundleTable = Tables.GetTable<AssetBundleTable>();
            }

            if (Constants == null || assetBundleTable == null)
            {
                return;
            }

            var records = assetBundleTable.Data;
            foreach (var record in records)
            {
                string url = record.Url;

                url = string.Format("{0}/{1}/v{2}{3}", Constants.AssetBundlesUrl, Constants.PlatformName, 60, url);

                AssetBundlesManager.AddAssetBundle(record.Key, url, record.Version, AssetBundlesGroup);
                assetBundleKeys.Add(record.Key);
            }

            AssetBundlesManager.RemoveAllExcept(AssetBundlesGroup, assetBundleKeys);
            if (assetBundleKeys.Any())
            {
                AssetBundlesManager.SetRequiredAssetBundles(assetBundleKeys);
            }
        }

        /// <summary>
        /// Priority order: all required races, then bet races that are Live, Finished in reverse
        /// input order, Started, then the other non-cancelled bet races; bet races already shown
        /// are skipped. Example with a cap of 3: required R1 needs {a,b}, live L needs {b,c,d}; R1
        /// adds a and b, L skips b, adds c and stops, giving R1 to [a,b] and L to [c]. With
        /// preloading disabled an empty list is still sent and the event still fires.
        /// </summary>
        public void UpdateRaces(IEnumerable<IRaceInfo> requiredRaces, IEnumerable<IRaceInfo> betRaces)
        {
            if (AssetBundlesManager == null || RacecourseContextsManager == null)
            {
                return;
            }
            races.Clear();
            preloadingKeys.Clear();

            if (IsPreloadingEnabled)
            {
                if (requiredRaces != null && requiredRaces.Any())
                {
                    AppendRaces(requiredRaces, false);
                }

                if (betRaces != null && betRaces.Any())
                {
                    var allBetRaces = betRaces.Where(r => r.RaceStatus == RaceStatus.Finished 
                                                          || r.RaceStatus == RaceStatus.Live 
                                                          || r.RaceStatus == RaceStatus.Started).ToList();
                    AppendRaces(allBetRaces.Where(r => r.RaceStatus == RaceStatus.Live), true);
                    AppendRaces(allBetRaces.Where(r => r.RaceStatus == RaceStatus.Finished).Reverse(), true);
                    AppendRaces(allBetRaces.Where(r => r.RaceStatus == RaceStatus.Started), true);
                    AppendRaces(betRaces.Where(r => r.RaceStatus != RaceStatus.Cancelled).Except(allBetRaces), true);
                }
            }

            AssetBundlesManager.SetPreloadedAssetBundles(preloadingKeys);
            UnityLibrary.Additions.EventSender.SendEvent(PreloadedRaceListChanged);
        }

        /// <summary>
        /// Returns at once when the cap is already reached and stops mid-race as soon as it is
        /// reached. Races with a null key array, or whose keys are all already listed, get no entry
        /// in the races map.
        /// </summary>
        private void AppendRaces(IEnumerable<IRaceInfo> races, bool unshownOnly)
        {
            if (races == null || preloadingKeys.Count() >= AssetBundlesManager.MaxPreloadedAssetBundlesCount)
            {
                return;
            }
            

            foreach (var race in races)
            {
                string[] neededAssetBundleKeys = RacecourseContextsManager.GetRequiredAssetBundleKeys(race);
                if (neededAssetBundleKeys == null)
                {
                    continue;
                }

                foreach (var key in neededAssetBundleKeys)
                {
                    if (string.IsNullOrEmpty(key) || preloadingKeys.Contains(key))
                    {
                        continue;
                    }
                    
                    // Checked inside the key loop, so a race whose keys are all empty or already
                    // listed never reaches the shown test.
                    if (unshownOnly && IsRaceShown(race.EventKey.CompositeIdHash))
                    {
                        continue;
                    }

                    List<string> ids;
                    if (!this.races.TryGetValue(race.Id, out ids))
                    {
                        ids = new List<string>();
                        this.races.Add(race.Id, ids);
                    }

                    ids.Add(key);
                    preloadingKeys.Add(key);
                    if (preloadingKeys.Count() >= AssetBundlesManager.MaxPreloadedAssetBundlesCount)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Listener for the scene-shown signal; a null event key is ignored.
        /// </summary>
        private void AddShownAssetBundles(ISportEventKey sportEventKey)
        {
            if (sportEventKey == null)
            {
                return;
            }
            AddShownRace(sportEventKey.CompositeIdHash);
        }

        /// <summary>
        /// Runs once per instance because of the flag. Keeps only the last 50 hashes per player,
        /// e.g. 70 stored values gives Skip(20). An empty stored string clears the in-memory
        /// dictionary. The 50 limit applies only here, so lists grow past it until the next load.
        /// </summary>
        private void LoadShownRaces()
        {
            if (areShownRacesLoded)
            {
                return;
            }
            string json = PlayerPrefsManager.GetString(ShowRacesName, string.Empty);

            if (!string.IsNullOrEmpty(json))
            {
                shownRaces.Clear();
                var additionalShownRaces = JsonSerializer.Deserialize<Dictionary<string, long[]>>(json);

                if (additionalShownRaces != null)
                {
                    foreach (var kv in additionalShownRaces)
                    {
                        if (kv.Value != null)
                        {
                            shownRaces.Add(kv.Key, kv.Value.Skip(Math.Max(0, kv.Value.Length - 50)).ToList());
                        }
                    }
                }
            }
            else if (shownRaces != null && shownRaces.Any())
            {
                shownRaces.Clear();
            }
            areShownRacesLoded = true;
        }

        /// <summary>
        /// Writes the dictionary for all players and flushes prefs at once, so every add or remove
        /// is persisted immediately.
        /// </summary>
        private void SaveShownRaces()
        {
            string json;
            JsonSerializer.Serialize(shownRaces, out json);
            PlayerPrefsManager.SetString(ShowRacesName, json);
            PlayerPrefsManager.Save();
        }

        /// <summary>
        /// A hash of -1 or a player Id of "-1" is ignored; prefs are written only when the hash is
        /// new for the current player.
        /// </summary>
        private void AddShownRace(long idHash)
        {
            if (idHash == -1 || Player == null || Player.Id == "-1")
            {
                return;
            }
            List<long> shownRaceIds;
            if (!shownRaces.TryGetValue(Player.Id, out shownRaceIds))
            {
                shownRaceIds = new List<long>();
                shownRaces.Add(Player.Id, shownRaceIds);
            }
            if (!shownRaceIds.Contains(idHash))
            {
                shownRaceIds.Add(idHash);
                SaveShownRaces();
            }
        }

        /// <summary>
        /// Mirrors AddShownRace; saves only when a hash was actually removed.
        /// </summary>
        private void RemoveShownRace(long idHash)
        {
            if (idHash == -1 || Player == null || Player.Id == "-1")
            {
                return;
            }
            List<long> shownRaceIds;
            if (shownRaces.TryGetValue(Player.Id, out shownRaceIds) && shownRaceIds.Contains(idHash))
            {
                shownRaceIds.Remove(idHash);
                SaveShownRaces();
            }
        }

        /// <summary>
        /// Looks only at the current player's list; with no usable player it logs and reports the
        /// race as not shown.
        /// </summary>
        private bool IsRaceShown(long idHash)
        {
            if (!shownRaces.Any() || idHash == -1)
            {
                return false;
            }
            
            if (Player == null || Player.Id == "-1")
            {
                Debug.LogWarningFormat("RaceResultsView failed to get Player to detect is '{0}' race shown", idHash);
                return false;
            }
            List<long> shownRaceIds;
            return shownRaces.TryGetValue(Player.Id, out shownRaceIds) && shownRaceIds.Contains(idHash);
        }

        /// <summary>
        /// Empties only the current player's list and keeps its key in the dictionary; saves only
        /// when something was cleared.
        /// </summary>
        private void ClearShownRaces()
        {
            if (shownRaces == null || !shownRaces.Any() || Player == null || Player.Id == "-1")
            {
                return;
            }
            List<long> shownRaceIds;
            if (shownRaces.TryGetValue(Player.Id, out shownRaceIds) && shownRaceIds.Any())
            {
                shownRaceIds.Clear();
                SaveShownRaces();
            }
        }
    }
}
