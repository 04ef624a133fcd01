/*
 * Base competitor row showing number and odds labels, a status sub-view and an info button, and
 * reporting row clicks by the competitor's key. Init stores the common mediator, subscribes the
 * row button and clears selection. Show activates the row and starts a coroutine that forwards its
 * data to the mediator once Init has run. The mediator sets labels and status through the explicit
 * ICompetitorViewBase members. Selecting a row disables its button, and clipping deactivates the
 * content child while the row object itself stays active.
 */
using System;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class CompetitorViewBase : View, ICompetitorViewBase
    {
        [SerializeField]
        protected UILabel numberLabel;
        [SerializeField]
        protected UILabel oddsLabel;
        [SerializeField]
        protected CompetitorStatusView competitorStatusView;
        [SerializeField]
        protected EventButton infoButton;
        [SerializeField]
        private GameObject content;
        [SerializeField]
        private EventButton button;
        [SerializeField]
        private UIWidget widget;
        [SerializeField]
        private BoxCollider2D cachedCollider;

        /// <summary>
        /// Set by Show and cleared by Hide; row clicks raise Clicked only while it is non-null.
        /// </summary>
        protected ICompetitorInfo competitorInfo;
        private bool isSelected;
        private bool clipped;
        /// <summary>
        /// Set only by Init; Show's coroutine waits on it.
        /// </summary>
        protected bool initialized;
        /// <summary>
        /// Keeps the latest waiting coroutine so a newer Show can stop an older one.
        /// </summary>
        private Coroutine pendingShow;
        private ICompetitorMediatorCommon mediatorCommon;

        public event Action<ISportEventItemKey> Clicked;
        public event Action<ISportEventItemKey> InfoClicked;
        
        protected override void Awake()
        {
            base.Awake();
            this.Check("numberLabel", numberLabel != null);
            this.Check("oddsLabel", oddsLabel != null);
            this.Check("competitorStatusView", competitorStatusView != null);
            this.Check("infoButton", infoButton != null);
            this.Check("content", content != null);
            this.Check("button", button != null);
            this.Check("widget", widget != null);
            this.Check("cachedCollider", cachedCollider != null);
        }

        /// <summary>
        /// OnDestroy removes the OnClicked subscription added here.
        /// </summary>
        public void Init(ICompetitorMediatorCommon presenter)
        {
            mediatorCommon = presenter;
            if (button != null)
            {
                button.Clicked += OnClicked;
            }
            ((ICompetitorViewBase)this).IsSelected = false;
            initialized = true;
        }

        public virtual void Show(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
        {
            this.competitorInfo = competitorInfo;
            // The object is activated before StartCoroutine because Unity cannot start coroutines
            // on an inactive object.
            gameObject.SetActive(true);
            if (pendingShow != null)
            {
                // Stopping the earlier wait means only the latest arguments reach the mediator
                // once Init arrives.
                StopCoroutine(pendingShow);
            }
            pendingShow = StartCoroutine(CallShow(competitorInfo, runnerCount, stake, winMultiplier, selected, forceShowEstWin));
        }

        private System.Collections.IEnumerator CallShow(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
        {
            while (!initialized)
            {
                yield return new WaitForEndOfFrame();
            }
            // Init sets initialized even for a null presenter, so in that case the wait ends but
            // nothing is forwarded.
            if (mediatorCommon != null)
                {
                    mediatorCommon.Show(competitorInfo, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
                }
        }

        public virtual void Hide()
        {
            if (mediatorCommon != null)
            {
                mediatorCommon.Hide();
            }
            // Clearing the competitor before deactivating turns later clicks into no-ops.
            this.competitorInfo = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// base.OnDestroy is called here, as in the other views.
        /// </summary>
        protected override void OnDestroy()
        {
            if (button != null)
            {
                button.Clicked -= OnClicked;
            }
            base.OnDestroy();
        }

        private void OnClicked()
        {
            if (competitorInfo != null)
            {
                EventSender.SendEvent(Clicked, competitorInfo.Key);
            }
        }

        event Action<ISportEventItemKey> ICompetitorViewBase.Clicked
        {
            add { Clicked += value; }
            remove { Clicked -= value; }
        }

        event Action<ISportEventItemKey> ICompetitorViewBase.InfoClicked
        {
            add { InfoClicked += value; }
            remove { InfoClicked -= value; }
        }

        bool ICompetitorViewBase.IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                if (button != null)
                {
                    // A selected row's button is disabled, so the chosen competitor cannot be
                    // clicked again until it is deselected.
                    button.IsEnabled = !isSelected;
                }
            }
        }

        bool ICompetitorViewBase.HasInfo
        {
            get
            {
                // This uses activeInHierarchy, so a button inside a hidden row reports no info
                // even when the button itself is active.
                return infoButton != null ? infoButton.gameObject.activeInHierarchy : false;
            }
            set
            {
                // GameObjectHelper.SetActive receives the button component; a missing button is
                // passed through as is.
                GameObjectHelper.SetActive(infoButton, value);
            }
        }

        Transform ICompetitorViewBase.GetInfoOrigin()
        {
            return infoButton != null ? infoButton.transform : null;
        }

        string ICompetitorViewBase.Number
        {
            get
            {
                return numberLabel != null ? numberLabel.text : string.Empty;
            }
            set
            {
                NGUIHelper.SetLabel(numberLabel, value);
            }
        }

        string ICompetitorViewBase.Odds
        {
            get
            {
                return oddsLabel != null ? oddsLabel.text : string.Empty;
            }
            set
            {
                NGUIHelper.SetLabel(oddsLabel, value);
            }
        }

        void ICompetitorViewBase.ShowStatus(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin)
        {
            if (competitorStatusView != null)
            {
                competitorStatusView.Show(competitorInfo, runnerCount, stake, winMultiplier, forceShowEstWin);
            }
        }

        void ICompetitorViewBase.Hide()
        {
            // Forwards to the virtual public Hide, so subclass overrides also apply through the
            // interface.
            this.Hide();
        }

        void ICompetitorViewBase.UpdateCollider()
        {
            if (cachedCollider != null && widget != null)
            {
                // The collider copies the widget's width and height, e.g. a 200 by 60 widget gives
                // a 200 by 60 box.
                cachedCollider.size = new Vector2(widget.width, widget.height);
            }
        }

        public bool IsClipped
        {
            get { return clipped; }
            set
            {
                // Setting the same value again does nothing, so content is not toggled needlessly.
                if (clipped == value)
                {
                    return;
                }
                clipped = value;
                if (content != null)
                {
                    // Only the content child is toggled; the row stays active and keeps its
                    // coroutines and events.
                    content.SetActive(!clipped);
                }
            }
        }

        public Vector2 BoundsSize
        {
            get
            {
                if (widget == null)
                {
                    // Without a widget the reported size is zero.
                    return Vector3.zero;
                }
                return widget.localSize;
            }
        }
    }
}
