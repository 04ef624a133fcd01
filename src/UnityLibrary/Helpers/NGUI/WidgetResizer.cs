/*
 * Scales this object's UIWidget along with two reference widgets while keeping the widget's
 * starting aspect ratio. Awake records the widget's own size, widthWidget's width and
 * heightWidget's height. Update, which also runs in edit mode, recomputes only when one of those
 * two target dimensions changes. It takes the smaller of the width and height ratios and applies
 * that ratio to both starting dimensions.
 */
using System;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Helpers.NGUI
{
    using Mathf = UnityEngine.Mathf;

    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public class WidgetResizer : MonoBehaviour
    {
        [SerializeField]
        private UIWidget widthWidget;

        [SerializeField]
        private UIWidget heightWidget;

        private UIWidget widget;

        private int initialWidth;
        private int initialHeight;

        private int initialTargetWidth;
        private int initialTargetHeight;

        private int currentTargetWidth;
        private int currentTargetHeight;

        private float widthFactor;
        private float heightFactor;

        private void Awake()
        {
            widget = GetComponent<UIWidget>();

            if (this.Check("widget", widget != null))
            {
                initialWidth = widget.width;
                initialHeight = widget.height;
            }
            if (this.Check("widthWidget", widthWidget != null))
            {
                initialTargetWidth = widthWidget.width;
                this.Check("widthWidget.width", widthWidget.width > 0);
            }
            if (this.Check("heightWidget", heightWidget != null))
            {
                initialTargetHeight = heightWidget.height;
                this.Check("heightWidget.height", heightWidget.height > 0);

            }

            // Seeding the current targets with the starting values makes Update do nothing until a
            // reference widget is actually resized.
            currentTargetWidth = initialTargetWidth;
            currentTargetHeight = initialTargetHeight;
        }

        private void Update()
        {
            // Any missing widget disables resizing.
            if (widget == null || widthWidget == null || heightWidget == null)
                return;

            if (currentTargetWidth == widthWidget.width && currentTargetHeight == heightWidget.height)
                return;

            currentTargetWidth = widthWidget.width;
            currentTargetHeight = heightWidget.height;

            widthFactor = (float)currentTargetWidth / (float)initialTargetWidth;
            heightFactor = (float)currentTargetHeight / (float)initialTargetHeight;
            // The smaller ratio keeps the proportions while fitting both limits: targets going
            // from 200x100 to 300x120 give ratios of 1.5 and 1.2, so a 50x40 widget becomes 60x48.
            var factor = Math.Min(widthFactor, heightFactor);

            widget.width = Mathf.RoundToInt(initialWidth * factor);
            widget.height = Mathf.RoundToInt(initialHeight * factor);
        }
    }
}
