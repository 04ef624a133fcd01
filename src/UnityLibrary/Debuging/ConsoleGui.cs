/*
 * Collects Unity log messages, which may arrive on any thread through
 * Application.logMessageReceivedThreaded, into a list capped at MaxMessageCount and draws them in
 * an IMGUI window when the owner calls IGuiDebug.UpdateGui. AddMessage counts every message per
 * LogType, trims the oldest entries, numbers the new one and adjusts the scroll position.
 * GuiWindowFunction draws a toolbar with maximize, enable, clear and per-type filter toggles above
 * the scrolled list. The list, the counters and the scroll state are shared between these paths
 * under addMessageLock, and because the counters keep growing while the list is trimmed, labels
 * show kept/received counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace UnityLibrary.Debuging
{
    public class ConsoleGui : MonoBehaviour, IGuiDebug
    {
        /// <summary>
        /// Layout in pixels: each row is 21 high, the toolbar starts 20 below the window top, 2 is
        /// the side margin, 17 a scrollbar's thickness and 20 the toolbar height.
        /// </summary>
        private const int messageHeight = 21;
        private const int top = 20;
        private const int border = 2;
        private const int scrollThickness = 17;
        private const int barHeight = 20;

        public Color errorColor = Color.red;
        public Color warningColor = Color.yellow;

        public bool showErrors = true;
        public bool showWarnings = true;
        public bool showLogs = true;

        public int guiWindowID = 330;

        private Vector2 guiSizeHint = new Vector2(800, 120);
        private Vector2 scrollVector = Vector2.zero;
        private Vector2 barScrollVector = Vector2.zero;
        /// <summary>
        /// Last viewport from UpdateGui; AddMessage uses it to judge whether the list is scrolled
        /// to the bottom.
        /// </summary>
        private Vector2 viewportSize = Vector2.zero;

        /// <summary>
        /// Toolbar width measured at the end of the last drawn toolbar; 0 until the first draw.
        /// </summary>
        private float barWidth;

        /// <summary>
        /// Lets the first Enabled assignment in Awake subscribe even when the value is unchanged.
        /// </summary>
        private bool initialized;

        private object addMessageLock = new object();

        /// <summary>
        /// Only the oldest entries are removed, so the list keeps the order in which messages were
        /// added, which for deferred messages is the order their actions ran.
        /// </summary>
        private volatile List<Message> messages = new List<Message>();

        [SerializeField]
        [Range(1, 1000)]
        private int maxMessageCount = 50;

        /// <summary>
        /// Per-type count of all messages received; Clear does not reset it, so totals keep
        /// counting removed messages.
        /// </summary>
        private Dictionary<LogType, uint> messageIndexes = new Dictionary<LogType, uint>();

        public bool IsMaximized { get; set; }

        private void Awake()
        {
            this.IsMaximized = false;

            // Runs before initialized is true, so the setter subscribes whatever the value.
            this.Enabled = this.enabled;

            this.initialized = true;
        }

        private void OnDestroy()
        {
            this.Enabled = false;
        }

        private void OnEnable()
        {
            this.Enabled = this.enabled;
            // Removing first keeps the handler registered once even when OnEnable and Enabled both
            // subscribe.
            Application.logMessageReceivedThreaded -= this.AddMessage;
            Application.logMessageReceivedThreaded += this.AddMessage;
        }

        private void OnDisable()
        {
            this.Enabled = false;
            Application.logMessageReceivedThreaded -= this.AddMessage;
        }

        public int MaxMessageCount
        {
            get { return this.maxMessageCount; }
            set
            {
                // Same 1 to 1000 range the inspector slider allows; the list is trimmed to a new
                // cap when the next message arrives.
                this.maxMessageCount = Mathf.Clamp(value, 1, 1000);
            }
        }

        // property not for performance, but stylish way to track property and make it external
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                // Skips only after Awake; the first call always reaches the subscription change
                // below.
                if (this.enabled == value && this.initialized)
                {
                    return;
                }

                // Writing MonoBehaviour.enabled can also raise OnEnable or OnDisable, which repeat
                // the same subscription change.
                this.enabled = value;

                if (this.enabled)
                {
                    Application.logMessageReceivedThreaded -= this.AddMessage;
                    Application.logMessageReceivedThreaded += this.AddMessage;
                }
                else
                {
                    Application.logMessageReceivedThreaded -= this.AddMessage;
                }
            }
        }

        public void Clear()
        {
            // Empties the list only; the per-type totals remain, so the title then reads for
            // example Console[0/120]:.
            this.messages.Clear();
        }

        private void AddMessage(string text, string stackTrace, LogType type)
        {
            // make it thread-safe
            lock (this.addMessageLock)
            {
                if (!this.messageIndexes.ContainsKey(type))
                {
                    this.messageIndexes.Add(type, 1);
                }
                else
                {
                    this.messageIndexes[type]++;
                }

                // b is the height of the toolbar's horizontal scrollbar, present when the toolbar
                // is wider than the window interior.
                var b = (this.viewportSize.x - border * 2f) < barWidth ? scrollThickness : 0;
                // Visible list height: a 120 px viewport without the toolbar scrollbar gives 120 -
                // 20 - 20 - 2 = 78, and 10 messages give a scroll range of 210 - 78 = 132.
                var viewHeight = this.viewportSize.y - barHeight - top - border - b;
                var contentHeight = this.messages.Count * messageHeight - viewHeight;

                // At the bottom, or before the first toolbar draw, new messages keep the view
                // pinned to the end.
                var atBottom = this.scrollVector.y >= contentHeight || this.barWidth <= 0f;

                if (this.messages.Count >= this.MaxMessageCount)
                {
                    // rapid logging exception workaround:
                    // before message will be added, we need to downshift scroll view to have 
                    // scroll position directed to the same message it was in previous frame
                    if (!atBottom)
                    {
                        this.scrollVector.y = Mathf.Max(0, this.scrollVector.y - messageHeight);
                    }

                    // Removes enough of the oldest entries to leave room for one: at 50 of 50 one
                    // goes, and if the cap was lowered to 10 with 50 held, 41 go.
                    this.messages.RemoveRange(0, this.messages.Count - this.MaxMessageCount + 1);
                }

                // The sum of all counters is this message's 1-based position among all messages
                // received; it is taken now so a deferred add keeps it.
                uint messageIndex = 0;
                foreach (var messageIndexesPair in this.messageIndexes)
                {
                    messageIndex += messageIndexesPair.Value;
                }

                // Messages without a stack trace are handed to EventSender and added under the
                // same lock when that action runs, so their timestamp is taken then; those with
                // one are added right away.
                if (string.IsNullOrEmpty(stackTrace))
                {
                    EventSender.SendMainThreadEvent(() =>
                    {
                        lock (this.addMessageLock)
                        {
                            this.messages.Add(new Message(messageIndex, text, stackTrace, type));

                            if (atBottom)
                            {
                                // Setting y to the full content height scrolls to the end.
                                this.scrollVector.y = this.messages.Count * messageHeight;
                            }
                        }
                    });
                }
                else
                {
                    this.messages.Add(new Message(messageIndex, text, stackTrace, type));

                    if (atBottom)
                    {
                        this.scrollVector.y = this.messages.Count * messageHeight;
                    }
                }
            }
        }

        Vector2 IGuiDebug.GuiSizeHint
        {
            get { return guiSizeHint; }
        }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            // Stored for the bottom-of-list check in AddMessage.
            this.viewportSize = viewport.size;

            uint logsTotal = 0;
            lock (this.addMessageLock)
            {
                foreach (var pair in this.messageIndexes)
                {
                    logsTotal += pair.Value;
                }
            }

            // Shows only the count while nothing was dropped, else kept/received, for example
            // Console[50/120]:.
            var title = this.messages.Count >= logsTotal ?
                string.Format("Console[{0}]:", this.messages.Count) :
                string.Format("Console[{0}/{1}]:", this.messages.Count, logsTotal);

            GUI.Window(this.guiWindowID, viewport, this.GuiWindowFunction, title);
        }

        private bool IsError(LogType type)
        {
            // Everything except Warning and Log counts as an error, so Error, Assert and Exception
            // share one filter and one color.
            return type != LogType.Warning && type != LogType.Log;
        }

        private void GuiWindowFunction(int windowID)
        {
            // make it thread-safe
            lock (this.addMessageLock)
            {
                // because '^' button above the messageList
                var b = (this.viewportSize.x - border * 2f) < barWidth ? scrollThickness : 0;

                // Width starts at the interior minus room for a vertical scrollbar and grows to
                // the widest message, rounded up, so the horizontal scroll range covers the
                // longest line.
                var contentWidth = this.viewportSize.x - border * 2f - scrollThickness;
                var content = new GUIContent();
                foreach (var message in this.messages)
                {
                    if (message != null)
                    {
                        content.text = message.ToString();
                        contentWidth = Mathf.CeilToInt(Mathf.Max(contentWidth, GUI.skin.textField.CalcSize(content).x));
                    }
                }

                // Menu above the content: Enabled, Clear, etc
                {
                    var menuHeight = barHeight;
                    // The toolbar sits in its own horizontal scroll view whose content width is
                    // barWidth from the previous draw; it is updated once the buttons below have
                    // been measured.
                    barScrollVector = GUI.BeginScrollView(new Rect(border, top, this.viewportSize.x - border * 2f, barHeight + b), barScrollVector, new Rect(0, 0, barWidth, barHeight));

                    var x = 0f;

                    // The arrow button is sized from a fixed placeholder, so it keeps one width
                    // whether it shows ^ or v.
                    content.text = "______";
                    var w = GUI.skin.button.CalcSize(content).x;

                    content.text = this.IsMaximized ? "v" : "^";
                    if (GUI.Button(new Rect(x, 0, w, menuHeight), content.text))
                    {
                        this.IsMaximized = !this.IsMaximized;
                    }
                    x += w + 4;

                    content.text = "Enabled";
                    w = GUI.skin.toggle.CalcSize(content).x;
                    // Unticking disables this component and unsubscribes from the log event.
                    this.Enabled = GUI.Toggle(new Rect(x, 0, w, menuHeight), this.Enabled, content.text);
                    x += w + 4;

                    content.text = "Clear";
                    w = GUI.skin.button.CalcSize(content).x;
                    if (GUI.Button(new Rect(x, 0, w, menuHeight), content.text))
                    {
                        this.Clear();
                    }
                    x += w + 4;

                    // Kept errors against errors ever received, for example Error[3/7] after four
                    // were trimmed.
                    var errCount = this.messages.Count(m => this.IsError(m.Type));

                    uint errAllCount = 0;
                    foreach (var pair in this.messageIndexes.Where(m => this.IsError(m.Key)))
                    {
                        errAllCount += pair.Value;
                    }

                    content.text = errCount >= errAllCount ?
                        string.Format("{0}[{1}]", LogType.Error, errCount) :
                        string.Format("{0}[{1}/{2}]", LogType.Error, errCount, errAllCount);
                    w = GUI.skin.toggle.CalcSize(content).x;
                    this.showErrors = GUI.Toggle(new Rect(x, 0, w, menuHeight), this.showErrors, content.text);
                    x += w + 4;

                    errCount = this.messages.Count(m => m.Type == LogType.Warning);
                    errAllCount = 0;
                    foreach (var pair in this.messageIndexes.Where(m => m.Key == LogType.Warning))
                    {
                        errAllCount += pair.Value;
                    }

                    content.text = errCount >= errAllCount ?
                        string.Format("{0}[{1}]", LogType.Warning, errCount) :
                        string.Format("{0}[{1}/{2}]", LogType.Warning, errCount, errAllCount);
                    w = GUI.skin.toggle.CalcSize(content).x;
                    this.showWarnings = GUI.Toggle(new Rect(x, 0, w, menuHeight), this.showWarnings, content.text);
                    x += w + 4;

                    errCount = this.messages.Count(m => m.Type == LogType.Log);
                    errAllCount = 0;
                    foreach (var pair in this.messageIndexes.Where(m => m.Key == LogType.Log))
                    {
                        errAllCount += pair.Value;
                    }

                    content.text = errCount >= errAllCount ?
                        string.Format("{0}[{1}]", LogType.Log, errCount) :
                        string.Format("{0}[{1}/{2}]", LogType.Log, errCount, errAllCount);
                    w = GUI.skin.toggle.CalcSize(content).x;
                    this.showLogs = GUI.Toggle(new Rect(x, 0, w, menuHeight), this.showLogs, content.text);
                    x += w;

                    // Recorded for the next frame's toolbar scroll view and for AddMessage.
                    this.barWidth = x;

                    GUI.EndScrollView();
                }

                // Only rows that pass the filters add to the scroll height.
                var count = this.messages.Count(m =>
                    (m.Type == LogType.Log && this.showLogs) ||
                    (m.Type == LogType.Warning && this.showWarnings) ||
                    (this.IsError(m.Type) && this.showErrors));
                this.scrollVector = GUI.BeginScrollView(
                    new Rect(border, top + barHeight + b, this.viewportSize.x - border * 2f, this.viewportSize.y - barHeight - top - border - b),
                    this.scrollVector,
                    new Rect(0, 0, contentWidth, count * messageHeight));

                var cachedColor = GUI.color;
                var cachedIndex = 0;
                foreach (var message in this.messages)
                {
                    if (message != null)
                    {
                        // The color is set before the filter test; continue inside the switch goes
                        // to the next message without drawing it or advancing the row.
                        switch (message.Type)
                        {
                            case LogType.Warning:
                                GUI.color = this.warningColor;
                                if (!this.showWarnings) continue;
                                break;

                            case LogType.Log:
                                GUI.color = cachedColor;
                                if (!this.showLogs) continue;
                                break;

                            default:
                                GUI.color = this.errorColor;
                                if (!this.showErrors) continue;
                                break;
                        }

                        // cachedIndex is the row's y offset and grows by 21 per shown message.
                        GUI.TextField(new Rect(0, cachedIndex, contentWidth, messageHeight), message.ToString());
                        cachedIndex += messageHeight;
                    }
                }
                // Restores the color from before the loop for the rest of the window.
                GUI.color = cachedColor;

                GUI.EndScrollView();
            }
        }

        /// <summary>
        /// One captured log entry with its sequence number and the local time at which it was
        /// added.
        /// </summary>
        private class Message
        {
            private string msg = string.Empty;

            public Message(uint index, string text, string stackTrace, LogType type)
            {
                this.Index = index;
                this.DateTime = DateTime.Now;
                this.Text = text;
                this.Type = type;

                // A stack trace is kept only in debug mode and only for Exception or Error; with
                // the DebugManager getter returning false, none is kept.
                if (DebugManager.IsDebugMode && (this.Type == LogType.Exception || (DebugManager.IsDebugMode && this.Type == LogType.Error)))
                {
                    this.StackTrace = stackTrace;
                }
            }

            public uint Index { get; private set; }

            public DateTime DateTime { get; private set; }

            public LogType Type { get; private set; }

            public string Text { get; private set; }

            public string StackTrace { get; private set; }

            public override string ToString()
            {
                // Formatted once and cached, for example 12) [14:03:07.125] Warning: low memory.
                if (string.IsNullOrEmpty(this.msg))
                {
                    this.msg = string.Format("{0}) [{1}] {2}: {3}",
                        this.Index,
                        this.DateTime.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
                        this.Type,
                        this.Text);

                    if (!string.IsNullOrEmpty(this.StackTrace))
                    {
                        // A stored stack trace goes on its own line after the message.
                        this.msg += string.Format("{0} // StackTrace: '{1}'",
                            Environment.NewLine,
                            this.StackTrace);
                    }
                }

                return this.msg;
            }
        }
    }
}
