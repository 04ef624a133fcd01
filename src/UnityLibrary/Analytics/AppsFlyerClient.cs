/*
 * Wraps the AppsFlyer Unity plugin behind IAppsFlyerClient and shows its settings in a debug GUI
 * panel. Init must succeed before anything else does work: each tracking call and the IsLogEnabled
 * setter check IsInitialized and do nothing before it. Init stores the keys, creates a persistent
 * callback GameObject, and sets up the SDK only on iOS and Android players; on other platforms it
 * still marks the client initialized. UpdateGui draws a titled, scrollable list of the stored
 * values and a toggle for IsLogEnabled, and records its measured content size in GuiSizeHint for
 * the next layout pass.
 */
namespace UnityLibrary.Analytics {
    using UnityEngine;
    using System.Collections.Generic;
    using UnityLibrary.Debuging;

    public class AppsFlyerClient : IAppsFlyerClient, IGuiDebug {

        //===============================================================================================================
        // Variables
        //===============================================================================================================

        private bool isInitialized;
        /// <summary>
        /// Changes only through the IsLogEnabled setter after Init, so it reflects the last value
        /// passed to AppsFlyer.setIsDebug.
        /// </summary>
        private bool isLogEnabled;

        /// <summary>
        /// Filled only on mobile platforms during Init; elsewhere it stays empty and the debug
        /// panel shows Id = ''.
        /// </summary>
        private string appsFlyerId = string.Empty;

        private string devKey = string.Empty;
        private string appId = string.Empty;

        /// <summary>
        /// Created once in Init and never replaced, so calling Init again after a failed attempt
        /// reuses it.
        /// </summary>
        AppsFlyerTrackerCallbacks receiver;

        //===============================================================================================================
        // Properties
        //===============================================================================================================

        public bool IsInitialized {
            get { return isInitialized; }
        }

        public bool Init(string devKey, string appId) {
            // A second call returns true without touching the stored keys, even if different keys
            // are passed.
            if (isInitialized) {
                return true;
            }

            if (string.IsNullOrEmpty(devKey)){
                return false;
            }

            if (string.IsNullOrEmpty(appId)) {
                return false;
            }

            this.devKey = devKey;
            this.appId = appId;

            if (receiver == null) {
                // The object's name must match the string "AppsFlyerTrackerCallbacks" passed to
                // the listener and conversion-data calls below, because the plugin reports back to
                // the object by that name.
                GameObject go = new GameObject("AppsFlyerTrackerCallbacks");
                receiver = go.AddComponent<AppsFlyerTrackerCallbacks>();
                GameObject.DontDestroyOnLoad(receiver.gameObject);
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
                // Mandatory - set your AppsFlyer’s Developer key.
                AppsFlyer.setAppsFlyerKey(devKey);
                AppsFlyer.setAppID(appId);
                AppsFlyer.init(devKey);

                // Debug builds run the SDK in sandbox mode and request conversion data right away;
                // release builds only register for it.
                if (DebugManager.IsDebugBuild) {
                    AppsFlyer.setIsSandbox(true);
                }

                // For Android validation
                AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");

                // For getConversionData in unity
                AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
                if (DebugManager.IsDebugBuild) {
                    AppsFlyer.getConversionData();
                }

                // optional - get the AppsFlyers ID
                appsFlyerId = AppsFlyer.getAppsFlyerId();
                Debug.LogFormat("AppsFlyerClient initialized with ID = '{0}'", appsFlyerId);
            }

            // Reached on every platform once both keys are non-empty, so IsInitialized is true in
            // the editor even though no SDK call was made.
            isInitialized = true;

            return true;
        }

        public bool IsLogEnabled {
            get { return isLogEnabled; }
            // Before Init succeeds, sets are ignored and the getter keeps returning false.
            set {
                if (IsInitialized) {
                    AppsFlyer.setIsDebug(value);
                    isLogEnabled = value;
                }
            }
        }

        void IAppsFlyerClient.TrackEvent(string eventName, string eventValue) {
            if (IsInitialized) {
                AppsFlyer.trackEvent(eventName, eventValue);
            }
        }

        void IAppsFlyerClient.SetUserID(string userID) {
            if (IsInitialized) {
                AppsFlyer.setCustomerUserID(userID);
            }
        }

        void IAppsFlyerClient.TrackAppLaunch() {
            if (IsInitialized) {
                AppsFlyer.trackAppLaunch();
            }
        }

        void IAppsFlyerClient.TrackEvent(string eventName, IDictionary<string, string> eventValues) {
            if (IsInitialized) {
                // A null map is sent as an empty dictionary; otherwise a copy is sent, so later
                // changes by the caller do not affect the event.
                AppsFlyer.trackRichEvent(eventName, (eventValues != null) ? new Dictionary<string, string>(eventValues) : new Dictionary<string, string>());
            }
        }

