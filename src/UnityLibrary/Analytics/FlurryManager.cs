namespace UnityLibrary.Analytics
{
    using System.Text;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityLibrary.Debuging;

    public class FlurryManager : MonoBehaviour, IFlurryManager, IGuiDebug
    {
        private IFlurryClient analyticsClient;
        private bool isLaunched;
        private bool wasLaunched;
        private bool isInitialized;

        public FlurryManager()
        {
        }

        public bool IsInitialized
        {
            get
            {
                return isInitialized && analyticsClient.IsInitialized;
            }
        }

        public bool Init(IFlurryClient analyticsClient)
        {
            if (IsInitialized)
                return true;

            if (analyticsClient == null)
                return false;

            this.isInitialized = analyticsClient.IsInitialized;
            this.analyticsClient = analyticsClient;

            Log("FlurryManager initialized");
            return IsInitialized;
        }

        //
        //
        // IAnalyticsManager implementation
        //
        //

        void IFlurryManager.SetUserID(string userID)
        {
            if (IsInitialized)
            {
                Log(string.Format("FlurryManager tracking '{0}' user ID", userID));
                analyticsClient.SetUserID(userID);
            }
        }

        void IFlurryManager.TrackEvent(string eventName, bool isTimed)
        {
            if (IsInitialized)
            {
                Log(string.Format("FlurryManager tracking '{0}' {1}event", eventName, isTimed? "timed " : string.Empty));
                analyticsClient.TrackEvent(eventName, isTimed);
            }
        }

        void IFlurryManager.TrackEvent(string eventName, IDictionary<string, string> eventValues, bool isTimed)
        {
            if (IsInitialized)
            {
                Log(string.Format("FlurryManager tracking '{0}' {1}event with parameters: '{2}'", eventName, isTimed ? "timed " : string.Empty, ParamsToString(eventValues)));
                analyticsClient.TrackEvent(eventName, eventValues, isTimed);
            }
        }

        void IFlurryManager.EndTimedEvent(string eventName)
        {
            if (IsInitialized)
            {
                Log(string.Format("FlurryManager ended '{0}' timed event", eventName));
                analyticsClient.EndTimedEvent(eventName);
            }
        }

        void IFlurryManager.EndTimedEvent(string eventName, IDictionary<string, string> eventValues)
        {
            if (IsInitialized)
            {
                Log(string.Format("FlurryManager ended '{0}' timed event with parameters: '{1}'", eventName, ParamsToString(eventValues)));
                analyticsClient.EndTimedEvent(eventName, eventValues);
            }
        }

        private string ParamsToString(IDictionary<string, string> parameters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int i = 0;

            if (parameters != null)
                foreach (KeyValuePair<string, string> p in parameters)
                {
                    stringBuilder.AppendFormat("\"{0}\"=\"{1}\"", p.Key, p.Value);
                    if (i < parameters.Count - 1)
                        stringBuilder.Append(", ");
                    ++i;
                }

            return string.Format("{{ {0} }}", stringBuilder.ToString());
        }

        //
        //
        // Automatic tracking
        //
        //
        public void TrackAppLaunch()
        {
            if (!IsInitialized)
                return;
            if (isLaunched)
                return;

            Log("FlurryManager tracking 'AppLaunch'");
            analyticsClient.TrackAppLaunch();

            isLaunched = true;
            wasLaunched = true;
        }

        public void TrackAppExit()
        {
            if (!IsInitialized)
                return;
            if (!isLaunched)
                return;

            Log("FlurryManager tracking 'AppExit'");
            analyticsClient.TrackAppExit();

            isLaunched = false;
        }

        private void OnApplicationQuit()
        {
            if (!wasLaunched)
                return;

            if (isLaunched)
                TrackAppExit();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (!IsInitialized)
                return;
            if (!wasLaunched)
                return;

            if (pauseStatus)     // got paused
            {
                if (isLaunched)
                    TrackAppExit();
            }
            else                // resumed
            {
                if (!isLaunched)
                    TrackAppLaunch();
            }
        }

        //
        // Evil preprocessor directive that outputs debug log only on Editor or DebugMode builds
        //
        [System.Diagnostics.Conditional("UNITYLIBRARY_DEBUG")]
        private void Log(string message)
        {
#if UNITY_EDITOR
            var timeString = string.Format("{0:HH:mm:ss.fff}", System.DateTime.Now);
            Debug.Log(timeString + " [" + this.GetType().Name + "] " + message);
#endif
        }

        //
        //
        // IGuiDebug implementation
        //
        //

        private float contentHeight;
        private float contentWidth;
        private Vector2 guiSizeHint = new Vector2(300, 20);
        private Vector2 scrollVector = Vector2.zero;

        Vector2 IGuiDebug.GuiSizeHint
        {
            get { return guiSizeHint; }
        }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            GUI.Box(viewport, string.Empty);
            GuiWindowFunction(viewport);
        }

        private void GuiWindowFunction(Rect viewport)
        {
            GUIContent guiContent = new GUIContent();

            guiContent.text = "FlurryManager";
            contentWidth = Mathf.Max(80.0f, contentWidth);
            Rect contentRect = new Rect(0.0f, 0.0f, this.contentWidth, this.contentHeight);

            // Making a title for this window
            {
                float titleHeight = 22.0f;
                float titleWidth = viewport.width - 4.0f;
                TextAnchor oldAnchor = GUI.skin.label.alignment;
                GUI.skin.label.alignment = TextAnchor.UpperCenter;
                GUI.Label(new Rect(viewport.x + 2.0f, viewport.y + 2.0f, titleWidth, titleHeight), guiContent.text);
                GUI.skin.label.alignment = oldAnchor;
            }

            float scrollViewBorderSize = 2.0f;
            float titleOffset = 22.0f;
            float scrollContentOffset = scrollViewBorderSize + titleOffset;

            float scrollWidth = viewport.width - scrollViewBorderSize * 2.0f;
            float scrollHeight = viewport.height - scrollContentOffset;
            int scrollBarOffset = scrollHeight < contentHeight ? 17 : 0;
            contentRect.width = Mathf.Max(contentRect.width, scrollWidth);
            contentRect.width -= scrollBarOffset;
            scrollVector = GUI.BeginScrollView(new Rect(viewport.x + scrollViewBorderSize, viewport.y + scrollViewBorderSize + titleOffset, scrollWidth, scrollHeight), scrollVector, new Rect(0.0f, 0.0f, contentRect.width, contentRect.height));

            float height;
            float offsetX = scrollViewBorderSize;
            {
                GUI.skin.label.alignment = TextAnchor.MiddleLeft;
                GUI.skin.label.fontStyle = FontStyle.Italic;
                height = offsetX;
                GUI.Label(new Rect(0.0f, height, contentRect.width, 25.0f), "Info:");
                height += 27.0f;
                GUI.skin.label.fontStyle = FontStyle.Normal;
                guiContent.text = string.Format("Initialized = {0}", IsInitialized);
                contentWidth = Mathf.Max(GUI.skin.label.CalcSize(guiContent).x, contentWidth);
                GUI.Label(new Rect(0.0f, height, contentRect.width, 20.0f), guiContent.text);
                height += 22.0f;
            }

            // Analytics client
            if (analyticsClient != null)
            {
                GUI.skin.label.alignment = TextAnchor.MiddleLeft;
                GUI.skin.label.fontStyle = FontStyle.Italic;
                GUI.Label(new Rect(0.0f, height, contentRect.width, 25.0f), "Client:");
                height += 27.0f;
                GUI.skin.label.fontStyle = FontStyle.Normal;

                float viewHeight = (contentHeight - height) + titleOffset + scrollViewBorderSize;
                analyticsClient.UpdateGui(new Rect(scrollViewBorderSize, height, contentRect.width, viewHeight));
                contentWidth = Mathf.Max(analyticsClient.GuiSizeHint.x + scrollBarOffset + scrollViewBorderSize * 2.0f, contentWidth);
                height += analyticsClient.GuiSizeHint.y;
            }

            contentHeight = height;
            guiSizeHint.y = Mathf.Max(20.0f, contentHeight);
            guiSizeHint.x = Mathf.Max(300.0f, contentWidth);

            // End the scroll view that we began above.
            GUI.EndScrollView();
        }
    }
}
