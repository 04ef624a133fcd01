/*
 * Creates one highlight marker per chosen runner once the race has been running a few seconds, and
 * saves the arrow toggle to player prefs. Start sets up the main camera to draw layer 15 and send
 * events to it. It then either waits for RaceStarted and shows the markers after a 5 second delay,
 * or shows them at once if the race has already started. Showing instantiates a marker prefab per
 * runner under arrowPanel and links every spawner to all the others. Each spawner is then
 * initialised with the current race camera, its runner's colour, number and name, and a panel
 * depth. Runners are chosen as in ArrowManager: open bets on the current race, or else up to four
 * random runners.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using strange.extensions.mediation.impl;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
    public class HighlightManager : View
    {
        [Inject]
        public RunnerController RunnerController { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public RaceController RaceController { get; set; }

        public const string ArrowVisible = "arrowVisible";

        [SerializeField]
        private Object HorseTargetPrefab;

        [SerializeField]
        private Transform arrowPanel;

        [SerializeField]
        private GameObject showOnStart;

        private HighlightPositionSpawner[] spawners;
        private HorseTargetInfo[] horseTargetInfos;
        private Runner[] runers;
        private Transform myTransform;
        private Camera UiCamera;
        private UIPanel panel;

        private float delayAfterRaceStart = 5f;

        protected override void Start()
        {
            base.Start();

            myTransform = transform;

            runers = GetRunners();

            UiCamera = Camera.main;

            // Layer 15 is the layer the arrow objects move themselves to, so the camera must
            // render it.
            UiCamera.cullingMask |= (1 << 15);

            var cam = UiCamera.GetComponent<UICamera>();
            if (cam == null)
            {
                Debug.LogWarning("HighlightManager failed to get UICamera");
                // Returning here also skips the race subscription and the toggle listener, so no
                // markers are shown and the preference is not saved.
                return;
            }

            panel = GetComponent<UIPanel>();

            // Adding bit 15 keeps the existing receivers and lets NGUI events reach the layer-15
            // arrows.
            var arrowUiMask = UiCamera.GetComponent<UICamera>().eventReceiverMask;

            UiCamera.GetComponent<UICamera>().
               eventReceiverMask = arrowUiMask | (1 << 15);

            GameObjectHelper.SetActive(showOnStart, false);

            if (this.Check("RunnerController", RunnerController != null))
            {
                // A race already running shows the markers at once. Otherwise Show waits for
                // RaceStarted plus delayAfterRaceStart.
                if (!RunnerController.IsRaceStarted)
                {
                    RunnerController.RaceStarted += OnRaceStarted;
                }
                else
                {
                    Show();
                }
            }

            ButtonToggle.ButtonAction += ButtonAction;
        }

        protected override void OnDestroy()
        {
            // Removing a handler that was never added, as after the early return in Start, has no
            // effect.
            ButtonToggle.ButtonAction -= ButtonAction;

            if (RunnerController != null)
            {
                RunnerController.RaceStarted -= OnRaceStarted;
            }

            base.OnDestroy();
        }

        private void OnRaceStarted()
        {
            StartCoroutine(DelayedShow());
        }

        private void Show()
        {
            CreateSpawners();

            GameObjectHelper.SetActive(showOnStart, true);
        }

        private IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(delayAfterRaceStart);

            Show();
        }

        private void ButtonAction(GameObject gameObject, ButtonToggle.ButtonState buttonState)
        {
            // The value is stored as 1 or 0 under arrowVisible, which ButtonToggle reads back with
            // a default of 1.
            PlayerPrefsManager.SetInt(ArrowVisible, buttonState == ButtonToggle.ButtonState.On ? 1 : 0);
            PlayerPrefsManager.Save();
        }

        private Runner[] GetRunners()
        {
            if (Tables == null)
                return FakeRunersList();

            // Unlike ArrowManager, a null RaceController also falls back to the random list.
            if (RaceController != null && RaceController.RaceInfo != null)
            {
                var betInfos = Tables.GetRecords<BetRecord.Info>().
                    Where(b => b.IsPlacedOnRace(RaceController.RaceInfo.EventKey, RaceController.BetType) &&
                               !(b.BetStatus == BetStatus.Closed));

                if (!betInfos.Any())
                    return FakeRunersList();

                var ids = betInfos.Select(i => i.CompetitorKey);

                if (!ids.Any())
                    return FakeRunersList();

                // Runners with no CompetitorInfo are dropped, and ids is evaluated again on each
                // Contains call.
                return RunnerController.Runners.Where(i => (i.CompetitorInfo != null) && ids.Contains(i.CompetitorInfo.Key)).ToArray();
            }

            return FakeRunersList();
        }

        private Runner[] FakeRunersList()
        {
            var rand = new System.Random();
            return RunnerController.Runners.OrderBy(c => rand.Next()).Take(4).ToArray();
        }

        private void CreateSpawners()
        {
            spawners = InstantiateSpawners();

            InitializeSpawners();
        }

        private HighlightPositionSpawner[] InstantiateSpawners()
        {
            var result = new HighlightPositionSpawner[runers.Length];

            for (int i = 0; i < runers.Length; i++)
            {
                var target = Instantiate(HorseTargetPrefab, myTransform.position, Quaternion.identity) as GameObject;
                if (target == null)
                {
                    Debug.Log("target == null");
                    // A prefab that is not a GameObject ends creation with a null result.
                    return null;
                }
                // Setting parent keeps the world transform, so the local scale and rotation are
                // reset afterwards to match the panel's space.
                target.transform.parent = arrowPanel;
                target.transform.localScale = Vector3.one;

                target.transform.localRotation = Quaternion.identity;
                result[i] = target.GetComponentInChildren<HighlightPositionSpawner>();
            }

            // Each spawner's tooltips receives every other spawner: with 4 spawners, 3 each and 12
            // in total.
            foreach (HighlightPositionSpawner spawnerFrom in result)
            {
                foreach (HighlightPositionSpawner spawnerTo in result)
                {
                    if (spawnerTo != spawnerFrom)
                    {
                        spawnerFrom.tooltips.Add(spawnerTo);
                    }
                }
            }

            return result;
        }

        private void InitializeSpawners()
        {
            horseTargetInfos = new HorseTargetInfo[runers.Length];
            for (int i = 0; i < spawners.Length; i++)
            {
                horseTargetInfos[i] = GetHourseTargetInfo(runers[i]);
                // Only the camera current at this moment is passed, not the controller. ToArray
                // runs the Where inside this iteration, so the captured i is still the current
                // index. Depth is panel.depth + i + 1: a panel at depth 10 with 4 spawners gives
                // 11 to 14, each above the panel and above earlier markers.
                spawners[i].Init(RaceController != null && RaceController.CameraController != null ? RaceController.CameraController.CurrentCamera : null,
                    horseTargetInfos[i],
                    spawners.Where(s => s != spawners[i]).ToArray(),
                    panel != null ? panel.depth + i + 1 : 0
                    );
            }
        }

        private HorseTargetInfo GetHourseTargetInfo(Runner runner)
        {
            // A runner without CompetitorInfo keeps white, number 0 and the name "---".
            var color = Color.white;
            var number = 0;
            var name = "---";

            var competitorInfo = runner.CompetitorInfo;
            if (competitorInfo != null)
            {
                color = runner.MainColor;
                number = competitorInfo.Number;
                name = competitorInfo.Name;
            }

            return new HorseTargetInfo(runner.HudTarget, color, number, name);
        }
    }
}
