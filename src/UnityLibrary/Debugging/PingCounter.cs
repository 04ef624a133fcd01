using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Debugging
{
    /// <summary>
    /// PingCounter displays ping to a specific address on the game screen
    /// </summary>
    public sealed class PingCounter : MonoBehaviour
    {
        /// <summary>
        /// Format string {0} will substitute with ping value
        /// </summary>
        [SerializeField] private string template = "ping:{0}";

        /// <summary>
        /// Value shown when no value was received from ping
        /// </summary>
        [SerializeField] private string invalidValue = "---";

        /// <summary>
        /// The default font size of the ping text.
        /// </summary>
		[SerializeField] private int fontSize = 18;

        /// <summary>
        /// Where the ping will be displayed on the screen.
        /// </summary>
        [SerializeField] private TextAnchor anchor = TextAnchor.UpperRight;

        /// <summary>
        /// Use this to move position of text if you want to.
        /// </summary>
        [SerializeField] private Vector2 shift = new Vector2(-3, 3);

        /// <summary>
        /// How often the ping is updated.
        /// </summary>
        [SerializeField] private float updateInterval = 5f; // in seconds

        /// <summary>
        /// The address to ping.
        /// </summary>
        [SerializeField] private string address = "localhost";

        /// <summary>
        /// Gets or sets the address to ping
        /// </summary>
        /// <value>The address.</value>
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        /// <summary>
        /// Clamps serialized values before use, so an inspector value of zero or less can't give an
        /// invisible label or a zero update interval.
        /// </summary>
        private void Awake()
        {
            this.Check("template", template != null, LogType.Warning);
            this.Check("address", address != null, LogType.Warning);

            // A font size of 0 or less is raised to 1.
            fontSize = Mathf.Max(1, fontSize);

            // The interval is at least one second, e.g. 0.2 becomes 1.
            updateInterval = Mathf.Max(1f, updateInterval);
        }

        private void ShowPing(int ping)
        {
            // GUI.skin is shared by every IMGUI caller, so font size and alignment are saved here
            // and restored after drawing.
            int saveSize = GUI.skin.label.fontSize;
            TextAnchor saveAnchor = GUI.skin.label.alignment;

            // Any negative ping skips the first two branches and is drawn red at 1.4x size,
            // showing invalidValue instead of a number.
            if (ping >= 0 && ping <= 50)
            {
                GUI.skin.label.fontSize = fontSize;
                GUI.color = Color.green;
            }
            else if (ping >= 0 && ping <= 150)
            {
                // With the default size 18 this gives 22 (21.6 rounded); the red branch gives 25
                // (25.2 rounded).
                GUI.skin.label.fontSize = Mathf.RoundToInt((float)fontSize * 1.2f);
                GUI.color = Color.yellow;
            }
            else
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt((float)fontSize * 1.4f);
                GUI.color = Color.red;
            }
            GUI.skin.label.alignment = anchor;
            string modifiedValue = (ping >= 0 ? ping.ToString() : invalidValue);
            // The rect starts at the shift and spans the whole screen, so the anchor alone decides
            // where the text sits.
            GUI.Label(new Rect(shift.x, shift.y, Screen.width, Screen.height),
				string.IsNullOrEmpty(template) ?  modifiedValue : string.Format(template, modifiedValue));
            GUI.skin.label.fontSize = saveSize;
            GUI.skin.label.alignment = saveAnchor;
        }
    }
}
