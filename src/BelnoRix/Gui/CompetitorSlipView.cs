/*
 * Shows one competitor's number and name on a slip entry and reports delete requests by the
 * competitor's key. Awake keeps the labels' scene text as fallbacks and wires the delete button.
 * Start then subscribes UpdateView to competitor-table notifications, so the labels refresh while
 * the slip is visible. Show stores the competitor, activates the object, re-enables deletion and
 * redraws. Hide deactivates and forgets the competitor. Fix and Unfix lock and unlock the delete
 * button, and every Show unlocks it again.
 */
using System;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class CompetitorSlipView : View
    {
        public event Action<ISportEventItemKey> DeleteClicked;

        [SerializeField] private UILabel numberLabel;
        [SerializeField] private UILabel nameLabel;
        [SerializeField] private EventButton deleteButton;
        private ICompetitorInfo competitorInfo;
        /// <summary>
        /// Both defaults hold the label text set in the scene and are shown whenever no competitor
        /// is attached.
        /// </summary>
        private string defaultNumber;
        private string defaultName;
        
        [Inject] public IHPTablesManager Tables { get; set; }
        
        /// <summary>
        /// Built in Start from the injected table manager; each notification it raises calls
        /// UpdateView.
        /// </summary>
        private TableContainer.EventSender eventSender;

        public void Fix()
        {
            deleteButton.IsEnabled = false;
        }

        public void Unfix()
        {
            deleteButton.IsEnabled = true;
        }
        
        protected override void Awake()
        {
            base.Awake();
            defaultNumber = this.Check("numberLabel", numberLabel != null) ? numberLabel.text : string.Empty;
            defaultName = this.Check("nameLabel", nameLabel != null) ? nameLabel.text : string.Empty;
            if (this.Check("deleteButton", deleteButton != null))
            {
                deleteButton.Clicked += OnDeleteButtonClicked;
            }
        }

        protected override void Start()
        {
            base.Start();
            if (this.Check("TablesManager", Tables != null))
            {
                eventSender = Tables.CreateEventSender<ICompetitorInfo>();
                eventSender += UpdateView;
            }
        }

        protected override void OnDestroy()
        {
            if (deleteButton != null)
            {
                deleteButton.Clicked -= OnDeleteButtonClicked;
            }
            // Clearing the sender drops the UpdateView handler, so table changes no longer reach a
            // destroyed slip.
            if (eventSender != null)
                eventSender.Clear();
            base.OnDestroy();
        }
        
        public void Show(ICompetitorInfo competitorInfo)
        {
            this.competitorInfo = competitorInfo;
            gameObject.SetActive(true);
            // Show always re-enables deletion, undoing any earlier Fix.
            deleteButton.IsEnabled = true;
            UpdateView();
        }

        public void UpdateView()
        {
            // Inactive slips skip redrawing; Show redraws after reactivating, so no update is
            // lost.
            if (gameObject.activeSelf == false)
                return;

            var numberText = defaultNumber;
            var nameText = defaultName;
            if (competitorInfo != null)
            {
                numberText = competitorInfo.Number.ToString();
                nameText = competitorInfo.Name;
            }
            else
            {
                // With no competitor the cached scene text is shown and a warning is logged.
                Debug.LogWarning("CompetitorSlipView failed to show competitor due to it is null");
            }
            NGUIHelper.SetLabel(numberLabel, numberText);
            NGUIHelper.SetLabel(nameLabel, nameText);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            competitorInfo = null;
        }

        private void OnDeleteButtonClicked()
        {
            // After Hide, competitorInfo is null, so clicks on a hidden slip send nothing.
            if (competitorInfo != null)
            {
                EventSender.SendEvent(DeleteClicked, competitorInfo.Key);
            }
        }
    }
}
