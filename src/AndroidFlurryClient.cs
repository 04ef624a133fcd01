/*
 * Adapts the static FlurryAndroid calls to the IFlurryClient interface and draws a small debug
 * panel through IGuiDebug. Init must run first: it stores the key, may set the session
 * continuation time, and sets the flag that every tracking method and the log setter check, so
 * calls made before it are dropped silently. Event overloads that get a null or empty dictionary
 * fall back to the plain overloads. The GUI code measures its content while drawing and keeps the
 * sizes in fields, so each frame is laid out with the previous frame's measurements.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Analytics;
using UnityLibrary.Debuging;

public class AndroidFlurryClient : IFlurryClient, IGuiDebug
{
    private bool isInitialized;
    private bool isLogEnabled;

    public string ApiKey { get; private set; }

    public bool IsInitialized
    {
        get { return isInitialized; }
    }

    public void Init(string apiKey, long continueSessionMillis)
    {
        // A second Init is ignored, so the first key and session setting stay in force.
        if (IsInitialized)
            return;

        ApiKey = apiKey;
        // Negative values, as passed by the one-argument overload, leave the Flurry session
        // continuation time unchanged.
        if (continueSessionMillis >= 0L)
            FlurryAndroid.setContinueSessionMillis(continueSessionMillis);

        isInitialized = true;
    }

    public void Init(string apiKey)
    {
        Init(apiKey, -1);
    }

    public bool IsLogEnabled
    {
        get { return isLogEnabled; }
        set
        {
            // Before Init the value is neither sent nor stored, so the getter keeps returning
            // false.
            if (IsInitialized)
            {
                FlurryAndroid.setLogEnabled(value);
                isLogEnabled = value;
            }
        }
    }

    public void SetUserID(string userID)
    {
        if (IsInitialized)
            FlurryAndroid.setUserID(userID);
    }

    public void TrackAppLaunch()
    {
        if (IsInitialized)
            FlurryAndroid.onStartSession(ApiKey, false, false);
    }

    public void TrackAppExit()
    {
        if (IsInitialized)
            FlurryAndroid.onEndSession();
    }

    public void TrackEvent(string eventName, bool isTimed)
    {
        if (IsInitialized)
            FlurryAndroid.logEvent(eventName, isTimed);
    }

    public void TrackEvent(string eventName, IDictionary<string, string> eventValues, bool isTimed)
    {
        if (IsInitialized)
        {
            // Null or empty values go to the plain overload; otherwise a new Dictionary copy of
            // the values is handed to FlurryAndroid.
            if (eventValues == null || !eventValues.Any())
                TrackEvent(eventName, isTimed);
            else
                FlurryAndroid.logEvent(eventName, eventValues != null? new Dictionary<string, string>(eventValues) : new Dictionary<string, string>(), isTimed);
        }
    }

    public void EndTimedEvent(string eventName)
    {
        if (IsInitialized)
            FlurryAndroid.endTimedEvent(eventName);
    }

    public void EndTimedEvent(string eventName, IDictionary<string, string> eventValues)
    {
        if (IsInitialized)
        {
            // Same fallback as TrackEvent: without values the plain end call is used.
            if (eventValues == null || !eventValues.Any())
                EndTimedEvent(eventName);
            else
                FlurryAndroid.endTimedEvent(eventName, eventValues != null? new Dictionary<string, string>(eventValues) : new Dictionary<string, string>());
        }
    }

    //
    // IGuiDebug implementation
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

        guiContent.text = "FlurryClient";
        // Width never drops below 80, and it starts from the widest label measured on the previous
        // frame.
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
        // Reserves 17 pixels for a vertical scroll bar when the last measured content is taller
        // than the view; e.g. a 100-pixel viewport leaves 76 for scrolling, less than the 115 this
        // panel measures, so the bar is reserved.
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
            GUI.Label(new Rect(0f, height, contentRect.width, 25f), "Info:");
            height += 27f;
            GUI.skin.label.fontStyle = FontStyle.Normal;
            guiContent.text = string.Format("Service = '{0}'", "Flurry");
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(guiContent).x, contentWidth);
            GUI.Label(new Rect(0.0f, height, contentRect.width, 20.0f), guiContent.text);
            height += 22.0f;
            guiContent.text = string.Format("ApiKey = '{0}'", ApiKey);
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(guiContent).x, contentWidth);
            GUI.Label(new Rect(0.0f, height, contentRect.width, 20.0f), guiContent.text);
            height += 22.0f;
            guiContent.text = string.Format("IsLogEnabled = {0}", IsLogEnabled);
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(guiContent).x, contentWidth);
            // The toggle writes through IsLogEnabled, whose setter drops changes before Init, so
            // the box snaps back on the next frame until the client is initialized.
            bool val = GUI.Toggle(new Rect(0.0f, height, contentRect.width, 20.0f), IsLogEnabled, guiContent.text);
            if (val != IsLogEnabled)
            {
                IsLogEnabled = val;
            }
            height += 22.0f;
        }

        // Height starts at 2 and grows by 27 plus three rows of 22 to 95, giving 22 + 95 - 2 = 115
        // for the next frame's scroll content and for the size hint read by the host.
        contentHeight = 22.0f + height - offsetX;
        guiSizeHint.y = contentHeight;
        guiSizeHint.x = contentWidth;

        // End the scroll view that we began above.
        GUI.EndScrollView();
    }
}
