/*
 * Reads and writes a named texture property on the material of a serialized UITexture as the
 * CurrentAsset of an AssetBundleResourcedComponent<Texture>. A missing UITexture or material makes
 * the getter return null and the setter do nothing.
 */
namespace UnityLibrary.Helpers {
    using UnityEngine;
    using UnityLibrary.Extensions;

    public class ResourceUIRendererTexture : AssetBundleResourcedComponent<Texture> {
        [SerializeField]
        private UITexture uiTexture;
        [SerializeField]
        private string texturePropertyName = string.Empty;

        protected override void Awake() {
            base.Awake();

            this.Check("uiTexture", this.uiTexture != null, LogType.Warning);
            this.Check ("texturePropertyName", !string.IsNullOrEmpty (this.texturePropertyName), LogType.Warning);
        }

        protected override Texture CurrentAsset {
            get {
                if (this.uiTexture == null || this.uiTexture.material == null) {
                    return null;
                }

                return this.uiTexture.material.GetTexture(this.texturePropertyName);
            }

            set {
                if (this.uiTexture == null || this.uiTexture.material == null) {
                    return;
                }

                this.uiTexture.material.SetTexture(this.texturePropertyName, value);
                // Update is invoked directly after the material change in the same call, instead
                // of being left to the widget's per-frame update.
                this.uiTexture.Update();
            }
        }
    }
}
