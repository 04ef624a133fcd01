/*
 * Maps CurrentAsset of an AssetBundleResourcedComponent<Texture> to the mainTexture of a UITexture
 * assigned in the inspector. Unlike the NGUI ResourceTexture, it never looks the component up
 * itself, so an unassigned field makes reads return null and writes do nothing.
 */
namespace UnityLibrary.Helpers {
    using UnityEngine;
    using UnityLibrary.Extensions;

    public class ResourceUITexture : AssetBundleResourcedComponent<Texture> {
        [SerializeField]
        private UITexture uiTexture;

        protected override void Awake() {
            base.Awake();

            this.Check("uiTexture", this.uiTexture != null, LogType.Warning);
        }

        protected override Texture CurrentAsset {
            get {
                if (this.uiTexture == null) {
                    return null;
                }

                return this.uiTexture.mainTexture;
            }

            set {
                if (this.uiTexture == null) {
                    return;
                }

                this.uiTexture.mainTexture = value;
            }
        }
    }
}
