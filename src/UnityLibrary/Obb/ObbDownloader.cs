/*
 * Looks for the app's main OBB expansion file through GooglePlayDownloader and loads the
 * configured scene once the file is present. If the main file is missing, it asks for a fetch,
 * raises Loading(true) and polls every half second until the file path appears, then raises
 * Loading(false) and loads the scene. Failures are stored in Error and raised through
 * ErrorOccurred. In debug builds the scene is loaded straight from Awake and the OBB lookup is
 * skipped.
 */
using System;
using System.Collections;
using UnityEngine;

using UnityLibrary.Extensions;

/// <summary>
/// Main OBB downloader.
/// </summary>
namespace UnityLibrary.Obb
{
    public class ObbDownloader : MonoBehaviour
    {
        /// <summary>
        /// Scene name to load after OBB is downloaded.
        /// </summary>
        [SerializeField]
        private string mainScene;

        /// <summary>
        /// Last error text written by EmitError and returned by Error; it stays null until an error
        /// occurs.
        /// </summary>
        private string message;

        private string mainPath;
        /// <summary>
        /// expPath must be set before the OBB path lookups, because mainPath and patchPath are
        /// derived from it and CheckOBB reuses it on every poll.
        /// </summary>
        private string expPath;
        private string patchPath;

        /// <summary>
        /// Raised with true when a fetch starts and with false when polling finds the main OBB.
        /// </summary>
        public event Action<bool> Loading;   
        public event Action<string> ErrorOccurred;

        public string Error
        {
            get { return this.message; }
        }

        void Awake()
        {
            this.Check("mainScene", !string.IsNullOrEmpty(this.mainScene), LogType.Error);

            if (DebugManager.IsDebugBuild)
            {
                // In debug builds Start returns at once, so this is the only place the scene is
                // loaded.
                Application.LoadLevel(this.mainScene);
            }
        }

        void Start()
        {
            if (DebugManager.IsDebugBuild)
                return;

            // don't run if this is not an Android device
            if (!GooglePlayDownloader.RunningOnAndroid())
            {
                EmitError("Use GooglePlayDownloader only on Android device!");
                return;
            }

            // get path to OBB file
            expPath = GooglePlayDownloader.GetExpansionFilePath();

            // A null expansion path stops Start here, before the path lookups that take expPath.
            if (expPath == null)
            {
                EmitError("External storage is not available!");
                return;
            }

            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);

            // if we could not find the obb file, start fetching it
            // mainPath - is path to the main .obb file (if it exists)
            if (mainPath == null)
            {
                if (!GooglePlayDownloader.FetchOBB())
                {
                    EmitError("Failed to fetch OBB. Please make sure you're connected to the internet!");
                }
                else
                {
                    if (this.Loading != null)
                        this.Loading(true);

                    // Loading(true) is raised before polling starts, so subscribers always see
                    // true before any false.
                    StartCoroutine(CheckOBB());
                }
            }
            else
            {
                // it worked, load the game
                LoadGame();
            }
        }

        private void EmitError(string error)
        {
            // The message is stored before the event is raised, so handlers that read Error get
            // the new text.
            this.message = error;

            Debug.LogWarningFormat(
                "ObbDownloader failed to download OBB due to error: '{0}'",
                message
            );

            if (this.ErrorOccurred != null)
                this.ErrorOccurred(this.message);
        }

        private IEnumerator CheckOBB()
        {
            while (true)
            {
                // Each check waits 0.5 s first, so the earliest the scene can load is half a
                // second after the fetch starts.
                yield return new WaitForSeconds(0.5f);

                mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

                if (mainPath != null)
                {
                    if (this.Loading != null)
                        this.Loading(false);

                    LoadGame();
                }
            }
        }

        private void LoadGame()
        {
            Application.LoadLevel(this.mainScene);
        }
    }
}
