/*
 * Works out which scene, asset bundles, icon and flyover/parade-ring flags to use for a race, and
 * keeps the asset bundle manager in step with the racecourse context table. Start looks up the
 * context and data tables, subscribes UpdateAssetBundles to Changed on the context table and on
 * Constants, and runs it once; OnDestroy removes those subscriptions. GetRacecourseSceneInfo
 * matches a context record on race name, country and sport type. The Default methods repeat that
 * lookup with a fixed racecourse name per sport, and GetRequiredAssetBundleKeys chains both
 * lookups.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityLibrary.AssetBundles;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public class RacecourseContextsManager : strange.extensions.mediation.impl.View
    {
        /// <summary>
        /// This is a plain result holder. AssetBundleKeys returns the array given to the
        /// constructor itself, not a copy.
        /// </summary>
        public class RacecourseSceneInfo
        {
            private string[] assetBundleKeys;

            public RacecourseSceneInfo(string sceneName, string[] assetBundleKeys, string iconPath,
                bool isFlyoverEnadled, bool isParadeRingEnadled)
            {
                this.SceneName = sceneName;
                this.assetBundleKeys = assetBundleKeys;
                this.IconPath = iconPath;
                this.IsFlyoverEnadled = isFlyoverEnadled;
                this.IsParadeRingEnadled = isParadeRingEnadled;
            }

            public string SceneName { get; private set; }

            public string[] AssetBundleKeys
            {
                get { return assetBundleKeys; }
            }

            public string IconPath { get; private set; }

            public bool IsFlyoverEnadled { get; private set; }

            public bool IsParadeRingEnadled { get; private set; }
        }

        private RacecourseContextTable racecourseContextTable;
        private RacecourseDataTable racecourseDataTable;
        private AssetBundleTable assetBundleTable;

        private const string AssetBundlesGroup = "Racecourses";

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        [Inject]
        public IAssetBundlesManager AssetBundlesManager { get; set; }

        public string[] GetRequiredAssetBundleKeys(IRaceInfo raceInfo)
        {
            // The race's own racecourse is tried first, then the per-sport default; null means
            // neither lookup produced a match.
            var sceneInfo = GetRacecourseSceneInfo(raceInfo);
            if (sceneInfo != null)
            {
                return sceneInfo.AssetBundleKeys;
            }

            var defaultSceneInfo = GetDefaultRacecourseSceneInfo(raceInfo);
            if (defaultSceneInfo != null)
            {
                return defaultSceneInfo.AssetBundleKeys;
            }

            return null;
        }

		protected override void Start()
        {
            base.Start();
            this.racecourseContextTable = this.Tables.GetTable<RacecourseContextTable>();
            // The handler is attached only when Check passes, and a missing table is reported at
            // Warning level.
            if (this.Check("racecourseContextTable", this.racecourseContextTable != null, LogType.Warning))
            {
                this.racecourseContextTable.Changed += UpdateAssetBundles;
            }

            this.racecourseDataTable = this.Tables.GetTable<RacecourseDataTable>();
            this.Check("racecourseDataTable", this.racecourseDataTable != null, LogType.Warning);

            if (this.Check("Constants", this.Constants != null, LogType.Warning))
            {
                this.Constants.Changed += UpdateAssetBundles;
            }

            // This runs once at start so bundles get registered even if no Changed event ever
            // fires.
            UpdateAssetBundles();
        }

        protected override void OnDestroy()
        {
            if (this.racecourseContextTable != null)
            {
                this.racecourseContextTable.Changed -= UpdateAssetBundles;
            }

            if (this.Constants != null)
            {
                this.Constants.Changed -= UpdateAssetBundles;
            }

            base.OnDestroy();
        }

        private string[] GetAssetBundlesForRacecourseContext(RacecourseContextRecord.Info racecourseContext,
            SportEventType sportEventType)
        {
            // A record yields its own bundle key only when it has both a scene name and a bundle
            // path; otherwise only the shared bundles are returned.
            var key = !string.IsNullOrEmpty(racecourseContext.SceneName) &&
                      !string.IsNullOrEmpty(racecourseContext.AssetBundlePath)
                ? racecourseContext.AssetBundleKey
                : null;
            if (!string.IsNullOrEmpty(key))
            {
                // The AssetBundleTable is fetched again on every call and stored in the field.
                this.assetBundleTable = this.Tables.GetTable<AssetBundleTable>();
                var assetBundleData = this.assetBundleTable != null ? this.assetBundleTable.Data : null;
                if (assetBundleData != null && assetBundleData.Any())
                {
                    // Horse racing and jumping get every key from AssetBundleTable, in table
                    // order, with the racecourse key last; for example, table keys A and B with
                    // key '/ascot (v3)' give [A, B, '/ascot (v3)']. Other sports get
                    // 'resources_3d' followed by the key.
                    if (sportEventType == SportEventType.HorseRacing || sportEventType == SportEventType.Jumping)
                    {
                        var keys = new string[assetBundleData.Count() + 1];
                        for (var i = 0; i < assetBundleData.Count(); i++)
                        {
                            keys[i] = assetBundleData.ElementAt(i).Key;
                        }

                        keys[keys.Length - 1] = key;

                        return keys;
                    }

                    return new[] {"resources_3d", key};
                }

                // If the AssetBundleTable is empty or missing, only the racecourse bundle is
                // required.
                return new[] {key};
            }

            // This makes the same choice without a racecourse key. Null is returned when there is
            // neither a key nor any table data.
            this.assetBundleTable = this.Tables.GetTable<AssetBundleTable>();
            var assetBundleDataa = this.assetBundleTable != null ? this.assetBundleTable.Data : null;
            if (assetBundleDataa != null && assetBundleDataa.Any())
            {
                if (sportEventType == SportEventType.HorseRacing || sportEventType == SportEventType.Jumping)
                {
                    var keys = new string[assetBundleDataa.Count()];
                    for (var i = 0; i < assetBundleDataa.Count(); i++)
                    {
                        keys[i] = assetBundleDataa.ElementAt(i).Key;
                    }

                    return keys;
                }

                return new[] {"resources_3d"};
            }

            return null;
        }

        private RacecourseSceneInfo CreateDefaultRacecourseSceneInfo(string raceName, string countryId,
            SportEventType sportEventType)
        {
            // Default scenes always use the country icon and never enable flyover.
            return GetRacecourseSceneInfo(raceName, countryId, sportEventType, true, true);
        }

        public string GetDefaultRacecourseIconPath(string countryId)
        {
            // '-1' is the any-country value, so it has no country icon. A real country is
            // lower-cased; for example, 'GB' gives '/icons/racecourses/common/gb.png'.
            if (string.IsNullOrEmpty(countryId) || countryId == "-1")
                return null;

            return string.Format("/icons/racecourses/common/{0}.png",
                countryId.ToLower());
        }

        public RacecourseSceneInfo GetRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            if (raceInfo == null)
            {
                return null;
            }

            return GetRacecourseSceneInfo(raceInfo.Name, raceInfo.CountryId, raceInfo.SportEventType, false, false);
        }

        public RacecourseSceneInfo GetRacecourseSceneInfo(string raceName, string countryId,
            SportEventType sportEventType, bool useDefaultIcon, bool disableFlyover = false)
        {
            // Both tables must be present, even though only the context table is searched here.
            if (this.racecourseContextTable == null || this.racecourseDataTable == null)
            {
                return null;
            }

            // For these sports a record must name the same sport type. An Undefined record acts as
            // a wildcard only for the other sports, such as horse racing.
            var requiresSportEventType = sportEventType == SportEventType.Greyhounds ||
                                         sportEventType == SportEventType.Trotting ||
                                         sportEventType == SportEventType.Jumping;
            // The first match in table order wins. The name is compared ignoring case, and a
            // record country of '-1' matches any country. ContainsRacecourseSceneInfo repeats this
            // predicate and must be kept in step with it.
            var racecourseContext = this.racecourseContextTable.Data.FirstOrDefault(r =>
                string.Equals(r.Key, raceName, StringComparison.OrdinalIgnoreCase) &&
                (r.CountryId == "-1" || r.CountryId == countryId) &&
                (r.SportEventType == sportEventType || (r.SportEventType == SportEventType.Undefined && !requiresSportEventType)));

            if (racecourseContext != null)
            {
                // The parade ring flag depends only on sport type and is true for horse racing and
                // jumping. The icon falls back to the country icon when defaults are requested or
                // the record has none.
                return new RacecourseSceneInfo(
                    racecourseContext.SceneName,
                    GetAssetBundlesForRacecourseContext(racecourseContext, sportEventType),
                    !useDefaultIcon && !string.IsNullOrEmpty(racecourseContext.IconPath)
                        ? racecourseContext.IconPath
                        : GetDefaultRacecourseIconPath(countryId),
                    !disableFlyover && racecourseContext.IsFlyoverEnabled,
                    sportEventType == SportEventType.HorseRacing || sportEventType == SportEventType.Jumping
                );
            }

            return null;
        }

        public bool ContainsRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            if (raceInfo == null || this.racecourseContextTable == null || this.racecourseDataTable == null)
            {
                return false;
            }

            var requiresSportEventType = raceInfo.SportEventType == SportEventType.Greyhounds || raceInfo.SportEventType == SportEventType.Trotting || raceInfo.SportEventType == SportEventType.Jumping;
            // This is the same predicate as in GetRacecourseSceneInfo. A match is reported even
            // when the record has no scene or bundle path.
            var racecourseContext = this.racecourseContextTable.Data.FirstOrDefault(r =>
                string.Equals(r.Key, raceInfo.Name, StringComparison.OrdinalIgnoreCase) &&
                (r.CountryId == "-1" || r.CountryId == raceInfo.CountryId) &&
                (r.SportEventType == raceInfo.SportEventType || (r.SportEventType == SportEventType.Undefined && !requiresSportEventType)));

            if (racecourseContext != null)
            {
                return true;
            }

            return false;
        }

        public RacecourseSceneInfo GetParadeRingSceneInfo()
        {
            // This matches only a record keyed 'ParadeRing' whose country is '-1' and whose sport
            // type is Undefined. The resulting icon is null because '-1' has no country icon, and
            // the parade ring flag is false.
            return CreateDefaultRacecourseSceneInfo("ParadeRing", "-1", SportEventType.Undefined);
        }

        public RacecourseSceneInfo GetDefaultRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            // Sport types other than the four handled below have no default and give null.
            if (raceInfo == null) return null;

            if (raceInfo.SportEventType == SportEventType.HorseRacing)
            {
                return GetDefaultHorseRacecourseSceneInfo(raceInfo);
            }
            if (raceInfo.SportEventType == SportEventType.Greyhounds)
            {
                return GetDefaultGreyhoundRacecourseSceneInfo(raceInfo);
            }
            if (raceInfo.SportEventType == SportEventType.Trotting)
            {
                return GetDefaultTrottingRacecourseSceneInfo(raceInfo);
            }
            if (raceInfo.SportEventType == SportEventType.Jumping)
            {
                return GetDefaultJumpsRacecourseSceneInfo(raceInfo);
            }

            return null;
        }

        private RacecourseSceneInfo GetDefaultHorseRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            if (raceInfo == null || this.racecourseDataTable == null) return null;
            // The first row of the racecourse data table, with that row's country, serves as the
            // horse racing default.
            var defaultRacecourseData = this.racecourseDataTable.Data.FirstOrDefault();
            if (defaultRacecourseData != null)
            {
                return CreateDefaultRacecourseSceneInfo(defaultRacecourseData.RacecourseName,
                    defaultRacecourseData.CountryId, raceInfo.SportEventType);
            }

            return null;
        }

        private RacecourseSceneInfo GetDefaultGreyhoundRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            if (raceInfo == null) return null;
            var raceDistance = raceInfo.Distance;
            // Distances strictly above 48000 use HallGreen, while 48000 and below use Romford.
            if (raceDistance > 48000)
            {
                return CreateDefaultRacecourseSceneInfo("HallGreen",
                    raceInfo.CountryId, raceInfo.SportEventType);
            }
            return CreateDefaultRacecourseSceneInfo("Romford",
                raceInfo.CountryId, raceInfo.SportEventType);
        }

        private RacecourseSceneInfo GetDefaultTrottingRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            if (raceInfo == null) return null;
            // Fixed default names still need a matching context record in the table; without one
            // the result is null.
            return CreateDefaultRacecourseSceneInfo("Solvalla",
                raceInfo.CountryId, raceInfo.SportEventType);
        }

        private RacecourseSceneInfo GetDefaultJumpsRacecourseSceneInfo(IRaceInfo raceInfo)
        {
            if (raceInfo == null) return null;
            return CreateDefaultRacecourseSceneInfo("Kempton_Jumping",
                raceInfo.CountryId, raceInfo.SportEventType);
        }

        private void UpdateAssetBundles()
        {
            // This needs the manager, the context table and Constants. Until all three are set it
            // does nothing, and later Changed events call it again.
            if (this.AssetBundlesManager == null || this.racecourseContextTable == null || this.Constants == null)
                return;

            // First the bundles in the Racecourses group whose keys the table no longer produces
            // are removed, then the current ones are added. Records without a path put the key
            // '-1' in the keep list.
            AssetBundlesManager.RemoveAllExcept(AssetBundlesGroup,
                this.racecourseContextTable.Data.Select(c => c.AssetBundleKey));

            const int bundleVersion = 60;
            foreach (var racecourseContext in this.racecourseContextTable.Data)
            {
                if (!string.IsNullOrEmpty(racecourseContext.AssetBundlePath))
                {
                    // The path is appended right after the version segment with no separator; for
                    // example, AssetBundlesUrl U, platform Android and path '/ascot' give
                    // 'U/Android/v60/ascot'. The record's Version is passed to the manager
                    // separately.
                    var assetBundleUrl = string.Format("{0}/{1}/v{2}{3}", this.Constants.AssetBundlesUrl,
                        this.Constants.PlatformName, bundleVersion, racecourseContext.AssetBundlePath);
                    AssetBundlesManager.AddAssetBundle(racecourseContext.AssetBundleKey, 
                        assetBundleUrl, 
                        racecourseContext.Version,
                        AssetBundlesGroup
                    );
                }
            }
        }
    }
}
