/*
 * Binds a Texture asset to the mainTexture of the UITexture on the same GameObject by overriding
 * CurrentAsset of ResourcedComponent<Texture>; RequireComponent makes the editor add that
 * UITexture.
 */
namespace UnityLibrary.Helpers.NGUI {
    using UnityEngine;
    using UnityLibrary.Extensions;

    [RequireComponent(typeof(UITexture))]
    public class ResourceTexture : ResourcedComponent<Texture> {

        private UITexture texture;

        protected override void Awake() {
            base.Awake();
            this.texture = this.GetComponent<UITexture>();

            this.Check("UITexture Component", this.texture != null, LogType.Warning);
        }

        protected override Texture CurrentAsset {
            get {
                // Looks the component up again when it is not cached, so reads work even before
                // Awake has run.
                if (this.texture == null) {
                    this.texture = this.GetComponent<UITexture>();
                }

                return this.texture != null ? this.texture.mainTexture : null;
            }

            set {
                // With no UITexture present, the assignment is silently dropped.
                if (this.texture != null) {
                    this.texture.mainTexture = value;
                }
            }
        }
    }
}