        void IAppsFlyerClient.ValidateReceipt(string productIdentifier, string price, string currency, string transactionId, Dictionary<string, string> additionalParametes) {
            if (!IsInitialized) {
                return;
            }
        }

        //===============================================================================================================
        // IGuiDebug
        //===============================================================================================================

        private Vector2 guiSizeHint = new Vector2(300, 20);
        /// <summary>
        /// Starts at 300 by 20 and grows to the measured content size after each GuiWindowFunction
        /// call.
        /// </summary>
        Vector2 IGuiDebug.GuiSizeHint {
            get { return guiSizeHint; }
        }

        void IGuiDebug.UpdateGui(Rect rect) {
            GUI.Box(rect, string.Empty);
            GuiWindowFunction(rect);
        }

        private float contentHeight;
        private float contentWidth;
        private Vector2 scrollVector = Vector2.zero;
        private void GuiWindowFunction(Rect infoRect) {
            GUIContent gui = new GUIContent();
            gui.text = "AppsFlyerClient";

            // Keeps the scroll view at least 80 wide before any label has been measured.
            contentWidth = Mathf.Max(80, contentWidth);
            Rect viewRect = new Rect(0, 0, contentWidth, contentHeight);
            float width = infoRect.width - 4;
            // Leaves a 2-pixel margin and 22 pixels for the title row; the rest is the scroll
            // area.
            float height = infoRect.height - 2 - 22;

            // The shared label style is changed for the centered title and restored, so other GUI
            // code keeps its alignment.
            TextAnchor anchor = GUI.skin.label.alignment;
            GUI.skin.label.alignment = TextAnchor.UpperCenter;
            GUI.Label(new Rect(infoRect.x + 2, infoRect.y + 2, width, 22), gui.text);
            GUI.skin.label.alignment = anchor;

            bool isScrollBarEnabled = height < contentHeight;
            // A scrollbar appears only when the content is taller than the area, and its 17 pixels
            // come off the view width.
            int scrollSize = isScrollBarEnabled ? 17 : 0;
            viewRect.width = Mathf.Max(viewRect.width, width);
            viewRect.width -= scrollSize;

            scrollVector = GUI.BeginScrollView(new Rect(infoRect.x + 2, infoRect.y + 2 + 22, width, height), scrollVector, new Rect(0, 0, viewRect.width, viewRect.height));

            float lineY = 2;

            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            // The italic style set here is reset to Normal before the value rows, so only the
            // "Info:" heading is italic.
            GUI.skin.label.fontStyle = FontStyle.Italic;
            GUI.Label(new Rect(0, lineY, viewRect.width, 25), "Info:");
            lineY += 27;

            GUI.skin.label.fontStyle = FontStyle.Normal;

            gui.text = string.Format("Service = '{0}'", "AppsFlyer");
            // Each row widens contentWidth to the widest label seen so far; the width never
            // shrinks.
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(gui).x, contentWidth);
            GUI.Label(new Rect(0, lineY, viewRect.width, 20), gui.text);
            lineY += 22;

            gui.text = string.Format("DevKey = '{0}'", devKey);
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(gui).x, contentWidth);
            GUI.Label(new Rect(0, lineY, viewRect.width, 20), gui.text);
            lineY += 22;

            gui.text = string.Format("AppId = '{0}'", appId);
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(gui).x, contentWidth);
            GUI.Label(new Rect(0, lineY, viewRect.width, 20), gui.text);
            lineY += 22;

            gui.text = string.Format("Id = '{0}'", appsFlyerId);
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(gui).x, contentWidth);
            GUI.Label(new Rect(0, lineY, viewRect.width, 20), gui.text);
            lineY += 22;

            gui.text = string.Format("IsLogEnabled = {0}", IsLogEnabled);
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(gui).x, contentWidth);
            bool newIsLogEnabled = GUI.Toggle(new Rect(0, lineY, viewRect.width, 20), IsLogEnabled, gui.text);
            if (newIsLogEnabled != IsLogEnabled) {
                // Routes the change through the property, so toggling before Init has no effect
                // and the box springs back.
                IsLogEnabled = newIsLogEnabled;
            }
            lineY += 22;

            // Worked value: lineY is 2, then 29 after the heading and 139 after the five rows, so
            // contentHeight is 22 + 139 - 2 = 159.
            contentHeight = 22 + lineY - 2;
            guiSizeHint.y = contentHeight;
            guiSizeHint.x = contentWidth;

            GUI.EndScrollView();
        }
    }
}
