/*
 * Places clickable race pins, a history route and country flags on a 3D map from injected AWData,
 * and turns screen clicks into PinClicked or PinWithBetClicked events that carry the races at one
 * location. Show rebuilds two position-keyed race maps: enabled races open for betting, and stage
 * plus history races. It then resizes reusable pin pools, positions and fills each pin, and
 * redraws the route. Calls to Show made before Start are recorded and replayed once Start has
 * subscribed to AWData.Changed. Clicks come from the InputController singleton, are raycast
 * through the camera on this object's layer to a pin view, and that view calls back into the
 * manager's handlers, which look up the races for the pin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityEngine;
using UnityLibrary.Network;

namespace BelnoRix.AroundTheWorld
{
    public class AWLocationPinManager : strange.extensions.mediation.impl.View
    {
        /// <summary>
        /// Raised with the races that share a clicked plain pin's position; plain pins stand for
        /// enabled races open for betting.
        /// </summary>
        public event Action<IEnumerable<IRaceInfo>> PinClicked;

        /// <summary>
        /// Raised with the races that share a clicked bet pin's position; these pins stand for
        /// stage races and all history races.
        /// </summary>
        public event Action<IEnumerable<IRaceInfo>> PinWithBetClicked;

        [Inject]
        public IAWData AWData { get; set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        [Inject]
        public Constants Constants { get; private set; }

        [Inject]
        public RacecourseContextsManager RacecourseContextsManager { get; private set; }

        [SerializeField]
        private AWCountryFlagView awCountryFlagView;

        [SerializeField]
        private AWLocationGetter locationGetter;

        [SerializeField]
        private AWLocationPinView locationPinPrefab;

        [SerializeField]
        private AWLocationPinWithBetView locationPinWithBetPrefab;

        [SerializeField]
        private AWRouteView awRouteView;

        [SerializeField]
        private Transform countryFlagContainer;

        [SerializeField]
        private Transform locationPinContainer;

        [SerializeField]
        private Transform locationPinWithBetContainer;

        [SerializeField]
        private AWCameraController awCameraController;

        private readonly List<AWCountryFlagView> countryFlagViewPool = new List<AWCountryFlagView>();
        /// <summary>
        /// Maps each instantiated pin to the map position it currently stands for; entries are
        /// never removed, surplus pins are hidden instead, so the pool only grows.
        /// </summary>
        private readonly Dictionary<AWLocationPinView, Vector3?> locationPinViewPool = new Dictionary<AWLocationPinView, Vector3?>();
        private readonly Dictionary<AWLocationPinWithBetView, Vector3?> locationPinWithBetViewPool = new Dictionary<AWLocationPinWithBetView, Vector3?>();

        /// <summary>
        /// Races grouped by exact pin position, so races at the same place share one pin; cleared
        /// and refilled on every UpdateRaceLocationMap.
        /// </summary>
        private readonly Dictionary<Vector3, List<IRaceInfo>> raceLocationMap = new Dictionary<Vector3, List<IRaceInfo>>();
        private readonly Dictionary<Vector3, List<IRaceInfo>> raceWithBetLocationMap = new Dictionary<Vector3, List<IRaceInfo>>();

        private bool isInitialized;
        /// <summary>
        /// Set when Show is called before Start, so Start can replay that request once it has
        /// subscribed to data changes.
        /// </summary>
        private bool shownOnStart;
        /// <summary>
        /// Becomes true after the first map rebuild whether or not a target was found, so later
        /// data changes never re-aim the camera.
        /// </summary>
        private bool isAWCameraControllerInitialized;

        private InputController inputController;
        private Camera awCamera;

        /// <summary>
        /// Lazily finds the first camera whose GameObject is on the same layer as this manager and
        /// caches it; while none exists it logs an error and returns null on every access, so the
        /// lookup is retried later.
        /// </summary>
        private Camera AWCamera
        {
            get
            {
                if (awCamera == null)
                {
                    var cam = Camera.allCameras.FirstOrDefault(t => t.gameObject.layer == transform.gameObject.layer);
                    if (cam != null)
                    {
                        return awCamera = cam;
                    }

                    Debug.LogErrorFormat("AWLocationPinManager can't resolve 3D camera at AW scene, expected camera layer is '{0}' layer", transform.gameObject.layer);
                    return null;
                }

                return awCamera;
            }
        }

        /// <summary>
        /// A hit is handled only when its tag equals the plain pin prefab's tag, so bet pins
        /// respond only if they carry that same tag; if an object has both components, the plain
        /// pin wins.
        /// </summary>
        private void ResolvePinPressed(Vector3 screenPosition)
        {
            var cam = AWCamera;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPosition);
                RaycastHit rayHit;
                if (Physics.Raycast(ray, out rayHit)
                    && rayHit.transform.CompareTag(locationPinPrefab.tag))
                {
                    var locationPinView = rayHit.transform.GetComponent<AWLocationPinView>();
                    var locationPinWithBetPinView = rayHit.transform.GetComponent<AWLocationPinWithBetView>();

                    if (locationPinView != null)
                    {
                        locationPinView.OnClick();
                    }
                    else if (locationPinWithBetPinView != null)
                    {
                        locationPinWithBetPinView.OnClick();
                    }
                    else
                    {
                        Debug.LogWarningFormat("Can't resolve AWLocationPinView, reicived object with name '{0}'", rayHit.transform.name);
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            // Removes the handlers added in Awake and Start so the singleton input controller and
            // the shared data stop calling into a destroyed view.
            inputController.Clicked -= OnInputClicked;

            AWData.Changed -= Show;

            base.OnDestroy();
        }

        protected override void Awake()
        {
            base.Awake();

            this.Check("awRouteView", awRouteView != null, LogType.Warning);
            this.Check("locationGetter", locationGetter != null, LogType.Warning);
            this.Check("locationPinPrefab", locationPinPrefab != null, LogType.Warning);
            this.Check("awCountryFlagView", awCountryFlagView != null, LogType.Warning);
            this.Check("locationPinWithBetPrefab", locationPinWithBetPrefab != null, LogType.Warning);
            this.Check("awCameraController", awCameraController != null, LogType.Warning);

            inputController = MonoBehaviourSingletone<InputController>.Instance;
            inputController.Clicked += OnInputClicked;
        }

        protected override void Start()
        {
            base.Start();

            // From here on every data change redraws pins and route through Show.
            AWData.Changed += Show;

            isInitialized = true;
            if (shownOnStart)
            {
                Show();
            }
        }

        private void OnInputClicked(Vector2 pos)
        {
            ResolvePinPressed(pos);
        }

        /// <summary>
        /// Stage and history races go into raceWithBetLocationMap, enabled betting races into
        /// raceLocationMap, and races whose position can't be resolved are skipped. On the first
        /// call it also picks a camera target and aims the camera at it.
        /// </summary>
        private void UpdateRaceLocationMap()
        {
            raceLocationMap.Clear();
            raceWithBetLocationMap.Clear();
            // ToList copies the stage races, so appending history races below leaves AWData
            // untouched.
            var tempList = AWData.StageRaces.ToList();
            foreach (var historyRaces in AWData.HistoryRaces)
            {
                tempList.AddRange(historyRaces);
            }

            IRaceInfo cameraTarget = null;

            foreach (var raceInfo in tempList)
            {
                Vector3 pinPos;
                if (locationGetter.TryGetPosition(raceInfo.CountryId, raceInfo.Name, out pinPos))
                {
                    //historical map initialization
                    if (!raceWithBetLocationMap.ContainsKey(pinPos))
                    {
                        raceWithBetLocationMap.Add(pinPos, new List<IRaceInfo>());
                    }

                    raceWithBetLocationMap[pinPos].Add(raceInfo);

                    if (!isAWCameraControllerInitialized)
                    {
                        // The first race is kept unless it is finished or cancelled; then a
                        // later-starting race, or any race that is neither, replaces it. E.g. a
                        // target that finished at 10:00 is replaced by one that finished at 11:00,
                        // while a pending target is never replaced.
                        if (cameraTarget == null || ((cameraTarget.RaceStatus == RaceStatus.Finished || cameraTarget.RaceStatus == RaceStatus.Cancelled)
                                                     && (raceInfo.StartTime > cameraTarget.StartTime || (raceInfo.RaceStatus != RaceStatus.Finished && raceInfo.RaceStatus != RaceStatus.Cancelled))))
                        {
                            cameraTarget = raceInfo;
                        }
                    }
                }
            }

            IRaceInfo stageCameraTarget = null;

            //actual map initialization
            if (AWData.StageRaces.Count() < AWData.RaceCount)// if stage is not complete
            {
                if (!AWData.IsGameTimedOut || AWData.StageStartTime == DateTime.MinValue)
                {
                    foreach (var raceInfo in AWData.RacesToBet)
                    {
                        //filter out non-enabled races
                        if (!AWGameManager.IsRaceEnabled(raceInfo, AWData.Bets, RacecourseContextsManager, DateTimeProvider, Constants))
                        {
                            continue;
                        }

                        Vector3 pinPos;
                        if (locationGetter.TryGetPosition(raceInfo.CountryId, raceInfo.Name, out pinPos))
                        {
                            if (!raceLocationMap.ContainsKey(pinPos))
                            {
                                raceLocationMap.Add(pinPos, new List<IRaceInfo>());
                            }

                            raceLocationMap[pinPos].Add(raceInfo);

                            if (!isAWCameraControllerInitialized)
                            {
                                // Among enabled betting races, the one with the earliest start
                                // becomes the stage target.
                                if (stageCameraTarget == null || raceInfo.StartTime < stageCameraTarget.StartTime)
                                {
                                    stageCameraTarget = raceInfo;
                                }
                            }
                        }
                    }
                }
            }

            if (!isAWCameraControllerInitialized)
            {
                // An upcoming betting race takes priority over the target chosen from stage and
                // history races.
                var actualCameraTarget = stageCameraTarget != null ? stageCameraTarget : cameraTarget;
                if (actualCameraTarget != null)
                {
                    Vector3 pinPos;
                    if (locationGetter.TryGetPosition(actualCameraTarget.CountryId, actualCameraTarget.Name, out pinPos))
                    {
                        awCameraController.LookAtLocation(pinPos, false, 0.5f, 0.5f);
                        awCameraController.LookAtLocation(pinPos, false, 0.5f, 0.5f);
                    }
                }

                isAWCameraControllerInitialized = true;
            }


            // Sizes the plain pin pool to the rebuilt map; UpdateLocationPins sizes both pools
            // again.
            UpdatePinPool();
        }

        /// <summary>
        /// Entry point for redraws and the AWData.Changed handler; before Start it only records the
        /// request. The maps must be rebuilt first, because pins and route read them.
        /// </summary>
        public void Show()
        {
            if (!isInitialized)
            {
                shownOnStart = true;
                return;
            }

            UpdateRaceLocationMap();
            UpdateLocationPins();
            UpdateAWRoteView();
        }

        /// <summary>
        /// Takes pool entries by enumeration position up to the map's count and shows each pin at
        /// the position the pool update assigned to it; pins beyond that count were already hidden
        /// by the pool update.
        /// </summary>
        public void UpdateLocationPins()
        {
            UpdatePinPool();
            UpdatePinWithBetPool();

            //draw pairs pin-location
            for (var i = 0; i < raceLocationMap.Count; i++)
            {
                var pair = locationPinViewPool.ElementAtOrDefault(i);
                var pin = pair.Key;

                // A pin with no assigned position is skipped.
                if (!pair.Value.HasValue)
                {
                    continue;
                }

                var position = pair.Value.Value;

                List<IRaceInfo> racesAssosiatedWithMap;
                if (raceLocationMap.TryGetValue(position, out racesAssosiatedWithMap))
                {
                    pin.transform.position = position;

                    // Points the pin along the line from this manager's origin through the pin, so
                    // pins on a map centred on this object face outward.
                    pin.transform.rotation = Quaternion.LookRotation(pin.transform.position - transform.position);

                    // Removing before adding keeps exactly one subscription, however often the
                    // pins are redrawn.
                    pin.Clicked -= OnPinClicked;
                    pin.Clicked += OnPinClicked;
                    pin.Show(AWLocationPinView.State.Unselected, racesAssosiatedWithMap, DateTimeProvider);
                }
            }

            for (var i = 0; i < raceWithBetLocationMap.Count; i++)
            {
                var pair = locationPinWithBetViewPool.ElementAtOrDefault(i);
                var pin = pair.Key;

                if (!pair.Value.HasValue)
                {
                    continue;
                }

                var position = pair.Value.Value;

                List<IRaceInfo> racesAssosiatedWithMap;
                if (raceWithBetLocationMap.TryGetValue(position, out racesAssosiatedWithMap))
                {
                    pin.transform.position = position;

                    pin.transform.rotation = Quaternion.LookRotation(pin.transform.position - transform.position);

                    pin.Clicked -= OnPinWithBetClicked;
                    pin.Clicked += OnPinWithBetClicked;
                    pin.Show(racesAssosiatedWithMap);
                }
            }
        }

        /// <summary>
        /// Collects country ids from stage races, from betting races only when a bet can be placed,
        /// and from history races. It sizes the flag pool to match and moves flag i to its
        /// country's flag position; a country without a flag position leaves its pool flag as it
        /// was.
        /// </summary>
        private void UpdateFlags()
        {
            //gather country flags set
            var countryFlagSet = AWData.StageRaces.GroupBy(r => r.CountryId).Select(grp => grp.Key).ToList();

            if (AWData.Summary.CanPlaceBet)
            {
                countryFlagSet.AddRange(AWData.RacesToBet.GroupBy(r => r.CountryId).Select(grp => grp.Key));
            }

            foreach (var historyRaces in AWData.HistoryRaces)
            {
                countryFlagSet.AddRange(historyRaces.GroupBy(r => r.CountryId).Select(grp => grp.Key));
            }

            // Grouping by the id itself keeps one entry per country, in first-seen order.
            countryFlagSet = countryFlagSet.Select(r => r).GroupBy(grp => grp).Select(grp => grp.Key).ToList();

            //create flag pool if needed
            UpdateFlagPool(countryFlagSet.Count);

            //show flags
            for (var i = 0; i < countryFlagSet.Count; i++)
            {
                Vector3 flagPos;
                if (locationGetter.TryGetFlagPosition(countryFlagSet.ElementAt(i), out flagPos))
                {
                    countryFlagViewPool[i].transform.position = flagPos;
                    countryFlagViewPool[i].Show(countryFlagSet.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// Grows the pool to the map's count, hides and unsubscribes surplus pins, then reassigns
        /// the first pins to the map keys in order. E.g. with 5 pins and 3 positions, pins 3 and 4
        /// are hidden and pins 0 to 2 get the 3 positions.
        /// </summary>
        private void UpdatePinPool()
        {
            if (locationPinPrefab == null)
            {
                return;
            }

            //add pins if needed
            while (locationPinViewPool.Count < raceLocationMap.Count)
            {
                var pin = Instantiate(locationPinPrefab);

                pin.transform.parent = locationPinContainer != null ? locationPinContainer : transform;
                pin.transform.ResetLocal();

                // A new pin starts with the map key at its own index; the reassignment loop below
                // sets it again.
                locationPinViewPool.Add(pin, raceLocationMap.ElementAt(locationPinViewPool.Count).Key);
            }

            //turnoff unnecessary pins
            for (var i = raceLocationMap.Count; i < locationPinViewPool.Count; i++)
            {
                var keyValuePair = locationPinViewPool.ElementAt(i);

                keyValuePair.Key.Hide();
                keyValuePair.Key.Clicked -= OnPinClicked;
            }

            //update location values - count should be equal after pool fullfill op above
            for (var i = 0; i < raceLocationMap.Count; i++)
            {
                var key = locationPinViewPool.ElementAt(i).Key;

                //update reference
                locationPinViewPool[key] = raceLocationMap.ElementAt(i).Key;
            }
        }

        /// <summary>
        /// Same grow, hide and reassign steps as UpdatePinPool, applied to the bet pins and
        /// raceWithBetLocationMap.
        /// </summary>
        private void UpdatePinWithBetPool()
        {
            if (locationPinWithBetPrefab == null)
            {
                return;
            }

            //add pins if needed
            while (locationPinWithBetViewPool.Count < raceWithBetLocationMap.Count)
            {
                var pin = Instantiate(locationPinWithBetPrefab);

                pin.transform.parent = locationPinWithBetContainer != null ? locationPinWithBetContainer : transform;
                pin.transform.ResetLocal();

                locationPinWithBetViewPool.Add(pin, raceWithBetLocationMap.ElementAt(locationPinWithBetViewPool.Count).Key);
            }

            //turnoff unnecessary pins
            for (var i = raceWithBetLocationMap.Count; i < locationPinWithBetViewPool.Count; i++)
            {
                var keyValuePair = locationPinWithBetViewPool.ElementAt(i);

                keyValuePair.Key.Hide();
                keyValuePair.Key.Clicked -= OnPinWithBetClicked;
            }

            //update location values - count should be equal after pool fullfill op above
            for (var i = 0; i < raceWithBetLocationMap.Count; i++)
            {
                var key = locationPinWithBetViewPool.ElementAt(i).Key;

                //update reference
                locationPinWithBetViewPool[key] = raceWithBetLocationMap.ElementAt(i).Key;
            }
        }

        /// <summary>
        /// Grows the flag list to count and hides the flags beyond it; without a prefab the pool is
        /// left unchanged.
        /// </summary>
        private void UpdateFlagPool(int count)
        {
            if (awCountryFlagView == null)
            {
                return;
            }

            while (countryFlagViewPool.Count < count)
            {
                var flag = Instantiate(awCountryFlagView);

                flag.transform.parent = countryFlagContainer != null ? countryFlagContainer : transform;
                flag.transform.ResetLocal();

                countryFlagViewPool.Add(flag);
            }

            for (var i = count; i < countryFlagViewPool.Count; i++)
            {
                var pin = countryFlagViewPool.ElementAt(i);
                pin.Hide();
            }
        }

        /// <summary>
        /// Resolves the pin to the position it stands for, then to the races there; a pin not in
        /// the pool, one without a position, or one whose position is no longer mapped raises
        /// nothing.
        /// </summary>
        private void OnPinClicked(AWLocationPinView pin)
        {
            if (pin == null)
            {
                return;
            }

            Vector3? reference;
            if (!locationPinViewPool.TryGetValue(pin, out reference) || !reference.HasValue)
            {
                return;
            }

            List<IRaceInfo> pointRaces;
            if (raceLocationMap.TryGetValue(reference.Value, out pointRaces))
            {
                EventSender.SendEvent<IEnumerable<IRaceInfo>>(PinClicked, pointRaces);
            }
        }

        /// <summary>
        /// Bet pin counterpart of OnPinClicked, reading the bet pool and raceWithBetLocationMap.
        /// </summary>
        private void OnPinWithBetClicked(AWLocationPinWithBetView pin)
        {
            if (pin == null)
            {
                return;
            }

            Vector3? reference;
            if (!locationPinWithBetViewPool.TryGetValue(pin, out reference) || !reference.HasValue)
            {
                return;
            }

            List<IRaceInfo> pointRaces;
            if (raceWithBetLocationMap.TryGetValue(reference.Value, out pointRaces))
            {
                EventSender.SendEvent<IEnumerable<IRaceInfo>>(PinWithBetClicked, pointRaces);
            }
        }

        /// <summary>
        /// Draws the route through history race positions in the order the batches and their races
        /// are enumerated; hides it when there is no history or when no history race resolves to a
        /// position.
        /// </summary>
        private void UpdateAWRoteView()
        {
            if (awRouteView == null)
            {
                return;
            }

            if (AWData.HistoryRaces == null || !AWData.HistoryRaces.Any())
            {
                awRouteView.Hide();
                return;
            }

            var history = new List<Vector3>();

            foreach (var historyRaces in AWData.HistoryRaces)
            {
                foreach (var historyRace in historyRaces)
                {
                    Vector3 pinPos;
                    if (locationGetter.TryGetPosition(historyRace.CountryId, historyRace.Name, out pinPos))
                    {
                        history.Add(pinPos);
                    }
                }
            }

            if (history.Any())
            {
                awRouteView.Show(history);
            }
            else
            {
                awRouteView.Hide();
            }
        }
    }
}
