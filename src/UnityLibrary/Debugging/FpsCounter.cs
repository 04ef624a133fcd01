/*
 * Draws a frames-per-second label with IMGUI while DebugManager.IsDebugMode is set, refreshing the
 * shown value about every 0.2 s of unscaled time and coloring it by speed.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Debugging
{
    public sealed class FpsCounter : MonoBehaviour
    {
        /// <summary>
        /// Unscaled seconds since the last refresh.
        /// </summary>
        private float dt;
        /// <summary>
        /// Last shown value; 0 or less forces a refresh on the next call.
        /// </summary>
        private int lastFps;
        private const float updateInterval = 0.2f;

        [UsedImplicitly]
        [SerializeField]
        private string template = "fps:{0}";

        [UsedImplicitly]
        [SerializeField]
        private int fontSize = 18;

        [SerializeField]
        private TextAnchor anchor;

        [SerializeField]
        private Vector2 shift = new Vector2(3, 3);

        private void Awake()
        {
            this.Check("template", this.template != null, LogType.Warning);

            if (!DebugManager.IsDebugMode)
            {
                return;
            }

            this.fontSize = Mathf.Max(1, this.fontSize);
        }

        private void OnGUI()
        {
            // A zero timeScale would make the divisions below divide by zero, so the counter is
            // hidden while the game is paused.
            if (!DebugManager.IsDebugMode || Time.timeScale.Equals(0f))
            {
                return;
            }

            // Dividing by timeScale undoes the scaling: deltaTime 0.01 at timeScale 0.5 adds 0.02
            // s.
            this.dt += Time.deltaTime / Time.timeScale;

            if (lastFps <= 0 || this.dt >= updateInterval)
            {
                // The refresh waits for a positive smoothDeltaTime; multiplying by timeScale
                // undoes its scaling, so 0.02 at scale 0.5 gives 1 / 0.02 * 0.5 = 25 fps.
                if (Time.smoothDeltaTime > float.Epsilon)
                {
                    this.dt = 0f;
                    this.lastFps = Mathf.RoundToInt(1f / Time.smoothDeltaTime * Time.timeScale);
                }
            }

            this.ShowFps(this.lastFps);
        }

        private void ShowFps(int fps)
        {
            // The label style belongs to the shared GUI.skin, so its size and alignment are
            // restored at the end for other IMGUI code.
            var cachedFontSize = GUI.skin.label.fontSize;
            var cachedAlignment = GUI.skin.label.alignment;

            // Below 10 fps the label is red at 1.4x size, from 10 to 28 yellow at 1.2x, and from
            // 29 up green at the set size; with fontSize 18 the red label uses 25.
            if (fps < 10)
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt(this.fontSize * 1.4f);
                GUI.color = Color.red;
            }
            else if (fps < 29)
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt(this.fontSize * 1.2f);
                GUI.color = Color.yellow;
            }
            else
            {
                GUI.skin.label.fontSize = this.fontSize;
                GUI.color = Color.green;
            }

            GUI.skin.label.alignment = this.anchor;
            // An empty template shows the bare number; otherwise the template is formatted with
            // the fps as its only argument.
            GUI.Label(new Rect(
                          this.shift.x,
                          this.shift.y,
                          Screen.width,
                          Screen.height),
                      string.IsNullOrEmpty(this.template) ? fps.ToString() : string.Format(this.template, fps));

            GUI.skin.label.fontSize = cachedFontSize;
            GUI.skin.label.alignment = cachedAlignment;
        }
    }
}
