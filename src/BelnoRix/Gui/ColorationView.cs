/*
 * Shows a competitor coloration sprite chosen by ID and sport event type from the injected tables,
 * falling back to the sprite name the sprite had at Awake. Show can be called before Start; it
 * stores the request, and Start replays it. A static list shared by all instances records IDs that
 * had no table record, so each missing ID is warned about only once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class ColorationView : strange.extensions.mediation.impl.View
    {
        #region static fields

        /// <summary>
        /// Keyed by ID alone, so an ID already warned about under one sport event type is not
        /// warned about again under another.
        /// </summary>
        static List<long> invalidColorationIdList = new List<long>();

        #endregion

        #region inspector fields

        [SerializeField]
        private UISprite sprite;

        #endregion

        #region instance fields

        protected string defaultColorationValue;
        bool initialized;
        /// <summary>
        /// Set when Show runs before Start, so Start replays the stored request instead of clearing
        /// it.
        /// </summary>
        bool showOnStart;

        /// <summary>
        /// -1 means no coloration; UpdateView then shows the default sprite and reports success.
        /// </summary>
        long colorationId = -1;
        SportEventType sportEventType = SportEventType.Undefined;
        #endregion

        [Inject]
        public IHPTablesManager Tables { get; set; }

        protected override void Awake()
        {
            base.Awake();
            defaultColorationValue = this.Check(() => sprite) ? sprite.spriteName : string.Empty;
        }
        protected override void Start()
        {
            base.Start();
            this.Check(() => Tables != null);
            initialized = true;
            if (showOnStart)
                Show(sportEventType, colorationId);
            else
            {
                sportEventType = SportEventType.Undefined;
                colorationId = -1;
            }
        }

        #region public methods

        public void Show(SportEventType sportEventType, long horseColorationId)
        {
            this.colorationId = horseColorationId;
            this.sportEventType = sportEventType;

            gameObject.SetActive(true);

            if (!initialized)
            {
                showOnStart = true;
                return;
            }

            if (!UpdateView(sportEventType, colorationId) && !invalidColorationIdList.Contains(colorationId))
            {
                invalidColorationIdList.Add(colorationId);
                Debug.LogWarning(string.Format("{0} failed to show colloration with '{1}' ID due to it is not defined", name, colorationId));
            }
        }

        /// <summary>
        /// Returns false when an ID other than -1 has no record, in which case the default sprite
        /// is shown, or when SetSprite reports failure.
        /// </summary>
        private bool UpdateView(SportEventType sportEventType, long colorationId)
        {
            var spriteName = defaultColorationValue;
            var recordFound = true;
            if (Tables != null && colorationId != -1)
            {
                var coloration = Tables.GetRecord<CompetitorColorationRecord.Info>(colorationId, sportEventType);
                if (coloration != null)
                    spriteName = coloration.SpriteName;
                else
                    recordFound = false;
            }

            if (recordFound)
                return sprite.SetSprite(spriteName, defaultColorationValue) && recordFound;
            else
                return sprite.SetSprite(defaultColorationValue) && recordFound;
        }
        public void Hide()
        {
            gameObject.SetActive(false);
            sportEventType = SportEventType.Undefined;
            colorationId = -1;
        }
        #endregion
    }

}
