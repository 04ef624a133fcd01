/*
 * Resizes this object's UIWidget uniformly so it keeps the width and height recorded by
 * SaveAspectRatio, measured against the width of one widget and the height of another. Fit takes
 * the smaller of the two scale factors so the result stays inside both targets; Fill takes the
 * larger so it covers both. SaveAspectRatio runs from Awake and from the inspector context menu,
 * and Update recomputes the size every frame, in edit mode too.
 */
using System;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Helpers.NGUI
{
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public class AspectController : MonoBehaviour
    {
        public enum FitType
        {
            Fit,
            Fill
        }

        [SerializeField]
        private FitType fitType;

        [SerializeField]
        private UIWidget widthWidget;

        [SerializeField]
        private UIWidget heightWidget;

        private UIWidget widget;
        /// <summary>
        /// The recorded size is both the ratio kept and the base every scale factor is applied to.
        /// </summary>
        private int initialWidth, initialHeight;
        private int currentTargetWidth, currentTargetHeight;
        private float widthFactor, heightFactor;

        private void Awake()
        {
            widget = GetComponent<UIWidget>();

            this.Check("widthWidget", widthWidget != null, LogType.Warning);
            this.Check("heightWidget", heightWidget != null, LogType.Warning);

            SaveAspectRatio();
        }

        /// <summary>
        /// Re-recording after Update has resized the widget keeps the same ratio, apart from
        /// rounding, because the resize is uniform.
        /// </summary>
        [ContextMenu("Save Aspect Ratio")]
        public void SaveAspectRatio()
        {
            if (this.Check("widget", widget != null, LogType.Warning))
            {
                initialWidth = widget.width;
                initialHeight = widget.height;
            }
        }

        private void Update()
        {
            if (widget == null || widthWidget == null || heightWidget == null)
            {
                return;
            }

            currentTargetWidth = widthWidget.width;
            currentTargetHeight = heightWidget.height;

            // Example: initial size 100x50 and targets 300 wide and 100 high give factors 3 and 2;
            // Fit uses 2 for 200x100, Fill uses 3 for 300x150.
            widthFactor = (float)currentTargetWidth / (float)initialWidth;
            heightFactor = (float)currentTargetHeight / (float)initialHeight;

            var factor = fitType == FitType.Fit ? Math.Min(widthFactor, heightFactor) : Math.Max(widthFactor, heightFactor);

            // Widget sizes are integers, so each scaled dimension is rounded.
            widget.width = Mathf.RoundToInt(initialWidth * factor);
            widget.height = Mathf.RoundToInt(initialHeight * factor);
        }
    }
}
