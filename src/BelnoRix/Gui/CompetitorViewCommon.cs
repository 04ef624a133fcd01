/*
 * Competitor row like the base view that also tints its button when selected and hands
 * sport-specific details to one concrete sub-view chosen by the competitor's sport event type.
 * Awake wires the row and info buttons and saves the button's default colour and sprites so that
 * deselecting can restore them. Show refreshes at once if Init has supplied a mediator; otherwise
 * a coroutine waits frame by frame. RefreshView passes the data to the mediator, hides every
 * mapped concrete view except the matching one and shows that one with the competitor's key. Hide
 * clears the mediator's view, hides every concrete view and drops the competitor, so clicks stop
 * raising events.
 */
using System;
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
    public class CompetitorViewCommon : View, ICompetitorViewCommon
    {
        [SerializeField]
        private UILabel numberLabel;
        [SerializeField]
        private UILabel oddsLabel;
        [SerializeField]
        private CompetitorStatusView competitorStatusView;
        [SerializeField]
        private EventButton infoButton;
        /// <summary>
        /// Default colour applied to the button while selected; green unless changed in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private Color selectedColor = Color.green;
        [SerializeField]
        private GameObject content;
        [SerializeField]
        private Transform targetHint;
        [SerializeField]
        private EventButton button;
        [SerializeField]
        private UIWidget widget;
        [SerializeField]
        private BoxCollider2D cachedCollider;

        public Transform TargetHint
        {
            get { return targetHint; }
        }
        
        /// <summary>
        /// Marked Serializable so the sport-type-to-view list below can be edited in the inspector.
        /// </summary>
        [Serializable]
        private class ConcreteViewMapping : UnityKeyValuePair<SportEventType, CompetitorViewConcrete> {}

        [SerializeField]
        private List<ConcreteViewMapping> concreteViewMappings = new List<ConcreteViewMapping>();

        private ICompetitorInfo competitorInfo;
        private bool isSelected;
        private bool clipped;
        private bool initialized;
        private Coroutine pendingShow;
        private ICompetitorMediatorCommon mediator;
        /// <summary>
        /// These start as white and empty and are overwritten in Awake from button.Button when it
        /// exists; IsSelected restores them on deselect.
        /// </summary>
        private Color defaultColor = Color.white;
        private string normalSprite = string.Empty;
        private string pressedSprite = string.Empty;
        private string disabledSprite = string.Empty;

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

            if (button != null)
            {
                button.Clicked += OnClicked;
                // Appearance is captured only when the inner button exists; otherwise the field
                // defaults stay in place.
                if (button.Button != null)
                {
                    defaultColor = button.Button.defaultColor;
                    normalSprite = button.Button.normalSprite;
                    pressedSprite = button.Button.pressedSprite;
                    disabledSprite = button.Button.disabledSprite;
                }
            }

            if (infoButton != null)
            {
                infoButton.Clicked += OnInfoClicked;
            }
        }

        public void Init(ICompetitorMediatorCommon mediator)
        {
            this.mediator = mediator;
            // A null mediator leaves the view uninitialized, so Show keeps deferring to the
            // coroutine.
            this.initialized = mediator != null;
        }

        public void Show(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
        {
            this.competitorInfo = competitorInfo;
            gameObject.SetActive(true);
            if (pendingShow != null)
            {
                // A stale wait from an earlier Show is stopped so it cannot later draw old
                // arguments over newer ones.
                StopCoroutine(pendingShow);
                pendingShow = null;
            }
            if (initialized)
            {
                RefreshView(competitorInfo, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
            }
            else
            {
                // Deferral needs the object to be active, which the SetActive call above ensures.
                pendingShow = StartCoroutine(CallShow(competitorInfo, runnerCount, stake, winMultiplier, selected, forceShowEstWin));
            }
        }

        private System.Collections.IEnumerator CallShow(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
        {
            while (!initialized)
            {
                yield return new WaitForEndOfFrame();
            }
            RefreshView(competitorInfo, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
        }

        private void RefreshView(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
        {
            if (mediator != null)
            {
                // The mediator gets the whole info object, while the concrete view below gets only
                // its key.
                mediator.Show(competitorInfo, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
            }

            // Picks the first mapping whose key equals the competitor's sport type and whose view
            // is assigned, e.g. mappings A→none, A→v1, B→v2 with type A choose A→v1; a null
            // competitor or no match gives null.
            var concreteView = competitorInfo != null ? concreteViewMappings.FirstOrDefault(p => p.Key == competitorInfo.SportEventType && p.Value != null) : null;

            foreach (var i in concreteViewMappings)
            {
                if (i.Value != null)
                {
                    // Views are compared by reference, so a view mapped under several types stays
                    // visible when it is the chosen one.
                    if (concreteView == null || i.Value != concreteView.Value)
                    {
                        // With no match every assigned concrete view is hidden.
                        i.Value.Hide();
                    }
                }
            }

            if (concreteView != null)
            {
                concreteView.Value.Show(competitorInfo.Key, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
            }
        }

        public void Hide()
        {
            if (mediator != null)
            {
                mediator.Hide();
            }

            // Every assigned concrete view is hidden, whatever sport type was last shown.
            foreach (var i in concreteViewMappings)
            {
                if (i.Value != null)
                {
                    i.Value.Hide();
                }
            }

            // Clearing the competitor makes later row and info clicks send nothing.
            this.competitorInfo = null;
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            if (button != null)
            {
                button.Clicked -= OnClicked;
            }

            if (infoButton != null)
            {
                infoButton.Clicked -= OnInfoClicked;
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

        private void OnInfoClicked()
        {
            if (competitorInfo != null)
            {
                // Info clicks raise InfoClicked with the same key as row clicks, so listeners tell
                // them apart by event.
                EventSender.SendEvent(InfoClicked, competitorInfo.Key);
            }
        }

        event Action<ISportEventItemKey> ICompetitorViewCommon.Clicked 
        {
            add {Clicked += value;} 
            remove {Clicked -= value;}
        }

        event Action<ISportEventItemKey> ICompetitorViewCommon.InfoClicked 
        {
            add {InfoClicked += value;} 
            remove {InfoClicked -= value;}
        }
        
        bool ICompetitorViewCommon.IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                // Unlike the base view, selection leaves the button enabled. It recolours the
                // button and swaps both normal and pressed sprites for the disabled sprite;
                // deselecting restores the values captured in Awake.
                if (button != null && button.Button != null)
                {
                    button.Button.defaultColor = value ? selectedColor : defaultColor;
                    button.Button.normalSprite = value ? disabledSprite : normalSprite;
                    button.Button.pressedSprite = value ? disabledSprite : pressedSprite;
                }
            }
        }

        bool ICompetitorViewCommon.HasInfo
        {
            get
            {
                // activeInHierarchy makes a button inside a hidden row report no info.
                return infoButton != null ? infoButton.gameObject.activeInHierarchy : false;
            }
            set
            {
                GameObjectHelper.SetActive(infoButton, value);
            }
        }
        
        Transform ICompetitorViewCommon.GetInfoOrigin()
        {
            return infoButton != null ? infoButton.transform : null;
        }

        string ICompetitorViewCommon.Number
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

        string ICompetitorViewCommon.Odds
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

        void ICompetitorViewCommon.ShowStatus(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin)
        {
            if (competitorStatusView != null)
            {
                competitorStatusView.Show(competitorInfo, runnerCount, stake, winMultiplier, forceShowEstWin);
            }
        }

        void ICompetitorViewCommon.UpdateCollider()
        {
            if (cachedCollider != null && widget != null)
            {
                // The collider copies the widget's width and height, e.g. a 150 by 40 widget gives
                // a 150 by 40 box.
                cachedCollider.size = new Vector2(widget.width, widget.height);
            }
        }

        public bool IsClipped
        {
            get { return clipped; }
            set
            {
                // Repeated sets with the same value skip toggling the content.
                if (clipped == value)
                {
                    return;
                }
                clipped = value;
                if (content != null)
                {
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
