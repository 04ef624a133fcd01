/*
 * Picks which runners get a pointer arrow, hands each one's colour, number and name to a preset
 * arrow sprite, and then turns itself off. Start gathers the runners and builds one
 * HorseTargetInfo per runner. For each runner it activates the matching entry of arrows and
 * initialises the matching ArrowSpriteController, and a coroutine then deactivates this object at
 * the end of the first frame. Runners come from open bets on the current race and bet type.
 * Without tables, race info or matching bets, up to four random runners are used instead.
 */
using System.Collections;
using System.Linq;
using strange.extensions.mediation.impl;
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowManager : View
    {
        [Inject]
        public RunnerController RunnerController { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public RaceController RaceController { get; set; }

        [SerializeField]
        private GameObject[] arrows;

        [SerializeField]
        private ArrowSpriteController[] arrowSprites;

        private HorseTargetInfo[] horseTargetInfos;
        private Runner[] runers;

        public Camera uiCamera;
        public GameObject arrowPrefab;

        private void OnEnable()
        {
            if (uiCamera == null)
            {
                // Falls back to the NGUI camera that renders layer 8 when none was assigned.
                uiCamera = NGUITools.FindCameraForLayer(8);
            }

            // Adds layers 0 to 3 with |=. Bits already set stay as they are, and an extra
            // enable changes nothing.
            uiCamera.cullingMask |= (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3);
        }

        protected override void Start()
        {
            base.Start();

            runers = GetRunners();

            InitializeSpawners();

            StartCoroutine(LateStart());
        }

        private Runner[] GetRunners()
        {
            if (Tables == null)
                return FakeRunersList();


            if (RaceController.RaceInfo != null)
            {
                var betInfos = Tables.GetRecords<BetRecord.Info>().
                    Where(b => b.IsPlacedOnRace(RaceController.RaceInfo.EventKey, RaceController.BetType) &&
                               !(b.BetStatus == BetStatus.Closed));

                if (!betInfos.Any())
                    return FakeRunersList();

                // ids stays a lazy query, so each Contains call below runs the bet filter again.
                var ids = betInfos.Select(i => i.CompetitorKey);

                if (!ids.Any())
                    return FakeRunersList();

                // Runners with no CompetitorInfo are skipped here.
                return RunnerController.Runners.Where(i => (i.CompetitorInfo != null && ids.Contains(i.CompetitorInfo.Key))).ToArray();
            }

            else
            {
                return FakeRunersList();
            }


        }

        private Runner[] FakeRunersList()
        {
            var rand = new System.Random();
            // Sorting by a fresh random key shuffles the runners, and Take(4) yields fewer when
            // there are under four.
            return RunnerController.Runners.OrderBy(c => rand.Next()).Take(4).ToArray();
        }

        private void InitializeSpawners()
        {
            horseTargetInfos = new HorseTargetInfo[runers.Length];
            // arrows and arrowSprites must each hold at least as many entries as there are
            // runners, because index i is used in all three arrays.
            for (int i = 0; i < runers.Length; i++)
            {
                horseTargetInfos[i] = GetHourseTargetInfo(runers[i]);
                arrows[i].SetActive(true);
                arrowSprites[i].Init(RaceController != null ? RaceController.CameraController : null, horseTargetInfos[i]);
            }
        }

        private IEnumerator LateStart()
        {
            yield return new WaitForEndOfFrame();
            gameObject.SetActive(false);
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
