/*
 * Builds a debug IMGUI menu of loadable scenes, an optional Quit entry and asset-bundle scenes
 * from the racecourse table. Start filters the scene list and gets the loader and table. Each draw
 * first measures the buttons and updates GuiSizeHint, then draws them inside nested scroll views.
 * A clicked scene is passed to SceneGuiLoader, and LoadingStarted fires only when it accepts the
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityLibrary.Tables;
using BelnoRix;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Extensions;
using RacecourseContext = BelnoRix.RacecourseContextRecord.Info;

namespace UnityLibrary.Debugging
{
    /// <summary>
    /// RequireComponent keeps a SceneGuiLoader on the same object, and Start fetches it.
    /// </summary>
    [RequireComponent(typeof(SceneGuiLoader))]
    public class SceneSelectionMenu : MonoBehaviour, IGuiDebug
    {
        [SerializeField]
        private string caption = "Select Scene";
        [SerializeField]
        private string invalidCaption = "No Scene To Load";
        [SerializeField]
        private List<string> scenes = new List<string>();
        [SerializeField]
        private bool showQuit;

        private SceneGuiLoader sceneGuiLoader;

        /// <summary>
        /// Empty until Start runs. When showQuit is set, "Quit" is always the last entry.
        /// </summary>
        private IEnumerable<string> sceneNames = new List<string>();
        private RacecourseContextTable racecourseContextTable;
        /// <summary>
        /// A cached copy of the table rows, read again at most every 20 seconds of real time.
        /// </summary>
        private IEnumerable<RacecourseContext> racecourseContexts;
        private float racecourseContextsSortTime;

        /// <summary>
        /// Recomputed on every draw from the measured button area.
        /// </summary>
        private Vector2 guiSizeHint = new Vector2(200f, 300f);
        private Vector2 buttonsScrollVector = Vector2.zero;
        private Vector2 scrollVector = Vector2.zero;

        public event Action LoadingStarted;

        void Start()
        {
            var names = new List<string>();
            // Drops empty names and scenes that Application.CanStreamedLevelBeLoaded rejects.
            names.AddRange(scenes.Where(s => !string.IsNullOrEmpty(s) && Application.CanStreamedLevelBeLoaded(s)));
            if (showQuit) names.Add("Quit");
            sceneNames = names;

            this.Check("caption", !string.IsNullOrEmpty(caption), LogType.Error);
            this.Check("invalidCaption", !string.IsNullOrEmpty(invalidCaption), LogType.Error);
            // Checked after Quit is added, so a menu holding only Quit passes.
            this.Check("scenes", sceneNames.Any(), LogType.Error);

            sceneGuiLoader = GetComponent<SceneGuiLoader>();
            this.Check("SceneGuiLoader", (sceneGuiLoader != null), LogType.Error);

            racecourseContextTable = TablesManager.Instance.GetTable<RacecourseContextTable>();
        }

        public Vector2 GuiSizeHint { get { return guiSizeHint; } }

        public void UpdateGui(Rect viewport)
        {
            GUI.Box(viewport, string.Empty);
            GuiWindowFunction(viewport);
        }

        void GuiWindowFunction(Rect viewport)
        {
            // The first pass counts buttons: scene names plus unique asset-bundle rows.
            float buttonsCount = sceneNames.Count();

            var assetBundleContexts = new List<RacecourseContext>();
            if (racecourseContextTable != null)
            {
                foreach (var item in racecourseContextTable.Data)
                {
                    // Rows without a scene or bundle path are skipped. Duplicates by scene and
                    // bundle path count once, so two "A"/"b1" rows make one button while "A"/"b2"
                    // makes another.
                    if (item == null ||
                        string.IsNullOrEmpty(item.SceneName) ||
                        string.IsNullOrEmpty(item.AssetBundlePath) ||
                        assetBundleContexts.Any(c => c.SceneName == item.SceneName && c.AssetBundlePath == item.AssetBundlePath))
                        continue;

                    buttonsCount++;
                    assetBundleContexts.Add(item);
                }
            }

            var tmp = new GUIContent();
            tmp.text = caption;
            // Width is at least 80 or the caption width. Height is 30 per button with at least one
            // row, e.g. 5 buttons give 150.
            var rect = new Rect(0f, 0f, Mathf.Max(80f, GUI.skin.label.CalcSize(tmp).x), Mathf.Max(1f, buttonsCount) * 30f);

            foreach (var info in sceneNames)
            {
                tmp.text = info;
                rect.width = Mathf.Max(rect.width, GUI.skin.button.CalcSize(tmp).x + 10f);
            }

            // The second pass repeats the same filter and widens the area to fit each bundle scene
            // name.
            assetBundleContexts.Clear();
            bool hasAssetBundleScenes = false;
            if (racecourseContextTable != null)
            {
                foreach (var item in racecourseContextTable.Data)
                {
                    if (item == null ||
                        string.IsNullOrEmpty(item.SceneName) ||
                        string.IsNullOrEmpty(item.AssetBundlePath) ||
                        assetBundleContexts.Any(c => c.SceneName == item.SceneName && c.AssetBundlePath == item.AssetBundlePath))
                        continue;

                    tmp.text = item.SceneName;
                    rect.width = Mathf.Max(rect.width, GUI.skin.button.CalcSize(tmp).x + 10f);
                    hasAssetBundleScenes = true;
                    assetBundleContexts.Add(item);
                }
            }

            if (hasAssetBundleScenes)
            {
                // Adds space for the "-=AssetBundles=-" header, e.g. a height of 150 becomes 175.
                rect.height += 25f;
                tmp.text = "-=AssetBundles=-";
                rect.width = Mathf.Max(rect.width, GUI.skin.button.CalcSize(tmp).x + 10f);
            }

            // Adds a 2-pixel margin on each side and 22 for the caption row, e.g. a 200x175 area
            // gives a hint of 204x201.
            guiSizeHint.x = rect.width + 4f;
            guiSizeHint.y = rect.height + 22f + 4f;

            var scrollAreaWidth = viewport.width - 4f;
            var scrollAreaHeight = viewport.height - 4f;

            // The content grows to at least the viewport width, so the buttons fill it.
            rect.width = Mathf.Max(rect.width, scrollAreaWidth);

            // The outer view has width-only content and scrolls sideways. The inner view below the
            // caption scrolls the buttons vertically.
            scrollVector = GUI.BeginScrollView(new Rect(viewport.x + 2f, viewport.y + 2f, scrollAreaWidth, scrollAreaHeight), scrollVector, new Rect(0f, 0f, rect.width, 0f));

            // This sets alignment on the shared skin label style, so later labels that use this
            // skin are centred too.
            GUI.skin.label.alignment = TextAnchor.UpperCenter;
            GUI.Label(new Rect(0f, 0f, rect.width, 20f), caption);
            buttonsScrollVector = GUI.BeginScrollView(new Rect(0f, 22f, rect.width, scrollAreaHeight - 22f), buttonsScrollVector, new Rect(0f, 0f, 0f, rect.height));

            var buttonY = 0f;
            if (buttonsCount > 0f)
            {
                if (sceneNames.Any())
                {
                    for (var i = 0; i < sceneNames.Count(); i++)
                    {
                        var name = sceneNames.ElementAt(i);
                        // Quit is always enabled. Scene buttons are disabled for the scene that is
                        // already active.
                        if (showQuit && i >= (sceneNames.Count() - 1))
                        {
                            GUI.enabled = true;
                        }
                        else
                        {
                            GUI.enabled = !string.Equals(name, SceneManager.GetActiveScene().name);
                        }

                        if (GUI.Button(new Rect(5f, buttonY, rect.width - 10f, 25f), name))
                        {
                            if (showQuit && i >= (sceneNames.Count() - 1))
                            {
                                Application.Quit();
                            }
                            else
                            {
                                if (sceneGuiLoader != null)
                                {
                                    // LoadingStarted fires only when LoadLevel returns true.
                                    if (sceneGuiLoader.LoadLevel(name))
                                        EventSender.SendEvent(LoadingStarted);
                                }
                                else Debug.LogWarning(string.Format("SceneSelectionMenu failed to '{0}' scene due to null SceneGuiLoader", name), this);
                            }

                        }

                        buttonY += 30f;
                    }
                }

                if (racecourseContextTable != null && hasAssetBundleScenes)
                {
                    GUI.Label(new Rect(5f, buttonY, rect.width - 10f, 25f), "-=AssetBundles=-");
                    buttonY += 30f;

                    // Uses unscaled real time, so the refresh still happens when game time is
                    // paused.
                    if (racecourseContexts == null || Time.realtimeSinceStartup - racecourseContextsSortTime > 20f)
                    {
                        racecourseContexts = racecourseContextTable.Data;
                        racecourseContextsSortTime = Time.realtimeSinceStartup;
                    }

                    assetBundleContexts.Clear();
                    foreach (var info in racecourseContexts)
                    {
                        // Uses the same filter as the measuring passes, so the drawn buttons match
                        // the counted height.
                        if (info == null ||
                            string.IsNullOrEmpty(info.SceneName) ||
                            string.IsNullOrEmpty(info.AssetBundlePath) ||
                            assetBundleContexts.Any(c => c.SceneName == info.SceneName && c.AssetBundlePath == info.AssetBundlePath))
                            continue;

                        assetBundleContexts.Add(info);
                        GUI.enabled = true;
                        if (GUI.Button(new Rect(5f, buttonY, rect.width - 10f, 25f), info.SceneName))
                        {
                            if (sceneGuiLoader != null)
                            {
                                // Loads with the row's AssetBundleKey, while the filter above went
                                // by AssetBundlePath.
                                if (sceneGuiLoader.LoadLevel(info.SceneName, info.AssetBundleKey))
                                    EventSender.SendEvent(LoadingStarted);
                            }
                            else Debug.LogWarning(string.Format("SceneSelectionMenu failed to '{0}' scene due to null SceneGuiLoader", info), this);
                        }

                        buttonY += 30f;
                    }
                }
            }
            else
            {
                // Shown only when there are no scene names and no bundle rows.
                GUI.Label(new Rect(0f, 22f, rect.width, 20f), invalidCaption);
            }

            // Resets GUI.enabled so IMGUI drawn later is not left disabled. The two EndScrollView
            // calls close the two scroll views begun above.
            GUI.enabled = true;
            GUI.EndScrollView();
            GUI.EndScrollView();
        }
    }
}
