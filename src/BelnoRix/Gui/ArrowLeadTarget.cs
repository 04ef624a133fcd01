/*
 * Draws a two-point line from one transform to another in a given colour and fades it in or out
 * with a TweenAlpha. Init must run before the first LateUpdate and before SetVizible, since it
 * caches the LineRenderer and tween that they use.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowLeadTarget : MonoBehaviour
    {
        public Transform from;
        public Transform to;
        public Color color;
        public LineRenderer lr;
        private TweenAlpha tween;

        public void Init(Transform from, Transform to, Color targerColor)
        {
            this.from = from;
            this.to = to;
            color = targerColor;
            lr = GetComponent<LineRenderer>();

            lr.startColor = color;
            lr.endColor = color;

            tween = GetComponent<TweenAlpha>();
        }

        public void SetVizible(bool isVisible)
        {
            if (isVisible)
            {
                tween.PlayForward();
            }
            else
            {
                tween.PlayReverse();
            }
        }

        void LateUpdate()
        {
            // Both ends are refreshed in LateUpdate so they follow transforms that moved during
            // Update.
            lr.SetPosition(0, from.position);
            lr.SetPosition(1, to.position);
        }
    }
}
