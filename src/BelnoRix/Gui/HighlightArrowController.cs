/*
 * Each frame, draws a line from the nearest HighlightPositionSpawner on this object or its parents
 * to this object, starting in a given colour and fading to white.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public class HighlightArrowController : MonoBehaviour
    {
        private LineRenderer lr;
        private Transform startPosition;
        private Transform endPosition;

        void OnEnable()
        {
            lr = GetComponent<LineRenderer>();
            // GetComponentInParent checks this GameObject first, so this is always its own
            // transform.
            startPosition = GetComponentInParent<Transform>();
            endPosition = GetComponentInParent<HighlightPositionSpawner>().transform;
        }

        void LateUpdate()
        {
            lr.SetPosition(0, endPosition.position);
            lr.SetPosition(1, startPosition.position);
        }

        public void SetColor(Color color)
        {
            lr.startColor = color;
            lr.endColor = Color.white;
        }
    }
}
