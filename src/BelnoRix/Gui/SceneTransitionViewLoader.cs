/*
 * Loads the scene-transition window and shows it as soon as Start runs. It picks the second prefab
 * path when the resolution cannot be adjusted.
 */
using UnityEngine;
using UnityLibrary.Debugging;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
    public class SceneTransitionViewLoader : GuiWindowLoader<SceneTransitionView>
    {
        [SerializeField]
        protected string prefabPath2 = "Prefabs/SceneTransitionView2";

        protected override void Awake()
        {
            this.Check("prefabPath2", !string.IsNullOrEmpty(prefabPath2), LogType.Error);

            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            Show();
        }

        protected override string PrefabPath
        {
            // Uses prefabPath2 only if it is set and ResolutionSetter.CanAdjustResolution is
            // false. Otherwise it uses the base prefabPath.
            get { return !string.IsNullOrEmpty(prefabPath2) && !ResolutionSetter.CanAdjustResolution ? prefabPath2 : prefabPath; }
        }

        /// <summary>
        /// Left empty because the view starts its own tween from its Start.
        /// </summary>
        protected override void ShowGuiWindow(SceneTransitionView guiWindow)
        {
        }
    }
}
