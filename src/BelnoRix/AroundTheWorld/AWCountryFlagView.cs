/*
 * Shows a country's flag on a mesh by setting its material's texture offset and scale so a single
 * sprite inside an NGUI atlas fills the mesh. Show looks up the country record through the
 * injected tables and draws that record's sprite, falling back to the default sprite when the
 * record or sprite is missing. A Show call made before Start only stores the id in countryId and
 * sets showOnStart; Start then draws the default flag and replays the stored id. Hide puts back
 * the default flag and deactivates the object.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary;

namespace BelnoRix.AroundTheWorld {
    public class AWCountryFlagView : strange.extensions.mediation.impl.View {

        #region Public Variables

        [Inject]
        public IHPTablesManager Tables { get; set; }

        #endregion

        #region Private Variables

        [SerializeField]
        private UIAtlas atlas;

        [SerializeField]
        private string defaultSpriteName;

        [SerializeField]
        private MeshRenderer meshRenderer;

        private bool isInitialized;
        private bool showOnStart;

        private string countryId = "-1";

        #endregion

        #region Methods

        protected override void Awake () {

            base.Awake();

            this.Check("meshRenderer", meshRenderer != null, LogType.Warning);

            this.Check("atlas", atlas != null, LogType.Warning);

            this.Check("defaultSpriteName", !string.IsNullOrEmpty(defaultSpriteName), LogType.Warning);

        }

        protected override void Start () {

            base.Start();

            isInitialized = true;

            ShowDefaultTexture();

            if (showOnStart)
                Show(countryId);
        }

        public void Show (string countryId) {

            // With no atlas, Show returns before activating the object or storing the id, so
            // nothing is replayed at Start.
            if (atlas == null)
                return;

            gameObject.SetActive(true);

            this.countryId = countryId;

            // Before Start has run, only the id is kept; Start calls Show again with it.
            if (!isInitialized) {
                showOnStart = true;
                return;
            }

            var country = Tables.GetRecord<CountryRecord.Info>(countryId);
            if (country == null) {
                Debug.LogWarningFormat("AWCountryFlagView can't find table record for '{0}' country code, using default flag texture", countryId);
                ShowDefaultTexture();
                return;
            }

            var texture = atlas.GetSprite(country.SpriteName);
            if (texture == null) {
                Debug.LogWarningFormat("AWCountryFlagView can't find texture for '{0}' country code, using default flag texture", countryId);
                ShowDefaultTexture();
                return;
            }

            ApplyTexture(texture);
        }

        public void Hide () {
            
            ShowDefaultTexture();

            gameObject.SetActive(false);

        }

        #region Internal Methods

        private void ShowDefaultTexture () {

            var texture = atlas != null ? atlas.GetSprite(defaultSpriteName) : null;
            if (texture == null) {
                Debug.LogWarningFormat("AWCountryFlagView can't find default sprite with name '{0}'", defaultSpriteName);
                return;
            }
                
            ApplyTexture(texture);
        }

        private void ApplyTexture (UISpriteData texture) {

            // Reading meshRenderer.material gives this renderer its own material instance, so the
            // offset and scale here do not touch other objects sharing the material.
            if (meshRenderer == null || meshRenderer.material == null)
                return;

            // Atlas sprite y counts down from the top, while texture offset counts up from the
            // bottom, hence height minus y minus sprite height. With a 512-high atlas and a
            // 64-high sprite at y 0, the vertical offset is 448/512 = 0.875.
            meshRenderer.material.mainTextureOffset = new Vector2(texture.x / (float)atlas.texture.width, 
                (atlas.texture.height - texture.y - texture.height) / (float)atlas.texture.height);

            // Scale is the sprite's share of the atlas, so a 64x64 sprite in a 512x512 atlas gives
            // 0.125 on both axes.
            meshRenderer.material.mainTextureScale = new Vector2(texture.width / (float)atlas.texture.width, 
                texture.height / (float)atlas.texture.height);

        }

        #endregion

        #endregion

    }
}
