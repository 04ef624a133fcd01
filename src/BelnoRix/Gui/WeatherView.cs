/*
 * Shows a weather icon chosen by weather ID from the tables. Show activates the object and, if
 * Start hasn't run yet, only stores the ID and a flag. Start uses them to replay the call once the
 * default sprite name is captured. After that, Show looks up the weather record and sets its
 * sprite, using the scene's original sprite when the ID is -1 or no record exists. Hide
 * deactivates the object and resets the stored ID to -1.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class WeatherView : strange.extensions.mediation.impl.View
    {
        // ##########################################################################################
        // ## UI properties.
        // ##########################################################################################

        [SerializeField]
        UISprite sprite;

        // ##########################################################################################
        // ## Vars.
        // ##########################################################################################

        string defaultSpriteName;

        /// <summary>
        /// Set at the end of Start. Until then, Show only records its request.
        /// </summary>
        bool initialized;

        /// <summary>
        /// Tells Start to replay a Show call made before initialization.
        /// </summary>
        bool showOnStart;

        /// <summary>
        /// -1 means no weather: it skips the lookup and shows the default sprite.
        /// </summary>
        int weatherId = -1;

        // ##########################################################################################
        // ## Injectables.
        // ##########################################################################################

        [Inject]
        public IHPTablesManager Tables { get; set; }

        // ##########################################################################################
        // ## Functions.
        // ##########################################################################################

        protected override void Start()
        {
            base.Start();

            this.Check("Tables", Tables != null);

            // The default sprite name is captured before any replayed Show changes the sprite.
            defaultSpriteName = this.Check("sprite", sprite != null) ? sprite.spriteName : string.Empty;

            initialized = true;

            // For example, Show(3) before Start stores 3, and Start then calls Show(3) with
            // initialized set, so the record is looked up.
            if (showOnStart)
            {
                Show(weatherId);
            }
        }

        // ##########################################################################################
        // ## Functions for mediator.
        // ##########################################################################################

        /// <summary>
        /// Shows specified Weather. When the view isn't initialized yet, the weather is showed when it's initialized.
        /// </summary>
        /// <param name="weatherId"></param>
        public void Show(int weatherId)
        {
            gameObject.SetActive(true);

            // For Unity, view can initialize when we call Show. Thus we remember our values and use them in Start().
            if (!initialized)
            {
                this.weatherId = weatherId;
                showOnStart = true;
                return;
            }

            WeatherRecord.Info record = null;

            if (Tables != null && weatherId != -1)
            {
                record = Tables.GetRecord<WeatherRecord.Info>(weatherId);
            }

            // Warns only for a real ID that has no record. -1 stays silent.
            if (Tables != null && record == null && weatherId != -1)
            {
                Debug.LogWarning(string.Format("WeatherView failed to find country with '{0}' ID", weatherId));
            }

            // Falls back to the scene's sprite when there is no record.
            string spriteName = record != null ? record.SpriteName : defaultSpriteName;

            NGUIHelper.SetSprite(sprite, spriteName);
        }

        /// <summary>
        /// Hides Weather.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            // If Start hasn't run and showOnStart is set, the replay in Start now uses -1 and
            // shows the default sprite.
            weatherId = -1;
        }
    }
}
