/*
 * Keeps a TweenPosition's start and end points proportional to the size of this object's UIWidget,
 * or of its UIPanel when no widget is present. The size is read on enable and on every frame, in
 * edit mode too, and the tween coordinates are rewritten only when it differs from the size last
 * applied. Each coordinate has its own scale factor, and a factor of zero leaves that coordinate
 * as it was set in the tween.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace UnityLibrary.Helpers.NGUI
{
    /// <summary>
    /// Adjust tween settings based on widget or panel size.
    /// Must have <see cref="UIWidget"/> or <see cref="UIPanel"/> component attached to the <see cref="GameObject"/> with this <see cref="Behaviour"/>.
    /// 
    /// Target for adjusting is <see cref="TweenPosition"/> component which should attached to a parent or sibling <see cref="GameObject"/>.
    /// </summary>
    [ExecuteInEditMode]
    public class AdjustTweenPositionToSize : OptimizedMonoBehaviour
    {
        [SerializeField]
        private TweenPosition tweenPosition;

        /// <summary>
        /// Multiplied by the width or height; for example fromXScale -1 with a width of 200 sets
        /// from.x to -200.
        /// </summary>
        [SerializeField]
        private float fromXScale = 0;

        [SerializeField]
        private float fromYScale = 0;

        [SerializeField]
        private float toXScale = 0;

        [SerializeField]
        private float toYScale = 0;

        private UIWidget widget;
        private UIPanel panel;
        /// <summary>
        /// The size last applied; starting at zero makes the first nonzero size trigger an update.
        /// </summary>
        private Vector2 size = Vector2.zero;

        private void Awake()
        {
            widget = GetComponent<UIWidget>();
            // A widget takes priority; the panel is looked up only when there is no widget.
            if (widget == null)
            {
                panel = GetComponent<UIPanel>();
            }

            this.Check("UIWidget or UIPanel component", widget != null || panel != null, LogType.Warning);
            this.Check("tweenPosition", tweenPosition != null, LogType.Warning);
        }

        private void Update()
        {
            UpdateView();
        }

        private void OnEnable()
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Without a tween or a size source the component does nothing.
            if (tweenPosition == null || (widget == null && panel == null))
            {
                return;
            }

            var s = widget != null ? widget.localSize : panel.GetViewSize();
            // Exact comparison, so any change in either dimension re-applies all nonzero factors.
            if (!size.x.Equals(s.x) || !size.y.Equals(s.y))
            {
                size = s;

                if (!fromXScale.Equals(0))
                {
                    tweenPosition.from.x = size.x * fromXScale;
                }

                if (!fromYScale.Equals(0))
                {
                    tweenPosition.from.y = size.y * fromYScale;
                }

                if (!toXScale.Equals(0))
                {
                    tweenPosition.to.x = size.x * toXScale;
                }

                if (!toYScale.Equals(0))
                {
                    tweenPosition.to.y = size.y * toYScale;
                }
            }
        }
    }
}
