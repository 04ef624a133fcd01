/*
 * Connects an ObbDownloader to on-screen feedback: error objects, an error label, a loading object
 * and a debug console. Awake checks the serialized references and works out a setup error. It
 * passes that error through UpdateView, then subscribes to the downloader's ErrorOccurred and
 * Loading events, which OnDestroy removes again. UpdateView is where the error objects and label
 * are shown or hidden, with text formatted through errorTemplate. In debug builds OnGUI draws the
 * ConsoleGui panel; in other builds the component disables itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityLibrary.Debuging;
using UnityLibrary.Extensions;

/// <summary>
/// Main OBB downloader view.
/// </summary>
namespace UnityLibrary.Obb
{
    public class ObbDownloaderView : MonoBehaviour
    {
        [SerializeField]
        private ObbDownloader obbDownloader;

        /// <summary>
        /// Error label widget.
        /// </summary>
        [SerializeField]
        private UILabel errorLabel;

        /// <summary>
        /// GameObjects to show on error.
        /// </summary>
        [SerializeField]
        private List<GameObject> showOnErrorList =
            new List<GameObject>();

        /// <summary>
        /// GameObjects to show on start.
        /// </summary>
        [SerializeField]
        private GameObject showOnStart;

        /// <summary>
        /// GameObjects to show on OBB loading.
        /// </summary>
        [SerializeField]
        private GameObject showOnLoading;

        /// <summary>
        /// Error string template to prepend to error messages.
        /// </summary>
        [SerializeField]
        private string errorTemplate = "{0}";

        /// <summary>
        /// Layout constants used only by OnGUI.
        /// </summary>
        private const int border = 10;

        private const int buttonWidth = 60;
        private const int buttonHeight = 30;

        private ConsoleGui consoleGui;
        /// <summary>
        /// Last error passed to UpdateView; compared with the next one so a warning is logged once
        /// per distinct message.
        /// </summary>
        private string error;

        private void Awake()
        {
            // Only OnGUI uses this, and a null is handed to ShowGuiDebug, which then draws
            // nothing.
            this.consoleGui = GetComponent<ConsoleGui>();
            this.Check("sceneSelectionMenu", this.consoleGui != null, LogType.Error);

            Debug.Log("Loading...");

            // check if everything ok
            if (obbDownloader == null)
            {
                // Setup errors go through the same UpdateView path as download errors, so they
                // appear in the same error UI.
                error = "ObbDownloaderView has invalid obbDownloader " +
                    "value!";
            }
            else if (this.errorLabel == null)
            {
                // A missing label counts as an error only if there is also no usable error object,
                // since either one can show an error. For example, label null with list [null,
                // null] sets the error, but label null with list [panel] does not.
                if (this.showOnErrorList == null ||
                    showOnErrorList.All(o => o == null))
                    error = "ObbDownloaderView has invalid errorLabel or " +
                            "showOnError value!";
            }

            this.Check(
                "errorTemplate",
                !string.IsNullOrEmpty(this.errorTemplate),
                LogType.Error
            );

            this.Check(
                "errorLabel",
                this.errorLabel != null,
                LogType.Error
            );

            this.Check(
                "showOnLoading",
                this.showOnLoading != null,
                LogType.Error
            );

            this.Check(
                "showOnError",
                this.showOnErrorList != null && showOnErrorList.Any(o => o != null),
                LogType.Error
            );

            // With no setup error this hides every error object and clears the label at startup.
            UpdateView(error);

            if (this.obbDownloader != null)
            {
                // handle events
                this.obbDownloader.ErrorOccurred += this.OnErrorOccurred;
                // Handlers are attached in Awake so they are in place for errors the downloader
                // raises from its Start.
                this.obbDownloader.Loading += this.OnLoading;
            }
        }

        private void Start()
        {
            if (this.showOnStart != null)
                this.showOnStart.gameObject.SetActive(true);
        }

        private void OnDestroy()
        {
            if (this.obbDownloader != null)
            {
                // handle events
                this.obbDownloader.ErrorOccurred -= this.OnErrorOccurred;
                // Detaching stops the downloader from calling handlers on a destroyed view.
                this.obbDownloader.Loading -= this.OnLoading;
            }
        }

        private void OnErrorOccurred(string error)
        {
            string message;

            // The message comes from the event text first, then the downloader's Error, then a
            // fixed fallback.
            if (!string.IsNullOrEmpty(error))
            {
                message = error;
            }
            else if (this.obbDownloader != null)
            {
                message = this.obbDownloader.Error;
            }
            else
            {
                message = "Unknown OBB fetching error. Please make sure " +
                    "you're connected to the internet!";
            }
            
            UpdateView(message);
        }

        private void OnLoading(bool isLoading)
        {
            // Only the true case is handled; Loading(false) leaves showOnLoading as it is.
            if (isLoading && this.showOnLoading != null)
            {
                this.showOnLoading.gameObject.SetActive(true);
            }
        }

        private void UpdateView(string error)
        {
            // cash the previous error value
            var errorBefore = this.error;
            this.error = error;

            // A null or empty error is the clear state: error objects are hidden and the label is
            // emptied, with nothing logged.
            if (string.IsNullOrEmpty(error))
            {
                // hide all GameObjects
                foreach (var obj in this.showOnErrorList)
                {
                    if (obj != null)
                        obj.SetActive(false);
                }

                // hide the error label
                if (this.errorLabel != null)
                    this.errorLabel.text = string.Empty;

                return;
            }

            // information as {0} - initial error text
            var msg = !string.IsNullOrEmpty(this.errorTemplate) ?
                string.Format(this.errorTemplate, error) :
                error;

            // set the error label
            if (this.errorLabel != null)
                this.errorLabel.text = msg;

            // show all GameObjects
            foreach (var obj in this.showOnErrorList)
            {
                if (obj != null)
                    obj.SetActive(true);
            }

            // Repeating the same error refreshes the UI without logging a second warning.
            if (errorBefore != error)
                Debug.LogWarning(msg);
        }

        private void OnGUI()
        {
            if (DebugManager.IsDebugBuild == false)
            {
                // Disabling the component stops Unity calling OnGUI again, while the event
                // handlers still work.
                this.enabled = false;
                return;
            }

            const float scale = 1.0f;
                
            int screenX = Mathf.RoundToInt(Screen.width / scale);
            int screenY = Mathf.RoundToInt(Screen.height / scale);

            GUI.skin.label.fontStyle = FontStyle.Normal; // debug doesn't work with bold fonts

            // For example, on a 1280×720 screen the panel is 1280-60-30 = 1190 wide and 720-70-20
            // = 630 tall, placed at (80, 70).
            int width = screenX - buttonWidth - buttonHeight;

            ShowGuiDebug(new Rect(80, 70, width, screenY - 70 - border * 2), consoleGui);
        }

        private void ShowGuiDebug(Rect rect, IGuiDebug gui)
        {
            // A null gui, such as a missing ConsoleGui, skips drawing.
            if (gui != null)
            {
                gui.UpdateGui(rect);
            }
        }
    }
}
