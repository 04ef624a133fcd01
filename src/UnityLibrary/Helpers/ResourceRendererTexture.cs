/*
 * Reads and writes one named texture property on a serialized Renderer's material as the
 * CurrentAsset of an AssetBundleResourcedComponent<Texture>. useSharedMaterial selects
 * sharedMaterial, which every renderer sharing that material sees, or Renderer.material, which
 * Unity turns into a per-renderer instance on first access.
 */
namespace UnityLibrary.Helpers {
    using UnityEngine;
    using UnityLibrary.Extensions;

    public class ResourceRendererTexture : AssetBundleResourcedComponent<Texture> {
        [SerializeField]
        private Renderer renderer;
        [SerializeField]
        private string texturePropertyName = string.Empty;
        [SerializeField]
        private bool useSharedMaterial = true;

        protected override void Awake() {
            base.Awake();
            this.Check ("renderer", this.renderer != null, LogType.Warning);
            this.Check ("texturePropertyName", !string.IsNullOrEmpty (this.texturePropertyName), LogType.Warning);
        }

        protected override Texture CurrentAsset {
            get {
                // Returns null when there is no renderer or the selected material is missing; for
                // example, with useSharedMaterial true and sharedMaterial null, it yields null
                // without falling back to material.
                if (this.renderer == null || (this.useSharedMaterial && this.renderer.sharedMaterial == null) || (!this.useSharedMaterial && renderer.material == null)) {
                    return null;
                }

                if (this.useSharedMaterial) {
                    return this.renderer.sharedMaterial.GetTexture(this.texturePropertyName);
                }

                return this.renderer.material.GetTexture(this.texturePropertyName);
            }
            set {
                if (this.renderer != null) {
                    // The setter mirrors the getter's guard, so with no renderer or no selected
                    // material the assignment is dropped silently.
                    if ((this.useSharedMaterial && this.renderer.sharedMaterial != null) || (!this.useSharedMaterial && renderer.material != null)) {
                        if (this.useSharedMaterial) {
                            this.renderer.sharedMaterial.SetTexture (this.texturePropertyName, value);
                        } else {
                            this.renderer.material.SetTexture (this.texturePropertyName, value);
                        }
                    }
                }
            }
        }
    }
}
