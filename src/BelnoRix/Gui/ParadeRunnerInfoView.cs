/*
 * Displays one parade runner's horse name, number, odds, jockey, info text and bet win in NGUI
 * labels, and shows or hides rows and back panels depending on which values are present. Awake
 * validates the serialized references and keeps each label's design-time text as the fallback for
 * empty data. Show stores the data and activates the object. If Start has not run yet, rendering
 * is deferred through showOnStart; otherwise UpdateView and UpdateBackButton run at once.
 * InfoAction can later write commentary into the stored data and re-render.
 */
using System.Collections.Generic;
using System.Linq;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class ParadeRunnerInfoView : View
    {
        /// <summary>
        /// Repositioned after rows are toggled, so the layout reflects which rows are active.
        /// </summary>
        [SerializeField]
        private UIGrid grid;

        [SerializeField, Header("Back")]
        private UIWidget backWithInfoWidget;

        [SerializeField]
        private UIWidget backWithoutInfoWidget;

        /// <summary>
        /// Awake only checks that this is positive, as it does for the other two row heights.
        /// </summary>
        [SerializeField]
        private int backHeight;

        [SerializeField, Header("Horse")]
        private ColorationView horseColorationView;

        [SerializeField]
        private UILabel horseNameLabel;

        [SerializeField]
        private UILabel horseNumberLabel;

        /// <summary>
        /// Composite format string applied to the horse number. For example, "No. {0}" with number
        /// 7 gives "No. 7". When it is empty, the number label keeps its default text.
        /// </summary>
        [SerializeField]
        private string horseNumberMask;

        [SerializeField, Header("Odds")]
        private UILabel oddsLabel;

        [SerializeField, Header("Jockey")]
        private UILabel jockeyNameLabel;

        [SerializeField]
        private GameObject jockeyRow;

        [SerializeField]
        private int jockeyRowHeight;

        [SerializeField, Header("Silk")]
        private JockeySilkView jockeySilkView;
        
        [SerializeField, Header("Info")]
        private UILabel infoLabel;

        /// <summary>
        /// Receives the same text as infoLabel on every update.
        /// </summary>
        [SerializeField]
        private UILabel infoLabelHelper;

        [SerializeField]
        private GameObject infoRow;

        [SerializeField]
        private int InfoRowHeight;

        [SerializeField, Header("Bet")]
        private GameObject myBetCommonView;

        [SerializeField]
        private GameObject myBetWithInfoView;

        [SerializeField]
        private GameObject myBetWithoutInfoView;

        [SerializeField]
        private UILabel betWinLabel;

        [SerializeField]
        private UILabel backButtonLabel;

        /// <summary>
        /// Maps a bet type to back-button text. Only the first entry matching a BetType is used, so
        /// later duplicates have no effect.
        /// </summary>
        [SerializeField]
        private List<BetTypeNameMapping> betTypeNameMap = new List<BetTypeNameMapping>();

        /// <summary>
        /// Each default holds the label's text as found in Awake, or string.Empty if the label was
        /// not assigned.
        /// </summary>
        private string defaultHorseNameValue;
        private string defaultHorseNumberValue;
        private string defaultOddsValue;
        private string defaultJockeyNameValue;
        private string defaultInfoValue;

        /// <summary>
        /// Starts as a stub so the field holds an object before any Show call. Show replaces it,
        /// even with null.
        /// </summary>
        private IParadRunnerInfoData runnerInfoData = new StubRightParadRunnerInfoData(1, null, 1, null, null, null, BetType.Undefined);

        /// <summary>
        /// Set in Start; until then Show only records that a render is pending.
        /// </summary>
        private bool initialized;
        private bool showOnStart;

        protected override void Awake()
        {
            base.Awake();

            this.Check("backHeight", backHeight > 0);

            this.Check("jockeyRowHeight", jockeyRowHeight > 0);

            this.Check("InfoRowHeight", InfoRowHeight > 0);

            this.Check("infoLabelHelper", (infoLabelHelper != null));

            this.Check("myBetCommonView", (myBetCommonView != null));

            this.Check("myBetWithInfoView", (myBetWithInfoView != null));

            this.Check("myBetWithoutInfoView", (myBetWithoutInfoView != null));

            // The ternary reads the label's text only when its check passes, so a missing label
            // yields an empty default instead of a dereference.
            defaultHorseNameValue = this.Check("horseNameLabel", horseNameLabel != null) ? horseNameLabel.text : string.Empty;

            defaultHorseNumberValue = this.Check("horseNumberLabel", horseNumberLabel != null) ? horseNumberLabel.text : string.Empty;

            defaultOddsValue = this.Check("oddsLabel", oddsLabel != null) ? oddsLabel.text : string.Empty;

            defaultJockeyNameValue = this.Check("jockeyNameLabel", jockeyNameLabel != null) ? jockeyNameLabel.text : string.Empty;

            defaultInfoValue = this.Check("InfoLabel", infoLabel != null) ? infoLabel.text : string.Empty;

            this.Check("grid", grid != null);

            this.Check("jockeySilkView", jockeySilkView != null);

            this.Check("horseColorationView", horseColorationView != null);

            this.Check("horseNumberMask", horseNumberMask != null);

            this.Check("backWithInfoWidget", backWithInfoWidget != null);

            this.Check("backWithoutInfoWidget", backWithoutInfoWidget != null);

            this.Check("backButtonLabel", backButtonLabel != null);
        }

        /// <summary>
        /// initialized is set before base.Start, so a Show call made during base.Start renders
        /// immediately instead of deferring again.
        /// </summary>
        protected override void Start()
        {
            initialized = true;

            base.Start();

            // Renders data that was passed to Show before the view had started, then clears the
            // flag so this happens once.
            if (showOnStart)
            {
                showOnStart = false;
                UpdateView(runnerInfoData);
                UpdateBackButton(runnerInfoData);
            }
        }

        /// <summary>
        /// Starts from the defaults and overrides each one only with non-empty data. Row flags are
        /// set only by non-empty jockey, info and bet win values. With null data everything stays
        /// at its default: horse number 0, coloration id -1, silk key null.
        /// </summary>
        private void UpdateView(IParadRunnerInfoData runnerInfoData)
        {
            string horseNameValue = defaultHorseNameValue;
            string horseNumberValue = defaultHorseNumberValue;
            string oddsValue = defaultOddsValue;
            string jockeyNameValue = defaultJockeyNameValue;
            string infoValue = defaultInfoValue;
            int horseNumber = 0;
            long colorationId = -1;
            ISportEventItemKey key = null;
            bool isJockeyRow = false;
            bool isInfoRow = false;
            // Without a bet win, the win label falls back to the info label's default text, not to
            // its own.
            string betWin = defaultInfoValue;
            bool isMyBetRow = false;

            if (runnerInfoData != null)
            {
                if (!string.IsNullOrEmpty(runnerInfoData.HorseName))
                {
                    horseNameValue = runnerInfoData.HorseName;
                }

                // Copied even when zero, so the formatted number can read 0.
                horseNumber = runnerInfoData.HorseNumber;

                if (!string.IsNullOrEmpty(runnerInfoData.Odds))
                {
                    oddsValue = runnerInfoData.Odds;
                }

                if (!string.IsNullOrEmpty(runnerInfoData.JockeyName))
                {
                    jockeyNameValue = runnerInfoData.JockeyName;
                    isJockeyRow = true;
                }

                if (!string.IsNullOrEmpty(runnerInfoData.RunnerInfo))
                {
                    infoValue = runnerInfoData.RunnerInfo;
                    isInfoRow = true;
                }

                if (!string.IsNullOrEmpty(runnerInfoData.BetWin))
                {
                    betWin = runnerInfoData.BetWin;
                    isMyBetRow = true;
                }

                colorationId = runnerInfoData.HorseColorationId;

                key = runnerInfoData.CompetitorKey;
            }
            else
            {
                Debug.LogWarning("ParadRunnerInfoView failed to show competitor due to it is null");
            }

            if(horseColorationView != null)
            {
                horseColorationView.Show(SportEventType.HorseRacing, colorationId);
            }

            if(jockeySilkView != null)
            {
                jockeySilkView.Show(key);
            }

            if (!string.IsNullOrEmpty(horseNumberMask))
            {
                // The mask replaces the default number text entirely whenever it is set, including
                // when the data is null.
                horseNumberValue = string.Format(horseNumberMask, horseNumber);
            }

            NGUIHelper.SetLabel(horseNameLabel, horseNameValue);

            NGUIHelper.SetLabel(horseNumberLabel, horseNumberValue);

            NGUIHelper.SetLabel(oddsLabel, oddsValue);

            NGUIHelper.SetLabel(jockeyNameLabel, jockeyNameValue);

            NGUIHelper.SetLabel(infoLabel, infoValue);

            NGUIHelper.SetLabel(infoLabelHelper, infoValue);

            NGUIHelper.SetLabel(betWinLabel, betWin);

            GameObjectHelper.SetActive(jockeyRow, isJockeyRow);

            GameObjectHelper.SetActive(infoRow, isInfoRow);

            // Bet views follow these combinations. With a bet win and info text, the common and
            // with-info views are active. With a bet win and no info, the common and without-info
            // views are active. With no bet win, all three are hidden.
            GameObjectHelper.SetActive(myBetCommonView, isMyBetRow);

            GameObjectHelper.SetActive(myBetWithInfoView, isMyBetRow && isInfoRow);

            GameObjectHelper.SetActive(myBetWithoutInfoView, isMyBetRow && !isInfoRow);

            if(grid != null)
            {
                // Runs after every active state above has been set, so hidden rows do not leave
                // gaps.
                grid.Reposition();
            }

            // Exactly one back panel is active, chosen by whether an info row is shown.
            GameObjectHelper.SetActive(backWithInfoWidget, isInfoRow);
            GameObjectHelper.SetActive(backWithoutInfoWidget, !isInfoRow);

        }

        public void Show(IParadRunnerInfoData runnerInfoData)
        {
            this.runnerInfoData = runnerInfoData;

            // Activating the object lets Unity run Awake and Start the first time, and Start then
            // renders the stored data.
            gameObject.SetActive(true);

            if (!initialized)
            {
                //on first switch during Awake ON/OFF switches
                showOnStart = true;
                return;
            }

            UpdateView(runnerInfoData);

            UpdateBackButton(runnerInfoData);
        }

        /// <summary>
        /// Leaves the back button label unchanged when the data is null, no mapping matches, or the
        /// mapped text is empty. In those cases the label from an earlier runner stays visible.
        /// </summary>
        private void UpdateBackButton(IParadRunnerInfoData runnerInfoData)
        {
            if (runnerInfoData != null)
            {
                var mapping = betTypeNameMap.FirstOrDefault(m => m.Key == runnerInfoData.BetType);
                if (mapping != null && string.IsNullOrEmpty(mapping.Value) == false)
                {
                    NGUIHelper.SetLabel(backButtonLabel, mapping.Value);
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Writes the commentary into RunnerInfo of the stored data object itself, so anyone else
        /// holding that object sees the change. Nothing happens when the runner has no key or the
        /// dictionary lacks it. Only UpdateView runs here, so the back button label is not
        /// refreshed.
        /// </summary>
        public void InfoAction(IDictionary<ISportEventItemKey, string> commentaryDictionary)
        {
            if (runnerInfoData != null && runnerInfoData.CompetitorKey != null && commentaryDictionary.ContainsKey(runnerInfoData.CompetitorKey))
            {
                runnerInfoData.RunnerInfo = commentaryDictionary[runnerInfoData.CompetitorKey];
                UpdateView(runnerInfoData);
            }
        }

        /// <summary>
        /// A concrete, serializable subclass of the generic pair, so the mapping list can be
        /// serialized and edited in the Unity inspector.
        /// </summary>
        [System.Serializable]
        private class BetTypeNameMapping : UnityKeyValuePair<BetType, string>
        {
            public BetTypeNameMapping()
            {
            }
        }
    }
}
