using UnityEngine;

namespace UnityLibrary.Debugging
{
    /// <summary>
    /// Scene GUI loader.
    /// </summary>
    public class SceneGuiLoader : AssetBundleSceneLoader
    {
        /// <summary>
        /// The scroll thickness.
        /// </summary>
        private const int scrollThickness = 17;

        /// <summary>
        /// The width scale of the progress bar.
        /// </summary>
        [SerializeField][Range(0, 1)]private float widthScale = 0.8f;

        /// <summary>
        /// The loading template.
        /// Format string for the loading progress.
        /// </summary>
        [SerializeField]protected string loadingTemplate = "LOADING... ({0}%)";

        /// <summary>
        /// Raises the GUI event.
        /// </summary>
        private void OnGUI()
        {
            // Draws only while the base loader reports loading.
            if (!loading)
                return;
            Draw();
        }

        /// <summary>
        /// Draw this instance.
        /// </summary>
        protected override void Draw()
        {
            // GUI functions work only inside OnGUI; a Draw from LoadLevel is left to the next pass.
            if (Event.current == null)
                return;
            float width = widthScale * Screen.width;
            // The bar is centred and 17 pixels tall; with widthScale 0.8 on a 1000 px screen it is
            // 800 wide starting at x 100.
            Rect position = new Rect ((Screen.width - width) / 2, (Screen.height - scrollThickness) / 2, width, scrollThickness);
            // A scrollbar with size set to progress over the range 0 to 1 works as a fill bar.
            GUI.HorizontalScrollbar(position, 0, progress, 0, 1);
            GUI.skin.label.alignment = TextAnchor.MiddleCenter;

            // The label is a 20 px tall box centred on the same middle line as the bar.
            position = new Rect(position.x, Screen.height/ 2 - 10 - 1, position.width, 20);
            if (!string.IsNullOrEmpty(loadingTemplate))
                GUI.Label(position, string.Format(loadingTemplate, Mathf.RoundToInt(progress * 100)));
        }
    }
}
